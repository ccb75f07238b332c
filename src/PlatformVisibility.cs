/*
 * Shows this object only on the platform chosen in showForPlatform, by switching itself off in
 * OnEnable on any other platform.
 */
using UnityEngine;

public class PlatformVisibility : MonoBehaviour
{
    public enum PlatformVisibilityType
    {
        SWITCH,
        PC,
        PS4,
        XBOX
    }

    public PlatformVisibilityType showForPlatform;

    private void OnEnable()
    {
        if (showForPlatform == PlatformVisibilityType.SWITCH)
        {
            gameObject.SetActive(Application.platform == RuntimePlatform.Switch);
        }
        else if (showForPlatform == PlatformVisibilityType.PC)
        {
            // Matches only the Windows standalone player, so in the editor or on other desktop
            // players a PC-only object is hidden.
            gameObject.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
        }
        else if (showForPlatform == PlatformVisibilityType.PS4)
        {
            gameObject.SetActive(Application.platform == RuntimePlatform.PS4);
        }
        else if (showForPlatform == PlatformVisibilityType.XBOX)
        {
            gameObject.SetActive(Application.platform == RuntimePlatform.XboxOne);
        }
    }
}
