/*
 * Holds the surface parameters and a direction vector for one contact.
 */
using UnityEngine;

namespace Okay.Colliders
{
    public struct ODEContactInfo
    {
        public ODESurfaceParameters surface;
        public Vector3 fdir2;   //slip direction
    }
}
