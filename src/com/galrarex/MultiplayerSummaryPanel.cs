/*
 * Shows the multiplayer result as a draw or as the winner's name in their player colour, and
 * starts the results music.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using IL = I2.Loc.LocalizationManager;

namespace com.galrarex {
	public class MultiplayerSummaryPanel : ResultsPanel {
		[UnityNotNull] public TextMeshProUGUI resultText;

		public override IEnumerator Show (StatisticsConfig playerStats, StatisticsConfig opponentStats) {
			gameObject.SetActive(true);
			AudioManager.Get.PlayMultiplayerResultsMusic();

			// The sign of CompareTo picks the text: 0 is a draw, a positive result names the
			// player with p1Color, and a negative result names the opponent with p2Color.
			int resultType = playerStats.CompareTo (opponentStats);
			if (resultType == 0) {
				resultText.text = IL.GetTranslation ("Results/RESULTS_DRAW");
			} else {
				var compareResults = new StatisticsConfig[]{playerStats, opponentStats};
				var colors = new Color[]{GameData.Get.p1Color, GameData.Get.p2Color};
				int idx = resultType > 0 ? 0 : 1;
				// The hex string from ToHtmlStringRGB fills the TextMeshPro colour tag, giving for
				// red "<#FF0000>NAME</color>" followed by the translated wins text.
				resultText.text = string.Format ("<#{2}>{0}</color> {1}",
					compareResults[idx].character.id.ToFullNameString (),
					IL.GetTranslation ("Results/RESULTS_WINS"),
					ColorUtility.ToHtmlStringRGB (colors[idx])
				);
			}

			Debug.LogFormat (resultText.text);
			yield break;
		}

		public override IEnumerator Hide () {
			gameObject.SetActive(false);
			yield break;
		}
	}
}
