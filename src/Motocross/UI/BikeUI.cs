/*
 * Holds a reference to the bike camera and has no behaviour.
 */
using Motocross.Camera;
using UnityEngine;

namespace Motocross.UI
{
    public class BikeUI : MonoBehaviour
    {
        public BikeCamera bikeCamera;
    }
}
