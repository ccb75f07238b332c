// Stand-in for Steamworks.NET: Steam is not running, so stats calls fail and callbacks never fire.
using System;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
	}

	public struct UserStatsReceived_t
	{
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public string m_rgchAchievementName;
	}

	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);

		DispatchDelegate func;

		/// <summary>
		/// Only stores the delegate and never calls it; Steamworks.NET registers it to run when
		/// Steam dispatches that callback.
		/// </summary>
		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T> { func = func }; }

		public void Dispose() { func = null; }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			return false;
		}

		public static bool SetAchievement(string pchName) { return false; }
		public static bool StoreStats() { return false; }
		public static uint GetNumAchievements() { return 0; }
		public static bool ResetAllStats(bool bAchievementsToo) { return false; }
	}
}
