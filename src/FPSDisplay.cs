using System.Collections;
using UnityEngine;

// Attach this to a GameObject to make a frames/second indicator.
//
// It calculates frames/second over each updateInterval,
// so the display does not keep changing wildly.
//
// It is also fairly accurate at very low FPS counts (<10).
// We do this not by simply counting frames per interval, but
// by accumulating FPS for each frame. This way we end up with
// correct overall FPS even if the interval renders something like
// 5.5 frames.

public class FPSDisplay : MonoBehaviour
{
    public enum Corner
    {
        TOPLEFT,
        TOPRIGHT,
        BOTTOMLEFT,
        BOTTOMRIGHT
    }

    public Corner corner = Corner.BOTTOMLEFT;
    public float cornerInset = 10;
    public Vector2 size = new Vector2(75, 30);
    /// <summary>
    /// Averaging per-frame FPS: frames at 0.02 s and 0.05 s give (50 + 20) / 2 = 35.
    /// </summary>
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private Color color = Color.white; // The color of the GUI, depending of the FPS ( G >= 30, R > 15, Y otherwise )
    private string sFPS = string.Empty;
    public bool updateColor = true; // Do you want the color to change if the FPS gets low
    public bool allowDrag = true; // Do you want to allow the dragging of the FPS window
    /// <summary>
    /// Seconds between display refreshes; readings are averaged over this window.
    /// </summary>
    public float frequency = 0.5F; // The update frequency of the fps
    public int nbDecimal = 1; // How many decimal do you want to display
    GUIStyle style;
    Rect startRect;

    void Start()
    {
        switch (corner)
        {
            case Corner.TOPLEFT:
                startRect = new Rect(new Vector2(cornerInset, cornerInset), size);
                break;
            case Corner.TOPRIGHT:
                // Corner positions come from the screen size at Start only; later resizing does
                // not move the window.
                startRect = new Rect(new Vector2(Screen.width - cornerInset - size.x, cornerInset), size);
                break;
            case Corner.BOTTOMLEFT:
                startRect = new Rect(new Vector2(cornerInset, Screen.height - cornerInset - size.y), size);
                break;
            case Corner.BOTTOMRIGHT:
                startRect = new Rect(new Vector2(Screen.width - cornerInset - size.x, Screen.height - cornerInset - size.y), size);
                break;
            default:
                break;
        }
        StartCoroutine(FPS());
    }

    void Update()
    {
        // Dividing by timeScale-scaled deltaTime and multiplying by timeScale gives real frame
        // rate; timeScale 0 adds 0 and lowers the average.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

    IEnumerator FPS()
    {
        // Infinite loop executed every "frequency" secondes.
        while (true)
        {
            // Update the FPS
            float fps = accum / frames;
            sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));

            // Green at 30 or above, red above 15, yellow at 15 or below.
            color = (fps >= 30) ? Color.green : ((fps > 15) ? Color.red : Color.yellow);

            accum = 0.0F;
            frames = 0;

            yield return new WaitForSeconds(frequency);
        }
    }

    void OnGUI()
    {
        // Create the style
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.MiddleCenter;
            style.border = new RectOffset(0, 0, 0, 0);
        }

        // Update the GUI
        GUI.color = updateColor ? color : Color.white;
        // GUI.Window returns the dragged rect, so storing it keeps the window where the user left
        // it.
        startRect = GUI.Window(0, startRect, DoMyWindow, string.Empty);
    }

    void DoMyWindow(int windowID)
    {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), sFPS + " FPS", style);
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }
}
