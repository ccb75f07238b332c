using System.Collections;
using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// Base results panel; Show and Hide run as coroutines started by ResultsDialog.
	/// </summary>
	public class ResultsPanel : MonoBehaviour {
		/*
		 * a panel should stop executing until visually complete before ending
		 */
		public virtual System.Collections.IEnumerator Show(StatisticsConfig playerStats, StatisticsConfig opponentStats = null) {
			gameObject.SetActive(true);
			yield break;
		}

		public virtual System.Collections.IEnumerator Hide() {
			gameObject.SetActive(false);
			yield break;
		}
	}
}
