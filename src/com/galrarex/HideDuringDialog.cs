/*
 * Hides its GameObject when dialogs open and shows it again once they close, according to
 * hideType. It uses the dialog visibility event and BaseDialog's list of active dialogs.
 */
using UnityEngine;


namespace com.galrarex
{
    /// <summary>
    /// To be deprecated. Use VisibilityControl instead.
    /// </summary>
    public class HideDuringDialog : MonoBehaviour
    {
        public enum HideType {
            DO_NOT_HIDE = 0,
            ALWAYS_HIDE = 1,
            HIDE_FOR_MODAL_DIALOGS = 5
        };

        public HideType hideType = HideType.ALWAYS_HIDE;

        // Use this for initialization
        void Start()
        {
            Debug.LogWarning("Deprecated. Use VisibilityControl instead");
            // Subscribing in Start and unsubscribing in OnDestroy keeps the handler working while
            // the object is inactive, which it needs in order to show itself again.
            BaseDialog.OnVisibilityChanged += OnDialogVisibilityChanged;
        }

        void OnDestroy()
        {
            BaseDialog.OnVisibilityChanged -= OnDialogVisibilityChanged;
        }

        void OnDialogVisibilityChanged(BaseDialog dialog, bool b)
        {
            if (hideType == HideType.ALWAYS_HIDE)
            {
                // Any shown dialog hides the object; it returns only when a dialog closes and none
                // remain active.
                if (b)
                {
                    gameObject.SetActive(false);
                }
                else if (BaseDialog.activeDialogues.Count == 0)
                {
                    gameObject.SetActive(true);
                }
            }
            else if (hideType == HideType.HIDE_FOR_MODAL_DIALOGS)
            {
                // Only modal dialogs hide it. After any dialog closes, it returns unless a modal
                // one is still active.
                if (b && dialog is ModalDialog)
                {
                    gameObject.SetActive(false);
                }
                else if (!b)
                {
                    for (int i = 0; i < BaseDialog.activeDialogues.Count; ++i)
                        if (BaseDialog.activeDialogues[i] is ModalDialog)
                            return;
                    gameObject.SetActive(true);
                }
            }
        }
    }
}
