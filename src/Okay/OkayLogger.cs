using System;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Logs the messages whose type is in the enabled mask; verbose messages need verbose on too.
    /// </summary>
    public static class OkayLogger
    {
        [Flags]
        public enum LogType
        {
            Default = 1 << 0,
            LifeCycle = 1 << 1,
            OnTimeValidate = 1 << 2,
            ODESpringAndDamping = 1 << 3,
            EventHandler = 1 << 4,
            FixTerrain = 1 << 5,
            FixTerrainData = 1 << 6,
            OnSceneChanged = 1 << 7,
            OnPreferencesChanged = 1 << 8,
            OnPlayModeStateChanged = 1 << 9,
            OnSaving = 1 << 10,
            Contacts = 1 << 11,
            HandController = 1 << 12,
            LogEventFunctions = 1 << 13,
            Test = 1 << 14,
        }

        public static LogType enabledTypes = LogType.Default;

        public static bool verbose = false;

        public static void Log(LogType type, string message, UnityEngine.Object context = null)
        {
            if ((type & enabledTypes) != 0)
                Debug.Log(message, context);
        }

        public static void LogVerbose(LogType type, string message, UnityEngine.Object context = null)
        {
            if (verbose)
                Log(type, message, context);
        }

        public static void LogWarning(LogType type, string message, UnityEngine.Object context = null)
        {
            if ((type & enabledTypes) != 0)
                Debug.LogWarning(message, context);
        }
    }
}
