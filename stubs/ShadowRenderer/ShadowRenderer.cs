// Stand-in for a UI drop-shadow component (ShadowRenderer) on images: a behaviour switched on and off through enabled; nothing is drawn.
using UnityEngine;

public class ShadowRenderer : MonoBehaviour
{
}
