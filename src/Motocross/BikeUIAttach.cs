using Motocross.UI;
using Okay.Joints;
using UnityEngine;

namespace Motocross
{
    /// <summary>
    /// Allows attching various parts of bike to a bike's UI (events, etc)
    /// </summary>
    public class BikeUIAttach : MonoBehaviour
    {
        public Speedometer speedometer;
        public RPMMeter rpmMeter;

        /// <summary>
        /// Only passes references on; the speedometer reads from the wheel joint and the rev meter
        /// from the engine and transmission.
        /// </summary>
        public void Attach(ODEConfigurableJoint wheel, BikeBaseEngine bikeEngine, BikeBaseTransmission bikeTransmission)
        {
            speedometer.wheel = wheel;
            
            rpmMeter.bikeEngine = bikeEngine;
            rpmMeter.bikeBaseTransmission = bikeTransmission;
        }
    }
}
