/*
 * Holds the contact surface settings a collider uses, split into friction, penetration and motion
 * groups, and merges two colliders' settings into one result. Each group has its own priority.
 * When two groups are merged, the higher priority group is copied whole; on a tie, the group's
 * fields are merged one by one. After a merge, the validation methods rederive dependent fields
 * such as mu2, rho2, erp0 and the per-axis CFMs from their source fields. The combined asset is
 * supplied by the caller and overwritten in place.
 */
using UnityEngine;
using System.Reflection;

namespace Okay.Colliders
{

    [CreateAssetMenu][HelpURL("https://docs.physics-tools.example/documentation/")]
    public class ODESurfaceParameters : ScriptableObject, IHasUserGuideText, IHasUserGuideImage
    {
#region IHasUserGuideText

        /// <summary>
        /// Returns fixed help text for this asset; the text contains rich-text bold tags for
        /// whatever displays it.
        /// </summary>
        public string GetUserGuideText()
        {
            return
"The <b>ODE Contact</b> joint prevents body 1 and body 0 from inter-penetrating at the contact point. It does this by only allowing the bodies to have an \"outgoing\" velocity in the direction of the contact normal. ODE Contact joints typically have a lifetime of one time step. They are created and deleted in response to collision detection.\n" +
"ODE Contact joints can simulate friction at the contact by applying special forces in the two friction directions that are perpendicular to the normal.\n" +
"fdir1 is a \"first friction direction\" vector that defines a direction along which frictional force is applied. It must be of unit length and perpendicular to the contact normal (so it is typically tangential to the contact surface). It should only be defined if the dContactFDir1 flag is set in surface.mode. The \"second friction direction\" is a vector computed to be perpendicular to both the contact normal and fdir1.\n" +
"\n" +
"<b>Surface</b> is a substructure that is set by the user. Its members define the properties of the colliding surfaces.It has the following members:\n" +
"- mu : Coulomb friction coefficient. This must be in the range 0 to dInfinity. 0 results in a frictionless contact, and dInfinity results in a contact that never slips. Note that frictionless contacts are less time consuming to compute than ones with friction, and infinite friction contacts can be cheaper than contacts with finite friction. This must always be set.\n" +
"- mu2 : Optional Coulomb friction coefficient for friction direction 2 (0..dInfinity).\n" +
"- rho: Optional rolling friction coefficient.\n" +
"- rho2: Optional rolling friction coefficient.\n" +
"- rhoN: Optional rolling friction coefficient.\n" +
"- bounce : Restitution parameter (0..1). 0 means the surfaces are not bouncy at all, 1 is maximum bouncyness.\n" +
"- bounce_vel : The minimum incoming velocity necessary for bounce. Incoming velocities below this will effectively have a bounce parameter of 0.\n" +
"- spring : Contact normal \"softness\" parameter.\n" +
"- damping : Contact normal \"softness\" parameter.\n" +
"- motion1, motion2 : Surface velocity in friction directions 1 and 2.\n" +
"- slip1, slip2 : The coefficients of force - dependent - slip (FDS) for friction directions 1 and 2.\n" +
"\n" +
"<b>FDS</b> is an effect that causes the contacting surfaces to slide past each other with a velocity that is proportional to the force that is being applied tangentially to that surface.\n" +
"Consider a contact point where the coefficient of friction mu is infinite. Normally, if a force f is applied to the two contacting surfaces, to try and get them to slide past each other, they will not move. However, if the FDS coefficient is set to a positive value k then the surfaces will slide past each other, building up to a steady velocity of k* f relative to each other.\n" +
"Note that this is quite different from normal frictional effects: the force does not cause a constant acceleration of the surfaces relative to each other - it causes a brief acceleration to achieve the steady velocity.\n" +
"This is useful for modelling some situations, in particular tires. For example, consider a car at rest on a road. Pushing the car in its direction of travel will cause it to start moving (i.e. the tires will start rolling). Pushing the car in the perpendicular direction will have no effect, as the tires do not roll in that direction. However - if the car is moving at a velocity v, applying a force f in the perpendicular direction will cause the tires to slip on the road with a velocity proportional to f*v (Yes, this really happens).\n" +
"To model this in ODE set the tire-road contact parameters as follows: set friction direction 1 in the direction that the tire is rolling in, and set the FDS slip coefficient in friction direction 2 to k*v, where v is the tire rolling velocity and k is a tire parameter that you can chose based on experimentation.\n" +
"Note that FDS is quite separate from the sticking/ slipping effects of Coulomb friction -both modes can be used together at a single contact point.\n" + 
"\n" +
"When combining surface parameters (two colliders touch but have different surface parameters), the parameter group with highest priority wins. When the two groups have the same priority then values are averaged.";
        }

        /// <summary>
        /// Returns only a name string for the guide image; nothing here loads or checks an image.
        /// </summary>
        public string GetUserGuideImage()
        {
            return "ODESurfaceParameters";
        }

#endregion IHasUserGuideText

        /// <summary>
        /// Refreshes the penetration group first and then mirrors the friction coefficients; the
        /// two touch separate groups, so neither depends on the other's result. The collider
        /// combine path also calls this on the merged asset.
        /// </summary>
        public void OnValidate()
        {
            OnTimeValidate();
            friction.OnValidate();
        }

        /// <summary>
        /// Logs at verbose level and refreshes the penetration group, passing this asset as the log
        /// context; unlike OnValidate it leaves friction untouched.
        /// </summary>
        public void OnTimeValidate()
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODESurfaceParameters", this);
            penetration.OnTimeValidate(this);
        }

        /// <summary>
        /// Each group is a separate serializable object with its own priority, so friction,
        /// penetration and motion can each be won by a different collider in a merge.
        /// </summary>
        public Friction friction = new Friction();
        public Penetration penetration = new Penetration();
        public Motion motion = new Motion();

        [System.Serializable]
        public class Friction
        {
            /// <summary>
            /// The merge has no special handling for enums, so the model is copied from the winning
            /// side, or from the first collider on a tie.
            /// </summary>
            public enum Model
            {
                None,
                Constant,
                PyramidApproximation,
                NEW_DepthDependant
            }

            /// <summary>
            /// Keeps the secondary coefficients in step with the primary ones while the
            /// axis-dependent flags are off. For example, mu 5 with muAxisDependant false forces
            /// mu2 to 5, and rho 0.2 is copied to both rho2 and rhoN. With a flag on, the secondary
            /// values stay as set.
            /// </summary>
            public void OnValidate()
            {
                if (!muAxisDependant)
                {
                    mu2 = mu;
                }

                if (!rhoAxisDependant)
                {
                    rho2 = rho;
                    rhoN = rho;
                }
            }

            /// <summary>
            /// Compared against the other collider's friction priority. Being an int, it is never
            /// averaged and is taken from the first side on a tie.
            /// </summary>
            [Tooltip("Used when combining surface parameters")]
            public int priority = 10;

            public Model model = Model.PyramidApproximation;

            [Tooltip("Friction coefficient (0..dInfinity)")]
            public float mu = 5f;
            /// <summary>
            /// When false, OnValidate overwrites mu2 with mu.
            /// </summary>
            public bool muAxisDependant = false;
            [RequiresCondition("friction.muAxisDependant", true)]
            public float mu2 = 5f;

            [Tooltip("Optional rolling friction coefficient")]
            public float rho = 0f;
            /// <summary>
            /// When false, OnValidate overwrites rho2 and rhoN with rho.
            /// </summary>
            public bool rhoAxisDependant = false;
            [RequiresCondition("friction.rhoAxisDependant", true)]
            public float rho2 = 0f;
            [RequiresCondition("friction.rhoAxisDependant", true)]
            public float rhoN = 0f;
        }

        /// <summary>
        /// The only group with no validation step, so its merged fields are stored as they come out
        /// of the merge.
        /// </summary>
        [System.Serializable]
        public class Motion
        {
            [Tooltip("Used when combining surface parameters")]
            public int priority = 10;

            [Tooltip("Surface velocity in friction direction 1")]
            public float motion1 = 0f;
            [Tooltip("Surface velocity in friction direction 2")]
            public float motion2 = 0f;
            [Tooltip("Surface velocity in friction direction N")]
            public float motionN = 0f;

            [Tooltip("Coefficient of force-dependent-slip (FDS) for friction direction 1")]
            public float slip1 = 0f;
            [Tooltip("Coefficient of force-dependent-slip (FDS) for friction direction 2")]
            public float slip2 = 0f;
        }

        [System.Serializable]
        public class Penetration
        {
            [Tooltip("Used when combining surface parameters")]
            public int priority = 10;

            public bool doBounce = true;

            [Tooltip("Restitution parameter (0..1)")]
            [RequiresCondition("penetration.doBounce", true)]
            public float bounce = 0.1f;

            [Tooltip("The minimum incoming velocity necessary for bounce")]
            [RequiresCondition("penetration.doBounce", true)]
            public float bounce_vel = 0f;

            /// <summary>
            /// Its erp and cfm feed erp0 and cfm0 whenever userEnabled is set; see OnTimeValidate.
            /// </summary>
            [SpringAndDamping]
            public ODESpringAndDamping springAndDamping = ODESpringAndDamping.CreateDefault();
            /// <summary>
            /// OnTimeValidate overwrites this while springAndDamping.userEnabled is true, so a
            /// value entered here only persists when that flag is off.
            /// </summary>
            [RequiresCondition("penetration.springAndDamping.userEnabled", false)]
            public float erp0 = 0f;
            [RequiresCondition("penetration.springAndDamping.userEnabled", false)]
            public float cfm0 = 0f;
            /// <summary>
            /// When false, every validation replaces cfm1, cfm2 and rollCFM with cfm0.
            /// </summary>
            public bool cfmAxisDependant = false;
            [Tooltip("Friction direction 1")]
            [RequiresCondition("penetration.cfmAxisDependant", true)]
            public float cfm1 = 0f;
            [Tooltip("Friction direction 2")]
            [RequiresCondition("penetration.cfmAxisDependant", true)]
            public float cfm2 = 0f;
            [Tooltip("Rolling friction")]
            [RequiresCondition("penetration.cfmAxisDependant", true)]
            public float rollCFM = 0f;

            /// <summary>
            /// Lets springAndDamping validate itself with the given context when it is user
            /// enabled, copies its erp and cfm into erp0 and cfm0, and then spreads cfm0 to the
            /// per-axis values. The order matters: the axis copy must read cfm0 after it may have
            /// been refreshed. Example: userEnabled true with springAndDamping.cfm at 0.01 and
            /// cfmAxisDependant false leaves cfm0, cfm1, cfm2 and rollCFM all at 0.01.
            /// </summary>
            public void OnTimeValidate(Object context)
            {
                OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "Penetration", context);

                if (springAndDamping.userEnabled)
                {
                    springAndDamping.OnTimeValidate(context);
                    erp0 = springAndDamping.erp;
                    cfm0 = springAndDamping.cfm;
                }

                // Still runs when springAndDamping is not user enabled, so cfm1, cfm2 and rollCFM
                // then follow the cfm0 set directly.
                if (!cfmAxisDependant)
                {
                    cfm1 = cfm0;
                    cfm2 = cfm0;
                    rollCFM = cfm0;
                }
            }
        }

        /// <summary>
        /// Get0 and Get1 copy one side whole; Combine merges field by field in the generic merge.
        /// </summary>
        public enum CombineMethod
        {
            Get0, Get1, Combine
        }

        /// <summary>
        /// Higher priority wins outright and equal priorities merge; for example 12 against 10
        /// gives Get0, 10 against 15 gives Get1, and 10 against 10 gives Combine.
        /// </summary>
        private static CombineMethod GetCombineMethod(int priority0, int priority1)
        {
            if (priority0 > priority1)
            {
                return CombineMethod.Get0;
            }
            else if (priority1 > priority0)
            {
                return CombineMethod.Get1;
            }
            else
            {
                return CombineMethod.Combine;
            }
        }

        /// <summary>
        /// Merges the shared settings of two colliders into combinedSurfaceParameters and validates
        /// the result. When both colliders hold the same asset, that asset is returned directly and
        /// combinedSurfaceParameters is left untouched. The returned object may therefore be a
        /// shared asset, and writing to it would change that asset.
        /// </summary>
        public static ODESurfaceParameters Combine(ODECollider collider0, ODECollider collider1, ODESurfaceParameters combinedSurfaceParameters)
        {
            ODESurfaceParameters surfaceParameters0 = collider0.SharedSurfaceParameters;
            ODESurfaceParameters surfaceParameters1 = collider1.SharedSurfaceParameters;

            if (surfaceParameters0 == surfaceParameters1)
            {
                return surfaceParameters0;
            }

            Combine(surfaceParameters0, surfaceParameters1, combinedSurfaceParameters);

            // Re-runs penetration and friction validation on the whole merged asset; the per-group
            // merge has already validated both groups once.
            combinedSurfaceParameters.OnValidate();

            return combinedSurfaceParameters;
        }

        /// <summary>
        /// Merges each group under its own priority choice and validates friction and penetration
        /// right after each is copied, so their derived fields follow the merged sources.
        /// Penetration is validated with the combined asset as its log context.
        /// </summary>
        public static void Combine(
            ODESurfaceParameters s0,
            ODESurfaceParameters s1,
            ODESurfaceParameters combined)
        {
            Combine(
                s0.friction,
                s1.friction,
                combined.friction,
                GetCombineMethod(s0.friction.priority, s1.friction.priority));
            combined.friction.OnValidate();

            Combine(
                s0.penetration,
                s1.penetration,
                combined.penetration,
                GetCombineMethod(s0.penetration.priority, s1.penetration.priority));
            combined.penetration.OnTimeValidate(combined);

            // Motion is copied without validation, since it has no derived fields.
            Combine(
                s0.motion,
                s1.motion,
                combined.motion,
                GetCombineMethod(s0.motion.priority, s1.motion.priority));
        }

        /// <summary>
        /// Merges two objects of the same type by reflection over their public instance fields,
        /// writing into combinedSurfaceParameters and returning it. The branch for each field is
        /// chosen by its exact field type; when one side wins, every field is copied from it.
        /// </summary>
        private static T Combine<T>(
            T surfaceParameters0,
            T surfaceParameters1,
            T combinedSurfaceParameters,
            CombineMethod combinedMethod)
        {
            // Fields:
            FieldInfo[] fieldInfos = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);

            // Writes go through this object reference. When T is a value type it holds a boxed
            // copy, so the changes are seen only through the returned (T)asObject, not through the
            // passed argument.
            object asObject = combinedSurfaceParameters;
            foreach (var fieldInfo in fieldInfos)
            {
                if (fieldInfo.FieldType == typeof(float))
                {
                    float value = 0f;
                    
                    switch (combinedMethod)
                    {
                        case CombineMethod.Get0:
                            value = (float)fieldInfo.GetValue(surfaceParameters0);
                            break;
                        case CombineMethod.Get1:
                            value = (float)fieldInfo.GetValue(surfaceParameters1);
                            break;
                        case CombineMethod.Combine:
                            // On a tie, floats take the mean; for example bounce 0.1 and 0.3 gives
                            // 0.2, and mu 5 and 3 gives 4.
                            value = ((float)fieldInfo.GetValue(surfaceParameters0) + (float)fieldInfo.GetValue(surfaceParameters1)) * 0.5f;
                            break;
                    }

                    fieldInfo.SetValue(asObject, value);
                }
                else if (fieldInfo.FieldType == typeof(bool))
                {
                    bool value = false;

                    switch (combinedMethod)
                    {
                        case CombineMethod.Get0:
                            value = (bool)fieldInfo.GetValue(surfaceParameters0);
                            break;
                        case CombineMethod.Get1:
                            value = (bool)fieldInfo.GetValue(surfaceParameters1);
                            break;
                        case CombineMethod.Combine:
                            // On a tie, a flag ends up on if either side has it on; for example
                            // doBounce true and false gives true.
                            value = (bool)fieldInfo.GetValue(surfaceParameters0) || (bool)fieldInfo.GetValue(surfaceParameters1);
                            break;
                    }

                    fieldInfo.SetValue(asObject, value);
                }
                else if (fieldInfo.FieldType == typeof(ODESpringAndDamping))
                {
                    // Starts from the default value, recurses into the same merge for its fields,
                    // and validates the result without a log context before storing it back.
                    ODESpringAndDamping value = default;

                    value = Combine(
                        (ODESpringAndDamping)fieldInfo.GetValue(surfaceParameters0),
                        (ODESpringAndDamping)fieldInfo.GetValue(surfaceParameters1),
                        value,
                        combinedMethod);
                    value.OnTimeValidate(null);

                    fieldInfo.SetValue(asObject, value);
                }
                else
                {
                    // Any other field type is never averaged: a tie falls back to side 0, so for
                    // equal priorities the first collider decides ints such as priority and enums
                    // such as the friction model.
                    switch (combinedMethod)
                    {
                        case CombineMethod.Get0:
                        case CombineMethod.Combine:
                            fieldInfo.SetValue(asObject, fieldInfo.GetValue(surfaceParameters0));
                            break;
                        case CombineMethod.Get1:
                            fieldInfo.SetValue(asObject, fieldInfo.GetValue(surfaceParameters1));
                            break;
                        default:
                            break;
                    }

                }
            }

            return (T)asObject;
        }
    }
}
