// Stand-in for the Blur Behind image effect: a camera component whose blur is switched by activated (nothing is drawn here).
using UnityEngine;

public class BlurBehind : MonoBehaviour
{
	public bool activated;
}
