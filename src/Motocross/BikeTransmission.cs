/*
 * Connects the engine to the back wheel joint and turns engine torque into wheel torque. The
 * torque is read once per frame in Update and applied on each physics step in FixedUpdate.
 */
using Okay.Joints;
using UnityEngine;

namespace Motocross
{
  [RequireComponent(typeof(BikeEngine))]
  public class BikeTransmission : BikeBaseTransmission
  {
    public ODEConfigurableJoint backWheel;
    public float torqueRatio = 0.5f;
    private BikeEngine _bikeEngine;
    private float _bikeWheelTorque = 0;

    protected override void Awake()
    {
      // Fetched before base.Awake runs.
      _bikeEngine = gameObject.GetComponent<BikeEngine>();

      Debug.Assert(_bikeEngine, this);
      base.Awake();
    }

    public override void Update()
    {
      base.Update();

      // The engine only gets the wheel while the base transmission reports Engaged, and null
      // otherwise.
      _bikeEngine.backWheel = Engaged ? backWheel : null;
      // Example: an engine torque of 40 with the default ratio of 0.5 gives 20 at the wheel.
      _bikeWheelTorque = _bikeEngine.GetTorque() * torqueRatio;
    }

    public void FixedUpdate()
    {
      // Fixed steps between two frames all reuse the value last computed in Update.
      backWheel.AddTorque1(_bikeWheelTorque);
    }
  }
}
