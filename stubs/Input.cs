// Stand-ins for ControlFreak2's input (the mouse, fed by the host) and for the Standard Assets'
// first-person controller, which here holds what the game's scripts touch and moves nothing.
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        public static Vector3 mousePosition;
        internal static bool clicked;

        public static bool GetMouseButtonDown(int button) => button == 0 && clicked;

        /// <summary>
        /// The host's part: a left click at a screen point, seen for one frame.
        /// </summary>
        public static void Click(Vector3 point)
        {
            mousePosition = point;
            clicked = true;
        }
    }
}

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class RigidbodyFirstPersonController : MonoBehaviour
    {
        public MouseLook mouseLook = new MouseLook();
        public Animator anim;
    }

    /// <summary>
    /// No mouse turns the view here, so there is no look to set again.
    /// </summary>
    public class MouseLook
    {
        public void ReInit()
        {
        }
    }
}
