/*
 * Holds the UI parts of one sequence or long-path list entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceViewerItem : MonoBehaviour
{
    public Text Name;
    public GameObject FrameContainer;
    public Button Button;
    public Text Size;
    public Toggle Accepted;
}
