using UnityEngine;
using SonicBloom.Koreo;

namespace com.galrarex {
	/// <summary>
	/// Koreography payload of a touch target: what kind of target, in which cell of the screen grid,
	/// for how many beats (0 keeps the kind's default) and at what angle (0 keeps the target's own).
	/// </summary>
	public class TouchTargetPayload : IPayload {
		public enum TargetType {
			Tap,
			SmallTap,
			FastTap,
			ReallyFastTap,
			X2TapSame,
			X4TapSame,
			FlickUp,
			FlickDown,
			FlickLeft,
			FlickRight,
			CircularClockwise,
			CircularCounterClockwise,
			PinchClose,
			PinchOpen,
			FreezeUp,
			FreezeDown,
			FreezeLeft,
			FreezeRight,
			HoldToTap,
			HoldToRelease,
			LongHoldToTap,
			LongHoldToRelease
		}

		/// <summary>
		/// The screen is split into GRID_COLUMNS by GRID_ROWS cells; column 0 is the left edge and
		/// row 0 the bottom.
		/// </summary>
		public const int GRID_COLUMNS = 16;
		public const int GRID_ROWS = 9;

		public TargetType TargetTypeVal;
		public int ColVal;
		public int RowVal;
		public int DurationVal;
		public float OrientationVal;

		/// <summary>
		/// Centre of the payload's cell, as a normalised screen position (0 to 1 on each axis).
		/// </summary>
		public Vector2 AnchorPosition {
			get { return new Vector2((ColVal + 0.5f) / GRID_COLUMNS, (RowVal + 0.5f) / GRID_ROWS); }
		}
	}

	public static class TouchTargetPayloadEventExtensions {
		public static bool HasTouchTargetPayload(this KoreographyEvent koreoEvent) {
			return koreoEvent.Payload is TouchTargetPayload;
		}

		// Without a touch target payload: a Tap, no duration, no angle, the screen's centre.
		public static TouchTargetPayload.TargetType GetTargetType(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as TouchTargetPayload;
			return p != null ? p.TargetTypeVal : TouchTargetPayload.TargetType.Tap;
		}

		public static int GetTargetDuration(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as TouchTargetPayload;
			return p != null ? p.DurationVal : 0;
		}

		public static float GetTargetOrientation(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as TouchTargetPayload;
			return p != null ? p.OrientationVal : 0f;
		}

		public static Vector2 GetAnchorPosition(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as TouchTargetPayload;
			return p != null ? p.AnchorPosition : new Vector2(0.5f, 0.5f);
		}
	}
}
