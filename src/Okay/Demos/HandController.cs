/*
 * Lets the user grab a rigidbody with the mouse or gamepad and drag it like a damped spring. On
 * the frame a grab starts, Update casts a ray from the current camera. It tests every ODE collider
 * through the attached ODERayCollider, then PhysX colliders, and keeps the nearest grabbable body
 * with the hit point in that body's local space. While the grab is held, FixedUpdate pulls the
 * anchor toward a point at the same distance along the current ray, damps it, and draws the line;
 * releasing clears the grab.
 */
using System.Collections;
using Okay.Colliders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Okay.Demos {
   [RequireComponent(typeof(ODERayCollider)), RequireComponent(typeof(LineRenderer))]
   public class HandController : MonoBehaviour {
      public float force = 250;
      public float friction = 100;
      [OkayDescription("Press <b>modifier 1</b> for more force.")]
      HandControls _handControls;
      /// <summary>
      /// Filled in Start from the UI object; while any of these buttons is pressed, Update cancels
      /// the grab so clicks on the buttons do not drag bodies.
      /// </summary>
      OkayButton[] okayButtons = new OkayButton[0];
      const float DefaultMultiplier = 5.0f;
      float _forceScale = 1.0f;
      public GameObject UI;
      LineRenderer _lineRenderer;
      ODERayCollider _rayCollider;
      ODERigidbody _odeRigidBody;
      Rigidbody _physxRigidBody;
      Vector3 _anchor;
      float _currentDistance = 0;
      /// <summary>
      /// Reused buffer for RaycastNonAlloc, so at most 10 PhysX hits are considered.
      /// </summary>
      RaycastHit[] _hits = new RaycastHit[10];

      protected void Awake() {
         _rayCollider = gameObject.GetComponent<ODERayCollider>();
         _lineRenderer = gameObject.GetComponent<LineRenderer>();
         _handControls = new HandControls();
      }

      void OnEnable() {
         _handControls.Enable();
         Debug.Assert(InputsModifiers.Exists);
         // Both started and canceled route here, and the handler reads the value to pick the
         // multiplier.
         InputsModifiers.Instance.Modifier1.started += Modifier1Changed;
         InputsModifiers.Instance.Modifier1.canceled += Modifier1Changed;
      }

      void Modifier1Changed(InputAction.CallbackContext context) {
         // Holding past half gives DefaultMultiplier, so a force of 250 becomes 1250; releasing
         // reads 0 and restores 1.
         SetStrength(context.ReadValue<float>() > 0.5f ? DefaultMultiplier : 1);
      }

      void SetStrength(float inStrength) {
         _forceScale = inStrength;
      }

      void OnDisable() {
         _handControls.Disable();
         // The modifier singleton may be gone during teardown, in which case unsubscribing is
         // skipped.
         if (InputsModifiers.Exists) {
            InputsModifiers.Instance.Modifier1.started -= Modifier1Changed;
            InputsModifiers.Instance.Modifier1.canceled -= Modifier1Changed;
         }
      }

      float Force => force * _forceScale;


      IEnumerator Start() {
         // The LineRenderer must start disabled, because Grab enables it only while dragging and
         // DontGrab hides it again.
         Debug.Assert(_lineRenderer.enabled == false, this);
         // even if we Find
         yield return null;
         yield return null;
         // may as well do 3.
         yield return null;
         if (UI) {
            okayButtons = UI.GetComponentsInChildren<OkayButton>();
         }

         OkayLogger.Log(OkayLogger.LogType.HandController, $"HandController Start. Force: {force}", this);
      }

      /// <summary>
      /// With the mouse grab held, the ray passes through the pointer; otherwise it is the camera's
      /// forward ray, which a gamepad grab uses.
      /// </summary>
      Ray GetRay() {
         var cam = CameraManager.StaticGetCurrentCamera();
         if (_handControls.grab.withMouse.IsPressed()) {
            return cam.ScreenPointToRay(OkayMouse.GetPosition(_handControls.grab.mousePosition.ReadValue<Vector2>()));
         } else {
            return new Ray(cam.transform.position, cam.transform.forward);
         }
      }

      Vector3 Grab(Vector3 wAnchor, Color color) {
         var ray = GetRay();
         // The target stays _currentDistance along the ray, so turning the view or moving the
         // pointer moves it while the grab distance stays fixed.
         var wTarget = ray.origin + ray.direction * _currentDistance;
         Debug.DrawLine(wAnchor, wTarget, color);
         _lineRenderer.enabled = true;
         _lineRenderer.useWorldSpace = true;
         _lineRenderer.SetPosition(0, wTarget);
         _lineRenderer.SetPosition(1, wAnchor);
         _lineRenderer.material.color = color;
         return wTarget;
      }

      void DontGrab() {
         _odeRigidBody = null;
         _physxRigidBody = null;
         _anchor = Vector3.zero;
         // MaxValue lets any hit on the next grab count as nearest.
         _currentDistance = float.MaxValue;
         _lineRenderer.enabled = false;
      }

      void FixedUpdate() {
         if (_handControls.grab.withMouse.IsPressed() || _handControls.grab.withGamepad.IsPressedU()) {
            if (_odeRigidBody) {
               var wAnchor = _odeRigidBody.transform.TransformPoint(_anchor);
               var wTarget = Grab(wAnchor, Color.blue);
               // The pull is proportional to the gap; for example, a 0.1 gap with Force 250 gives
               // 25. The damping force below is friction times the anchor's velocity.
               _odeRigidBody.AddForceAtPosition((wTarget - wAnchor) * Force, wAnchor);
               var vel = _odeRigidBody.GetPointVel(wAnchor);
               _odeRigidBody.AddForceAtPosition(-vel * friction, wAnchor);
            }

            if (_physxRigidBody) {
               var wAnchor = _physxRigidBody.transform.TransformPoint(_anchor);
               var wTarget = Grab(wAnchor, Color.blue);
               _physxRigidBody.AddForceAtPosition((wTarget - wAnchor) * Force, wAnchor);
               // Takes the anchor in local space, which matches how _anchor is stored.
               var vel = _physxRigidBody.GetRelativePointVelocity(_anchor);
               _physxRigidBody.AddForceAtPosition(-vel * friction, wAnchor);
            }
         } else {
            DontGrab();
         }
      }

      void Update() {
         // debug ui blocker
         foreach (OkayButton button in okayButtons) {
            if (button.Pressed) {
               DontGrab();
               return;
            }
         }

         if (_handControls.grab.withMouse.WasPressedThisFrame() || _handControls.grab.withGamepad.WasPressedThisFrame()) {
            var cam = CameraManager.StaticGetCurrentCamera();

            var ray = GetRay();
            transform.position = cam.transform.position;
            transform.forward = ray.direction;
            // Reset so that the nearest hit across both passes below wins.
            _currentDistance = float.MaxValue;
            var collision = ODEEngine.Instance.GetNextCollision();
            Debug.Assert(collision != null);
            foreach (var other in ODEEngine.Instance.collidersSet) {
               // Only colliders on layers the camera renders are tested.
               if ((1 << other.gameObject.layer & cam.cullingMask) != 0) {
                  int contactCount = collision.CollideImmediate(_rayCollider, other);
                  if (contactCount > 0) {
                     // Measured from this object, which was just moved to the camera position.
                     var distance= (collision.contactGeoms[0].pos - transform.position).magnitude;
                     Debug.Assert(other.enabled);
                     // Colliders without an ODE rigidbody are skipped even when they are closer.
                     if (distance < _currentDistance && other.odeRigidbody) {
                        _currentDistance = distance;
                        _odeRigidBody = other.odeRigidbody;
                        _anchor = _odeRigidBody.transform.InverseTransformPoint(collision.contactGeoms[0].pos);
                     }
                  }
               }
            }
            // PhysX hits replace the ODE pick only when closer, and they clear the ODE body so
            // only one body is held.
            var hitCount = Physics.RaycastNonAlloc(ray.origin, ray.direction, _hits, _rayCollider.length, cam.cullingMask);
            for (int i = 0; i < hitCount; i++) {
               var hit = _hits[i];
               var distance = hit.distance;
               if (distance < _currentDistance) {
                  var rb = hit.collider.attachedRigidbody;
                  // Kinematic bodies and colliders without a rigidbody cannot be grabbed.
                  if (rb != null && !rb.isKinematic) {
                     _currentDistance = distance;
                     _physxRigidBody = rb;
                     _anchor = _physxRigidBody.transform.InverseTransformPoint(hit.point);
                     _odeRigidBody = null;
                  }
               }
            }
         }
      }
   }
}
