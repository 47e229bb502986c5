/*
 * Picks gears automatically from the engine's throttle command and rpm each frame, calling the
 * transmission's GearUp and GearDown. Throttle selects one of three rpm bands (accelerate, cruise,
 * decelerate), and a countdown timer keeps one shift from being followed by another until
 * timeBeforeChangeGear seconds have passed.
 */
using UnityEngine;

namespace Motocross
{
  [RequireComponent(typeof(BikeEngine))]
  [RequireComponent(typeof(BikeBaseTransmission))]
  public class BikeAutomaticGearChanger : MonoBehaviour
  {
    [Tooltip("Change gear up Accelerate")]
    public float changeGearAccH = 12000.0f;
    [Tooltip("Change gear down Accelerate")]
    public float changeGearAccL = 9000.0f;
    [Tooltip("Change gear up Cruze")]
    public float changeGearCruH = 8000.0f;
    [Tooltip("Change gear down Cruze")]
    public float changeGearCruL = 3000.0f;
    [Tooltip("Change gear down Decelerate")]
    public float changeGearDecL = 9000.0f;
    public float timeBeforeChangeGear = 1.0f;
    /// <summary>
    /// Shift cooldown in seconds. A shift is allowed only while this is below zero. It starts at 0,
    /// so the first frame never shifts.
    /// </summary>
    private float _vTimeBeforeChangeGear = 0;
    private BikeEngine _bikeEngine;
    private BikeBaseTransmission _bikeBaseTransmission;

    void Awake()
    {
      _bikeEngine = gameObject.GetComponent<BikeEngine>();
      _bikeBaseTransmission = gameObject.GetComponent<BikeBaseTransmission>();
    }

    void Update()
    {
      float inAcc = _bikeEngine.AccelerateCommand;
      float inRPM = _bikeEngine.CurrentRpm;

      // Example: with the 1 s default, a shift at 12500 rpm while accelerating sets this to 1, so
      // no other shift happens for about one second of frames.
      if (_vTimeBeforeChangeGear < 0)
      {
        // Above 0.5 is acceleration; above -0.5 up to 0.5 is cruise; -0.5 or below is
        // deceleration.
        if (inAcc > 0.5f)
        {
          if (inRPM > changeGearAccH)
          {
            _bikeBaseTransmission.GearUp();
            _vTimeBeforeChangeGear = timeBeforeChangeGear;
          }
          if (inRPM < changeGearAccL)
          {
            _bikeBaseTransmission.GearDown();
            _vTimeBeforeChangeGear = timeBeforeChangeGear;
          }
        }
        else if (inAcc > -0.5f)
        {
          if (inRPM > changeGearCruH)
          {
            _bikeBaseTransmission.GearUp();
            _vTimeBeforeChangeGear = timeBeforeChangeGear;
          }
          if (inRPM < changeGearCruL)
          {
            _bikeBaseTransmission.GearDown();
            _vTimeBeforeChangeGear = timeBeforeChangeGear;
          }
        }
        else
        {
          // While decelerating the code only shifts down, never up.
          if (inRPM < changeGearDecL)
          {
            _bikeBaseTransmission.GearDown();
            _vTimeBeforeChangeGear = timeBeforeChangeGear;
          }
        }
      }
      // Runs every frame, whether or not a shift happened.
      _vTimeBeforeChangeGear -= Time.deltaTime;
    }
  }
}
