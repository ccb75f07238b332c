/*
 * Forwards a click on its Button to OnButtonClick, passing this button's index. It subscribes
 * while enabled and unsubscribes on disable, so repeated enabling does not stack listeners.
 */
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;

public class BreakDeckNavButton : MonoBehaviour
{
        public System.Action<int> OnButtonClick = (int i) => { };

        public Button button;
        public Image image;
    
        public int index;

        void OnEnable()
        {
                button.onClick.AddListener(OnClick);
        }

        void OnDisable()
        {
                button.onClick.RemoveListener(OnClick);
        }

        void OnClick()
        {
                OnButtonClick(index);
        }
}
