/*
 * Shows road speed on the dial, taken from a wheel joint's rotation rate times the wheel radius
 * and converted to km/h.
 */
using UnityEngine;
using Okay.Joints;

namespace Motocross.UI
{
  public class Speedometer : Meter
  {
    [Header("Wheel")]
    public ODEConfigurableJoint wheel;
    public float wheelRadius = 0.35f;

    public static float MStoKMH(float ms)
    {
      // Example: 10 m/s becomes 36 km/h.
      return ms * 3.6f;
    }

    protected override float GetSpeed()
    {
      if (wheel != null)
      {
        // Example: a rate of 20 times the 0.35 radius gives 7, which converts to 25.2. Negative
        // results, as when rolling backwards, are clamped to 0.
        return Mathf.Max(MStoKMH(wheel.AngleRateAverage10 * wheelRadius), 0);
      }
      return 0;
    }

    protected override void Update()
    {
      base.Update();
      if (digital != null)
      {
        digital.text = GetSpeed().ToString("N", nfi) + " KPH";
      }
    }
  }
}
