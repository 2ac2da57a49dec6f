/*
 * On a mouse click or touch, casts a ray from the main camera through the pointer and moves this
 * object to the surface that was hit. It then passes its transform to setTargetOn through a
 * SetTarget message.
 */
using UnityEngine;



namespace UnityStandardAssets.SceneUtils

{

    public class PlaceTargetWithMouse : MonoBehaviour

    {

        public float surfaceOffset = 1.5f;

        public GameObject setTargetOn;



        private void Update()

        {

            if (ControlFreak2.CF2Input.GetMouseButtonDown(0))

            {

                RaycastHit hit;

                if (Physics.Raycast(Camera.main.ScreenPointToRay(ControlFreak2.CF2Input.mousePosition), out hit))

                {

                    // Lifts the point off the surface along its normal, 1.5 units by default, so
                    // the object does not sit inside the geometry.
                    transform.position = hit.point + hit.normal*surfaceOffset;

                    if (setTargetOn != null)

                    {

                        // SendMessage fails at runtime if no component on setTargetOn has a
                        // SetTarget method.
                        setTargetOn.SendMessage("SetTarget", transform);

                    }

                }

            }

        }

    }

}
