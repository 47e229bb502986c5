/*
 * Tints the first Renderer found on the object or its children with disabledColor while the
 * derived class reports sleeping. Otherwise it restores the colour captured at Start.
 */
using UnityEngine;

namespace Okay
{
    public abstract class ShowSleepingBase : MonoBehaviour, IHasUserGuideText
    {
        public Color disabledColor = new Color32(255, 255, 64, 255);

        Renderer _renderer;
        Color _originalColor = Color.black;

        protected abstract bool IsSleeping();

        public string GetUserGuideText()
        {
            return @"This behaviour is used to change the colour of a GameObject, according to if the associated Rigidbody is sleeping or not.
Sleeping is an optimisation technique where bodies at rest are no longer updated.";
        }

        // All derived classes should call base.Start() at the end of their Start function.
        public virtual void Start()
        {
            // With no renderer in children, Update tints nothing.
            _renderer = gameObject.GetComponentInChildren<Renderer>();
            if (_renderer)
            {
                // The colour is read from the shared material once, before any per-object tint is
                // written.
                _originalColor = _renderer.sharedMaterial.color;
            }
        }

        void Update()
        {
            if (_renderer)
                _renderer.material.color = (IsSleeping() ? disabledColor : _originalColor);
        }
    }
}
