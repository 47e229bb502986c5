using System.Reflection;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Binds a UI control to a field or property of type T, named targetName, of targetComponent.
    /// </summary>
    public abstract class Binder<T> : MonoBehaviour, IHasTargetComponent, IHasRefreshUI
    {
        [TargetComponent]
        public Component targetComponent;
        [Target]
        public string targetName;
        [Tooltip("Shown instead of the member's name when set")]
        public string displayName;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public Component GetTargetComponent() => targetComponent;
        public System.Type GetTargetType() => typeof(T);

        public virtual void OnValidate()
        {
        }

        /// <summary>
        /// Validated when enabled too, as the editor validates on load, so a control that shows
        /// names its member and shows its current value.
        /// </summary>
        void OnEnable() => OnValidate();

        public string GetDisplayName() => string.IsNullOrEmpty(displayName) ? targetName : displayName;

        public abstract void RefreshUI();

        public T GetValue()
        {
            var field = targetComponent.GetType().GetField(targetName, Flags);
            return (T)(field != null ? field.GetValue(targetComponent) : targetComponent.GetType().GetProperty(targetName, Flags).GetValue(targetComponent));
        }

        public virtual void SetValue(T value)
        {
            var field = targetComponent.GetType().GetField(targetName, Flags);
            if (field != null) field.SetValue(targetComponent, value);
            else targetComponent.GetType().GetProperty(targetName, Flags).SetValue(targetComponent, value);
            RefreshUI();
        }
    }
}
