using UnityEngine;

namespace Okay
{
    public static class OkayMouse
    {
        /// <summary>
        /// The pointer position as a screen point kept on the screen: a pointer dragged off the
        /// window would give a ray outside the view frustum.
        /// </summary>
        public static Vector3 GetPosition(Vector2 position) =>
            new Vector3(Mathf.Clamp(position.x, 0, Screen.width), Mathf.Clamp(position.y, 0, Screen.height), 0);
    }
}
