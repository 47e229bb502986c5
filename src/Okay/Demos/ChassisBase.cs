/*
 * Reports a chassis' speed and displacement for the demos and leaves the velocity source to a
 * subclass for each physics engine. Start records the starting position that PrintChassisPosition
 * measures from. FixedUpdate keeps a physics-step clock that stamps the log lines.
 */
using UnityEngine;
using TMPro;

namespace Okay.Demos
{
    public abstract class ChassisBase : MonoBehaviour
    {
        public TMP_Text speed;

        void Start()
        {
            ResetScene();
        }

        public void ResetScene()
        {
            // Calling this again makes later position logs measure from the current spot.
            initialPosition = transform.position;
        }

        protected abstract Vector3 GetLinearVelocity();

        float componentTime = 0.0f;
        Vector3 initialPosition;
        /// <summary>
        /// Metres per second times 3.6 gives km/h, so 10 m/s shows as 36.0 km/h.
        /// </summary>
        const float MS2KMH = 3.6f;

        public override string ToString()
        {
            return string.Format("{0:f01} km/h", GetLinearVelocity().magnitude * MS2KMH);
        }

        public void PrintChassisPosition()
        {
            var v = transform.position - initialPosition;
            OkayLogger.Log(OkayLogger.LogType.Test, string.Format("{0:f03} Chassis Position {1:f02} meters ({2})", componentTime, v.magnitude, v), this);
        }

        public void PrintChassisVelocity()
        {
            var v = GetLinearVelocity();
            OkayLogger.Log(OkayLogger.LogType.Test, string.Format("{0:f03} Chassis Velocity {1:f01} km/h {2}", componentTime, (v.magnitude * MS2KMH), v), this);
        }

        void FixedUpdate()
        {
            componentTime += Time.fixedDeltaTime;
        }

        void Update()
        {
            // The label is optional, and when it is not assigned no speed is shown.
            if (speed)
            {
                speed.text = ToString();
            }
        }
    }
}
