// Stand-in for TextMeshPro's text: the screen is not drawn, so a text prints itself when it changes.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        string shown;

        public string text
        {
            get => shown;
            set
            {
                if (shown == value)
                    return;
                shown = value;
                // What a scene is built with is not a change.
                if (!Engine.loading)
                    Debug.Log(gameObject.name + ": " + value);
            }
        }
    }
}
