using SonicBloom.Koreo;

namespace com.galrarex {
	/// <summary>
	/// Koreography payload of a crowd request: the move category the crowd asks for (a MoveCategory
	/// name), how long the request stays open in seconds, and the bonus multiplier for meeting it.
	/// </summary>
	public class CrowdRequestPayload : IPayload {
		public string CategoryVal = "NONE";
		public float DurationVal;
		public float MultiplierVal = 1f;
	}

	public static class CrowdRequestPayloadEventExtensions {
		public static bool HasCrowdRequestPayload(this KoreographyEvent koreoEvent) {
			return koreoEvent.Payload is CrowdRequestPayload;
		}

		// Without a crowd request payload: no category, no time, a multiplier of 1. A payload without
		// a category asks for NONE, which CrowdRequests turns into a random one.
		public static string GetCategory(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as CrowdRequestPayload;
			return p != null && p.CategoryVal != null ? p.CategoryVal : string.Empty;
		}

		public static float GetDuration(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as CrowdRequestPayload;
			return p != null ? p.DurationVal : 0f;
		}

		public static float GetMultiplier(this KoreographyEvent koreoEvent) {
			var p = koreoEvent.Payload as CrowdRequestPayload;
			return p != null ? p.MultiplierVal : 1f;
		}
	}
}
