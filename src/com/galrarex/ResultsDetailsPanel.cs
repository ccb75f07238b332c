/*
 * Shows per-player statistics for one or two players. Each player gets a summary tab and a
 * scrollable breakdown tab, switched with L and R and scrolled from their own gamepad. Show fills
 * the views, marks the winner of a two-player non-draw, slides the panel from an offset into
 * place, and then processes single-player achievements. Tab state per player lives in
 * currentTabForPlayer, which is sized from detailsViews. summaryViews and scrollers must have at
 * least that many entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
namespace com.galrarex {
	public class ResultsDetailsPanel : ResultsPanel {
		[Header("Object references")]
		public Button[] tabButtons;
		public ResultDetailsView[] summaryViews;
		public ResultDetailsView[] detailsViews;
		public Image[] playerIcons;
		public Text[] playerNames;

		[Header("Scrolling params")]
		public ScrollRect[] scrollers;
		public float scrollStep = .1f;

		[Header("Optional")]
		public GameObject[] winnerVfx;
		public Image[] winnerCrowns;

		public float animOffsetOnStart;
		[Header("Animation params")]
		public float animDuration = 0.5f;

		int[] currentTabForPlayer;

		const int upInputMask = 8945664;
		const int downInputMask = 2236416;

		public override IEnumerator Show(StatisticsConfig playerStats, StatisticsConfig opponentStats = null) {
			gameObject.SetActive(true);
			Color[] allColors = new Color[] { GameData.Get.p1Color, GameData.Get.p2Color };
			List<StatisticsConfig> allStats = new List<StatisticsConfig>(2);
			if (playerStats) {
				allStats.Add(playerStats);
			}
			if (opponentStats) {
				allStats.Add(opponentStats);
			}
			// With two stats objects the result is a match. isDraw needs StatisticsConfig's
			// comparison to return 0 for equal results, and Max uses the same ordering to find the
			// winner.
			bool isMultiplayer = allStats.Count > 1;
			bool isDraw = isMultiplayer && playerStats.CompareTo(opponentStats) == 0;
			StatisticsConfig winnerStats = allStats.Max();
			int winnerIndex = allStats.IndexOf(winnerStats);

			// populate rows
			for (int i = 0; i < allStats.Count; i++) {
				if (i < summaryViews.Length) summaryViews[i].GenerateRows(allStats[i]);
				if (i < detailsViews.Length) detailsViews[i].GenerateRows(allStats[i]);
				if (i < playerIcons.Length) playerIcons[i].sprite = allStats[i].character.config.portraitSprite;
				if (i < playerNames.Length) playerNames[i].text = allStats[i].character.name;
			}

			if (isMultiplayer && !isDraw) {
				// color winner str8
				if (winnerIndex < playerNames.Length) {
					playerNames[winnerIndex].color = allColors[winnerIndex];
				}
				if (winnerIndex < winnerCrowns.Length) {
					// The crown and the effect appear after separate delays of 0.4 s and 1 s,
					// while the slide-in below plays.
					Waiters.Wait(.4f).Then(()=>{
						winnerCrowns[winnerIndex].gameObject.SetActive(true);
					});
				}
				if (winnerIndex < winnerVfx.Length) {
					Waiters.Wait(1f).Then(()=>{
						winnerVfx[winnerIndex].gameObject.SetActive(true);
					});
				}
			}

			RectTransform rt = (RectTransform)transform;
			Vector2 endPos = rt.anchoredPosition;
			Vector2 startPos = endPos + new Vector2(0, animOffsetOnStart);

			float progress = 0;

			while (progress <= animDuration) {
				rt.anchoredPosition = Vector2.Lerp(startPos, endPos, Easing.EaseOut(progress / animDuration, EaseType.Quad));

				yield return new WaitForEndOfFrame();
				progress += Time.deltaTime;
			}
			rt.anchoredPosition = endPos;

			// handle achievement updates
			if (!isMultiplayer && playerStats) {
				GameState.Get.ProcessAchievement(AchievementId.HIGH_SCORE);
				if (playerStats.Get(Statistic.StatisticType.FLAVOR_GRADE).value >= 10) {
					GameState.Get.ProcessAchievement(AchievementId.FLAVOR);
				}
				if (playerStats.Get(Statistic.StatisticType.FUNK_GRADE).value >= 10) {
					GameState.Get.ProcessAchievement(AchievementId.FUNK);
				}
				if (playerStats.Get(Statistic.StatisticType.FIRE_GRADE).value >= 10) {
					GameState.Get.ProcessAchievement(AchievementId.FIRE);
				}
			}
		}

		void Start() {
			// Allocated here, so the gamepad handlers and SetResultsTab need Start to have run
			// first.
			currentTabForPlayer = new int[detailsViews.Length];
			SetResultsTab(0);

			// workaround for a bug where the panel doesn't scroll to the top
			// unless waiting at least one frame
			Waiters.Wait(0f).Then(ScrollAllToTop);
		}

		void ScrollAllToTop() {
			foreach (var scroller in scrollers) {
				scroller.verticalNormalizedPosition = 1;
			}
		}

		public override IEnumerator Hide() {
			gameObject.SetActive(false);
			yield break;
		}

		void OnEnable() {
			foreach (var scroller in scrollers) {
				scroller.verticalNormalizedPosition = 1;
			}
			GamepadInput.OnGamepadButtonPressed += OnNavPress;
			GamepadInput.OnGamepadButtonStateChange += OnGamepadStateChange;
		}

		void OnDisable() {
			GamepadInput.OnGamepadButtonPressed -= OnNavPress;
			GamepadInput.OnGamepadButtonStateChange -= OnGamepadStateChange;
		}

		void OnGamepadStateChange(PressedButton button, int cid) {
			int controlIndex = IndexForControllerId(cid);
			// Scrolling applies only while that player's breakdown tab is open. Each mask is
			// tested as a bit set, so any shared bit with the pressed-button value counts.
			if (currentTabForPlayer[controlIndex] == 1 && ((int)button & upInputMask) > 0) {
				DoScroll(controlIndex, -scrollStep);
			}
			if (currentTabForPlayer[controlIndex] == 1 && ((int)button & downInputMask) > 0) {
				DoScroll(controlIndex, scrollStep);
			}
		}

		void DoScroll(int controlIndex, float deltaNormalized) {
			// Sets a velocity rather than a position, so the ScrollRect's own inertia carries the
			// motion. An up press passes -scrollStep, giving Vector2.down * -0.1 = (0, 0.1) with
			// the default step.
			scrollers[controlIndex].velocity = Vector2.down * deltaNormalized;
		}

		void OnNavPress(PressedButton button, int cid) {
			switch (button) {
				case PressedButton.L:
					SetResultsTab(0, cid);
					break;
				case PressedButton.R:
					SetResultsTab(1, cid);
					break;
			}
		}

		public void SetTabSummaryForPlayer(int controlIndex) {
			SetResultsTab(0, controlIndex);
		}

		public void SetTabBreakdownForPlayer(int controlIndex) {
			SetResultsTab(1, controlIndex);
		}

		public void SetResultsTab(int tabNum, int cid = 0) {
			// tabNum: 0=summary, 1=breakdown
			int controlIndex = IndexForControllerId(cid);
			currentTabForPlayer[controlIndex] = tabNum;

			// re-enable the active pane
			for (int i = 0; i < currentTabForPlayer.Length; i++) {
				summaryViews[i].gameObject.SetActive(currentTabForPlayer[i] == 0);
				detailsViews[i].gameObject.SetActive(currentTabForPlayer[i] == 1);
				scrollers[i].gameObject.SetActive(currentTabForPlayer[i] == 1);
			}

			// re-highlight the active button
			for (int i = 0; i < currentTabForPlayer.Length; i++) {
				// Buttons are grouped two per player: player i's summary button is tabButtons[i*2]
				// and the breakdown button is tabButtons[i*2+1]. The button matching the active
				// tab is highlighted and the other is grey.
				for (int j = 0; j < tabButtons.Length / currentTabForPlayer.Length; j++) {
					Color textColor = (currentTabForPlayer[i] == j) ? GameData.Get.HighlightColor : Color.grey;
					tabButtons[i*2+j].GetComponentInChildren<TMPro.TextMeshProUGUI>().color = textColor;
					tabButtons[i*2+j].GetComponentInChildren<UnityEngine.UI.Image>().color = textColor;
				}
			}
		}

		int IndexForControllerId(int cid) {
			// Controller ids are 1-based, so id 1 maps to slot 0 and id 2 to slot 1. The default
			// cid 0, and any id beyond the slots, are clamped to the nearest valid slot.
			return Mathf.Clamp(cid - 1, 0, currentTabForPlayer.Length - 1);
		}
	}
}
