// Stand-in for Steamworks.NET's SteamManager script (global namespace): Steam is absent, so it never initialises.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized => false;
}
