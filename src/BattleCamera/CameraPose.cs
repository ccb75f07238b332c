using System;
using UnityEngine;

namespace BattleCamera
{
	/// <summary>
	/// Where the battle camera sits relative to what it follows: height above it and distance in
	/// front of it in metres, downward tilt and field of view in degrees.
	/// </summary>
	[Serializable]
	public class CameraPose
	{
		public float height = 1.5f;
		public float distance = 5f;
		public float tilt = 5f;
		public float fov = 60f;

		public static CameraPose Lerp(CameraPose a, CameraPose b, float t)
		{
			return new CameraPose {
				height = Mathf.Lerp(a.height, b.height, t),
				distance = Mathf.Lerp(a.distance, b.distance, t),
				tilt = Mathf.Lerp(a.tilt, b.tilt, t),
				fov = Mathf.Lerp(a.fov, b.fov, t)
			};
		}
	}
}
