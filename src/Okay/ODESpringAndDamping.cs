/*
 * Stores a joint's user spring and damping and converts them to erp and cfm values, and back
 * again. OnTimeValidate clamps both inputs at zero and refreshes erp and cfm from
 * Time.fixedDeltaTime, so it has to run again whenever the fixed step or the values change. A
 * disabled entry gets zero erp and cfm.
 */
using System;
using UnityEngine;

namespace Okay
{
    [Serializable]
    public struct ODESpringAndDamping
    {
        public bool userEnabled;
        public float spring;
        public float damping;
        internal float erp, cfm;

        /// <summary> Returns (spring,damping). </summary>
        public static (float, float) GetHard() => ( DEFAULT_SPRING, DEFAULT_DAMPING );

        /// <summary> Returns (spring,damping). </summary>
        public static (float, float) GetSoft() => ( SOFT_SPRING, SOFT_DAMPING );
        /// <summary>
        /// Lock is zero and free is positive infinity.
        /// </summary>
        public static float GetLock() => 0.0f;
        public static float GetFree() => float.PositiveInfinity;
        public static ODESpringAndDamping CreateDefault() =>
            new ODESpringAndDamping { spring = DEFAULT_SPRING, damping = DEFAULT_DAMPING, userEnabled = true };

        public const float
            DEFAULT_SPRING =
                8.0e5f *
                2.25f; // increased even if highly uncertain, bad results in vr in default scene with joint limits
        public const float DEFAULT_DAMPING = 8.0e4f;
        public const float SOFT_SPRING = 2.0e3f;
        public const float SOFT_DAMPING = 4.9e2f;

        public static void ComputeERPAndCFM( float spring, float damping, out float erp, out float cfm,
                                             float fixedDeltaTime, UnityEngine.Object context )
        {
            // With step h, spring k and damping c: erp = k/(h·k + c) and cfm = 1/((h·k + c)·h).
            // For h 0.02, k 1000 and c 100, h·k + c = 120, erp ≈ 8.33 and cfm ≈ 0.417. With both
            // inputs zero, erp is 0 and cfm comes from DEFAULT_DAMPING alone.
            if( spring > 0.0f || damping > 0.0f )
            {
                erp = spring / ( fixedDeltaTime * spring + damping );
                cfm = 1.0f / ( ( fixedDeltaTime * spring + damping ) * fixedDeltaTime );
            }
            else
            {
                erp = 0.0f;
                cfm = 1.0f / ( ( DEFAULT_DAMPING ) * fixedDeltaTime );
            }

            OkayLogger.LogVerbose( OkayLogger.LogType.OnTimeValidate | OkayLogger.LogType.ODESpringAndDamping,
                $"ComputeERPAndCFM IN: {spring}, {damping}, {fixedDeltaTime} OUT: {erp}, {cfm}", context );
        }

        public static void ComputeSpringAndDamping( float erp, float cfm, out float spring, out float damping,
                                                    float fixedDeltaTime )
        {
            // Inverts ComputeERPAndCFM: erp 8.33, cfm 0.417 and h 0.02 return spring 1000 and
            // damping 120 − 20 = 100. A cfm that is not positive yields the defaults.
            if( cfm > 0.0f )
            {
                spring = erp / ( fixedDeltaTime * cfm );
                damping = 1.0f / ( fixedDeltaTime * cfm ) - fixedDeltaTime * spring;
            }
            else
            {
                spring = ODESpringAndDamping.DEFAULT_SPRING;
                damping = ODESpringAndDamping.DEFAULT_DAMPING;
            }
        }

        public void TonToKg()
        {
            // Skips rescaling when both values equal the defaults, so defaults stay unchanged in
            // either unit; as a struct method it changes only the variable it is called on.
            if( !Mathf.Approximately( spring, DEFAULT_SPRING ) || !Mathf.Approximately( damping, DEFAULT_DAMPING ) )
            {
                spring *= 1000f;
                damping *= 1000f;
                OnTimeValidate( null );
            }
        }

        public void KgToTon()
        {
            // Same rule as TonToKg in the other direction, rescaling by 0.001 and then refreshing
            // erp and cfm.
            if( !Mathf.Approximately( spring, DEFAULT_SPRING ) || !Mathf.Approximately( damping, DEFAULT_DAMPING ) )
            {
                spring *= 0.001f;
                damping *= 0.001f;
                OnTimeValidate( null );
            }
        }

        public void OnTimeValidate( UnityEngine.Object context )
        {
            OkayLogger.LogVerbose( OkayLogger.LogType.OnTimeValidate | OkayLogger.LogType.ODESpringAndDamping,
                nameof( ODESpringAndDamping ), context );

            // Clamp to >= 0
            spring = Mathf.Max( spring, 0.0f );
            damping = Mathf.Max( damping, 0.0f );

            // A disabled entry zeroes erp and cfm instead of computing them.
            if( userEnabled )
                ComputeERPAndCFM( spring, damping, out erp, out cfm, Time.fixedDeltaTime, context );
            else
                erp = cfm = 0.0f;
        }
    }
}
