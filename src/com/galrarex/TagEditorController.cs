using UnityEngine;

namespace com.galrarex
{
    /// <summary>
    /// Scene settings for contact shadows: whether they are cast, and the effect placed where a frame's
    /// contact point meets the ground.
    /// </summary>
    public class TagEditorController : MonoBehaviour
    {
        public bool shadowsEnabled;
        public GameObject shadowFX;

        static TagEditorController instance;

        // The one in the scene, or null when there is none.
        public static TagEditorController Get
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<TagEditorController>();
                return instance;
            }
        }
    }
}
