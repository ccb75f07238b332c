/*
 * Steps through a list of result panels one at a time, advancing on a submit press or the next
 * button. Each advance first lets an active card-reward moment consume the press. Otherwise it
 * waits half a second, then hides the current panel and shows the next. From the last panel it
 * fades in the fadeout image and sends Next to the global state machine. The background is hidden
 * only on the first panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

using com.galrarex;
namespace com.galrarex {
	public class ResultsDialog : BaseDialog {
		public List<ResultsPanel> panels;
		public GameObject bg;
		public Button nextButton;
		public Image fadeout;
		public RecruitmentCardRewardMoment recruitCardMoment;
		public MoveCardRewardMoment moveCardMoment;
		
		public Action<ResultsPanel, int> OnPanelChanged = (g, i) => {};

		protected StatisticsConfig playerStats;
		protected StatisticsConfig opponentStats;

		protected int index = -1;
		/// <summary>
		/// Set while a transition is pending, so repeated presses can't skip panels. After leaving
		/// the last panel it is never cleared, so further input is ignored.
		/// </summary>
		bool changingScene;
		float lastInputTime;
		float inputCooldownTime = .15f;

		protected override void Start() {
			for (int i = 0; i < panels.Count; i++) {
				panels[i].gameObject.SetActive(false);
			}
			ShowPanel(0);
			if (fadeout) {
				fadeout.gameObject.SetActive(false);
			}
			base.Start();
		}

		protected override void OnEnable() {
			GamepadInput.OnGamepadButtonPressed += OnNavPress;
			OnPanelChanged += PanelChanged;
			nextButton.onClick.AddListener(NextButton);
		}

		protected override void OnDisable() {
			GamepadInput.OnGamepadButtonPressed -= OnNavPress;
			OnPanelChanged -= PanelChanged;
			nextButton.onClick.RemoveListener(NextButton);
		}

		void OnNavPress(PressedButton button, int cid) {
			// A press within 0.15 s of the last accepted one is dropped. The timestamp updates
			// before the submit check, so non-submit presses also restart the cooldown.
			if (lastInputTime > Time.time - inputCooldownTime) return;
			lastInputTime = Time.time;
			if (button == GameData.Get.SubmitButton) {
				NextButton();
			}
		}

		public void NextButton() {
			if (changingScene) return;
			// A reward moment returning true from MoveNext has handled the press itself, so the
			// panel stays where it is.
			if (moveCardMoment && moveCardMoment.gameObject.activeInHierarchy) {
				bool moveNext = moveCardMoment.MoveNext();
				if (moveNext) {
					return;
				}
			}
			if (recruitCardMoment && recruitCardMoment.gameObject.activeInHierarchy) {
				bool moveNext = recruitCardMoment.MoveNext();
				if (moveNext) {
					return;
				}
			}
			if (index == panels.Count - 1) {
				// last panel, leave the results screen
				changingScene = true;
				Waiters.Wait(.5f, gameObject).Then(()=>{
					if (fadeout) {
						fadeout.canvasRenderer.SetAlpha(0);
						fadeout.gameObject.SetActive(true);
						Waiters.Interpolate(1, t => {
							fadeout.canvasRenderer.SetAlpha(t);
						}).Then(()=>{
							Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
						});
					}
					else {
						Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
					}
				});
			} else {
				// previous panel was not the last, show the next one
				changingScene = true;
				Waiters.Wait(.5f, gameObject).Then(() => {
					HidePanel(index); 
					ShowPanel(index + 1);
					changingScene = false;
				});
			}
		}

		public void ShowPanel(int i) {
			// Out-of-range indexes do nothing and leave index unchanged.
			if (i >= 0 && i < panels.Count) {
				StartCoroutine(panels[i].Show(playerStats, opponentStats));
				index = i;
				OnPanelChanged.Invoke(panels[index], index);
			}
		}

		public void HidePanel(int i) {
			if (i >= 0 && i < panels.Count) {
				StartCoroutine(panels[i].Hide());
			}
		}

		protected virtual void PanelChanged(ResultsPanel panel, int i) {
			Debug.Log("Results PanelChanged to [" + i + "]: " + panel.name);
			bg.gameObject.SetActive(i > 0);
		}

		public void SetStatistics(StatisticsConfig p, StatisticsConfig o = null) {
			playerStats = p;
			opponentStats = o;

			// Start may already have shown panel 0 before the statistics arrived. While still on
			// it (index -1 or 0), the panel is shown again with the new data.
			if (gameObject.activeInHierarchy && index < 1) {
				ShowPanel(0);
			}
		}

		public void SetRewards(List<Reward> rewards) {
			if (moveCardMoment != null) {
				if (GameState.Get.currentRewards.Any (r => r is CharacterMoveCardReward)) {
					moveCardMoment.SetRewards (GameState.Get.currentRewards);
				} else {
					// hide the move card prompt because no cards were earned.
					Debug.Log("Removing moveCardMoment because no cards earned");
					// Removing panels shifts later indexes, so this must happen before navigation
					// moves past them.
					panels.Remove (moveCardMoment.GetComponent<ResultsPanel>());
				}
			}

			if (recruitCardMoment != null) {
				if (GameState.Get.currentRewards.Any (r => r is CharacterRecruitmentCardReward)) {
					recruitCardMoment.SetRewards (GameState.Get.currentRewards);
				} else {
					// hide the recruitment prompt because no cards were earned.
					Debug.Log("Removing recruitCardMoment because no cards earned");
					panels.Remove(recruitCardMoment.GetComponent<ResultsPanel>());
				}
			}
		}
	}
}
