using UnityEngine;

namespace Motocross
{
  /// <summary>
  /// Gearbox state: gear 0 is neutral (N), gears 1 and up use gearRatios[gear - 1].
  /// </summary>
  public abstract class BikeBaseTransmission : MonoBehaviour
  {
    [Tooltip("Engine turns per back wheel turn, for gears 1, 2, ...")]
    public float[] gearRatios = { 60, 48, 38.4f, 30.7f, 24.6f, 19.7f };

    public int CurrentGear { get; private set; }
    public bool Engaged => CurrentGear > 0;
    public float GearRatio => Engaged ? gearRatios[CurrentGear - 1] : 0;

    // Hooks for the concrete gearboxes, which call them first.
    protected virtual void Awake()
    {
    }

    public virtual void Update()
    {
    }

    public void GearUp()
    {
      CurrentGear = Mathf.Clamp(CurrentGear + 1, 0, gearRatios.Length);
    }

    public void GearDown()
    {
      CurrentGear = Mathf.Clamp(CurrentGear - 1, 0, gearRatios.Length);
    }
  }
}
