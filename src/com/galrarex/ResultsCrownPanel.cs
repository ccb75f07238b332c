/*
 * Shows the crown rank a player earned on a routine, then slides and shrinks the panel away. Show
 * reads the rank from the player's RANK statistic and fills in the routine's name, icon and a
 * localized remark. It then starts the crown animation and, after a short pause, starts results
 * music and processes achievements. Hide animates position, scale and text alpha together over
 * animDuration.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using TMPro;
namespace com.galrarex {
	public class ResultsCrownPanel : ResultsPanel {
		public Text trackName;
		public Image trackIcon;
		public TextMeshProUGUI resultText;
		public AbstractGraphicRankView medalView;

		public float delayBetweenCrowns = 0.25f;
		public float animOffsetOnHide;
		public float animScaleOnHide;
		public float animDuration = 0.5f;
		
		public override System.Collections.IEnumerator Show(StatisticsConfig playerStats, StatisticsConfig opponentStats = null) {
			Debug.Log("About to show panel " + gameObject.name);
			gameObject.SetActive(true);
			RoutineRank rank = (RoutineRank)(int)playerStats.Get(Statistic.StatisticType.RANK).value;

			RoutineConfig routineConfig = GameState.Get.current.routine;
			if (trackName != null) {
				// track name
				trackName.text = "\"" + routineConfig.routineName + "\"";
			}
			if (trackIcon != null) {
				// genre icon
				trackIcon.sprite = routineConfig.icon;
			}
			if (resultText != null) {
				// result text
				int thisCrowns = (int)rank;
				resultText.text = I2.Loc.LocalizationManager.GetTranslation(string.Format("Results/Crown{0}Result_{1}", thisCrowns, UnityEngine.Random.Range(0, thisCrowns)));
				// A missing translation leaves the text empty, so a fixed fallback is shown
				// instead.
				if (string.IsNullOrEmpty(resultText.text)) {
					resultText.text = "NICE!";
				}
			}
			if (medalView != null) {
				medalView.AnimateRankUpTo(rank.ToInt(), delayBetweenCrowns);
			}

			yield return new WaitForSeconds(.1f);
			
			AudioManager.Get.PlaySoloResultsMusic(rank);

			// give achievements
			if (rank == RoutineRank.FIVECROWNS) {
				GameState.Get.ProcessAchievement(AchievementId.FIVE_CROWN);
			}
			GameState.Get.ProcessAchievementsByCategory<LocationAchievement>();
		}

		public override System.Collections.IEnumerator Hide() {
			RectTransform rt = (RectTransform)transform;
			Vector2 startPos = rt.anchoredPosition;
			Vector2 endPos = startPos + new Vector2(0, animOffsetOnHide);
			Vector3 endScale = new Vector3(animScaleOnHide, animScaleOnHide, animScaleOnHide);

			Color resultTextColor = resultText != null ? resultText.color : Color.clear;
			Color resultTextFadeColor = resultTextColor;
			resultTextFadeColor.a = 0;

			float progress = 0;

			while(progress <= animDuration) {
				rt.anchoredPosition = Vector2.Lerp(startPos, endPos, Easing.EaseOut(progress / animDuration, EaseType.Quad));
				rt.localScale = Vector3.Lerp(Vector3.one, endScale, Easing.EaseOut(progress / animDuration, EaseType.Quad));
				if (resultText != null) {
					resultText.color = Color.Lerp(resultTextColor, resultTextFadeColor, progress / animDuration);
				}

				yield return new WaitForEndOfFrame();
				progress += Time.deltaTime;
			}
			// The loop ends on the first frame past animDuration, so the final pose is set exactly
			// here.
			rt.anchoredPosition = endPos;
			rt.localScale = endScale;
			if (resultText != null) {
				resultText.gameObject.SetActive(false);
			}
		}
	}
}
