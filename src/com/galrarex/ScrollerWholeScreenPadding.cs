/*
 * Serves only as an edit-mode component: once the game is playing, Start removes it, and Update
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    [RequireComponent(typeof(VerticalLayoutGroup)), ExecuteInEditMode]
    public class ScrollerWholeScreenPadding : MonoBehaviour
    {
        void Start()
        {
            if (Application.isPlaying)
            {
                Destroy(this);
            }
        }

        void Update()
        {
        }
    }
}
