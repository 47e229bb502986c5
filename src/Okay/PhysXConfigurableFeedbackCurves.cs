/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Okay
{
public class PhysXConfigurableFeedbackCurves : MonoBehaviour
{
}
}
