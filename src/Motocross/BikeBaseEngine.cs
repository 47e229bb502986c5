using UnityEngine;

namespace Motocross
{
  // BikeBaseEngine: what the meters read from an engine.
  public abstract class BikeBaseEngine : MonoBehaviour
  {
    public float CurrentRpm { get; protected set; }
  }
}
