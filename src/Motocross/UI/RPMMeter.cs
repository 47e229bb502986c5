/*
 * Shows engine rpm on the dial, with a small random jitter while the engine is turning. It also
 * writes the current gear to a text label, and the rpm to the digital readout when one is
 * assigned.
 */
using UnityEngine;
using TMPro;

namespace Motocross.UI
{
  public class RPMMeter : Meter
  {
    public BikeBaseEngine bikeEngine;
    public BikeBaseTransmission bikeBaseTransmission;
    public TMP_Text gear;
    public float randRPM = 100;

    protected override float GetSpeed()
    {
      if (bikeEngine != null)
      {
        float rpm = bikeEngine.CurrentRpm;
        if (rpm > 1)
        {
          // Adds up to randRPM of noise. For example, 8000 rpm reads somewhere between 8000 and
          // 8100.
          rpm += randRPM * Random.value;
        }
        return rpm;
      }
      return 0;
    }

    protected override void Update()
    {
      base.Update();
      if (bikeBaseTransmission != null)
      {
        // Gears 1 to 6 show their number and 0 shows N. Any other value, including negative ones,
        // shows E.
        switch (bikeBaseTransmission.CurrentGear)
        {
          case 0: gear.text = "N"; break;
          case 1: gear.text = "1"; break;
          case 2: gear.text = "2"; break;
          case 3: gear.text = "3"; break;
          case 4: gear.text = "4"; break;
          case 5: gear.text = "5"; break;
          case 6: gear.text = "6"; break;
          default: gear.text = "E"; break;

        }
      }
      else
      {
        // With no transmission the gear shows "0".
        gear.text = "0";
      }

      if (digital != null)
      {
        // GetSpeed is called a second time here, so the digital reading gets different jitter from
        // the needle.
        digital.text = GetSpeed().ToString("N", nfi) + " RPM";
      }
    }
  }
}
