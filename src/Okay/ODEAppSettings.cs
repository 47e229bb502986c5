using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Application-wide settings: the physics engine and vehicle colour chosen in the menu for the
    /// scene being played, the option prefabs shown by the help menu, and the time settings.
    /// </summary>
    public static class ODEAppSettings
    {
        public enum PhysicsEngine
        {
            None,
            ODE,
            PhysX
        }

        public enum VehicleColor
        {
            Default,
            Red,
            Blue
        }

        public static PhysicsEngine PhysicsEnginePlay = PhysicsEngine.ODE;

        public static VehicleColor VehicleColorPlay = VehicleColor.Default;

        public static GameObject[] OptionPrefabs = new GameObject[0];

        public static float MaximumAllowedTimestep = 0.1f;

        public static int TargetFrameRate = 60;
    }
}
