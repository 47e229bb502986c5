using Okay;
using Okay.Joints;
using UnityEngine;

namespace Motocross
{
  /// <summary>
  /// The bike root's engine: reads the throttle, takes its rpm from the back wheel through the
  /// gearbox (or revs freely in neutral), gives the torque of its curve, and drives the engine
  /// sound. It also hands the camera its controls and the UI its engine, gearbox and wheel.
  /// </summary>
  [RequireComponent(typeof(BikeBaseTransmission))]
  public class BikeEngine : BikeBaseEngine, IHasControls<VehicleCameraControls>
  {
    [Tooltip("Engine torque (N m) over rpm; 0 at the rev limit")]
    public AnimationCurve torqueCurve = new AnimationCurve(new Keyframe(0, 15), new Keyframe(6000, 22),
      new Keyframe(10000, 25), new Keyframe(13000, 20), new Keyframe(15000, 0));
    public float idleRpm = 1500;
    public float maxRpm = 15000;
    [Tooltip("How fast the rpm follows the throttle in neutral, rpm per second")]
    public float revRate = 20000;
    public EngineSound engineSound;
    public BikeUIAttach bikeUIAttach;
    [Tooltip("Wheel whose rate the speedometer shows")]
    public ODEConfigurableJoint speedometerWheel;

    /// <summary>
    /// Set every frame by BikeTransmission: the back wheel while a gear is engaged, else null.
    /// </summary>
    [System.NonSerialized]
    public ODEConfigurableJoint backWheel;

    /// <summary>Throttle, -1..1 (negative closes it and asks the changer to shift down).</summary>
    public float AccelerateCommand { get; private set; }

    const float RadPerSecToRpm = 60 / (2 * Mathf.PI);

    private BikeBaseTransmission _bikeBaseTransmission;
    private VehicleControls _vehicleControls;
    private VehicleCameraControls _vehicleCameraControls;

    private void Awake()
    {
      _bikeBaseTransmission = GetComponent<BikeBaseTransmission>();
      _vehicleControls = new VehicleControls();
    }

    private void OnEnable()
    {
      _vehicleControls.Enable();
      GetControls().Enable();
    }

    private void OnDisable()
    {
      _vehicleControls.Disable();
      GetControls().Disable();
    }

    private void Start()
    {
      if (bikeUIAttach != null)
      {
        bikeUIAttach.Attach(speedometerWheel, this, _bikeBaseTransmission);
      }
    }

    /// <summary>
    /// Made on first use: BikeCamera asks for them in its Awake, which may run before this one.
    /// </summary>
    public VehicleCameraControls GetControls() => _vehicleCameraControls ??= new VehicleCameraControls();

    private void Update()
    {
      AccelerateCommand = _vehicleControls.vehicle.accelerate.ReadValue<float>();
      if (backWheel != null)
      {
        CurrentRpm = backWheel.AngleRate * _bikeBaseTransmission.GearRatio * RadPerSecToRpm;
      }
      else
      {
        // Lerp clamps, so a closed or negative throttle aims at idle.
        CurrentRpm = Mathf.MoveTowards(CurrentRpm, Mathf.Lerp(idleRpm, maxRpm, AccelerateCommand), revRate * Time.deltaTime);
      }
      if (engineSound != null)
      {
        engineSound.UpdateSound(CurrentRpm, Mathf.Clamp01(AccelerateCommand));
      }
    }

    /// <summary>
    /// Torque on the back wheel's axle: the curve at this rpm, times the open throttle and the
    /// gear ratio; 0 in neutral.
    /// </summary>
    public float GetTorque()
    {
      return backWheel != null ? torqueCurve.Evaluate(CurrentRpm) * Mathf.Clamp01(AccelerateCommand) * _bikeBaseTransmission.GearRatio : 0;
    }
  }
}
