/*
 * An empty MonoBehaviour component with no fields or behaviour of its own.
 */
using Okay;
using Okay.Replay;
using UnityEngine;

namespace Motocross
{
    public class BikeTransmissionReplayElement : MonoBehaviour
    {

    }
}
