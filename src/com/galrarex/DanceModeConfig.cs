using System;
using UnityEngine;

namespace com.galrarex
{
	/// <summary>
	/// Per-mode scene and scoring switches, looked up by id.
	/// </summary>
	[System.Serializable]
	public class DanceModeConfig : IComparable
	{
		// The scene for this dance mode
		public string sceneName;

		// The unique id for this dance mode
		public DanceMode id;

		// Whether new move multiplier is enabled for this dance mode
		public bool newMoveMultiplierEnabled;
		
		// Whether flow multiplier is enabled for this dance mode
		public bool flowMultiplierEnabled;
		
		// The type of follow mode
		public FollowMode followMode = FollowMode.FOLLOW_BOTH;

		// Upkeep enabled
		public bool upkeepEnabled = true;
		
		/// <summary>
		/// Sorts by id; passing something other than a DanceModeConfig throws an invalid cast, and
		/// null throws too.
		/// </summary>
		public int CompareTo(object other)
		{
			return id.CompareTo(((DanceModeConfig)other).id);
		}
	}
}
