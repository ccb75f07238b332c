/*
 * Holds references to a start button, title text and icon, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class StartScreen : MonoBehaviour
    {
        public Button startButton;        
        public Text title;
        public Image icon;
    }
}
