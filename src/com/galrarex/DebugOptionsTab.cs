/*
 * Debug options tab that builds its controls at runtime. Start clones a toggle and a button prefab
 * into three column containers and wires each to a GameData setting or a GameState cheat. Each
 * toggle adds its getter to the onRefresh chain, so Refresh pulls every toggle's state, plus the
 * chorus accuracy slider, back from GameData. The controls appear only in Start, after the first
 * OnEnable, so focus is set again once the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.galrarex
{
        public class DebugOptionsTab : OptionsTab
        {
            public Toggle prefabToggle;
            public Button prefabButton;
            /// <summary>
            /// Needs at least three entries, used as the left, middle and right columns in that
            /// order.
            /// </summary>
            public List<LayoutGroup> containers;
            public Slider chorusAccuracySlider;
            public Text chorusAccuracySliderLabel;

            /// <summary>
            /// Reads a toggle's current value whenever Refresh runs.
            /// </summary>
            delegate bool ToggleGetter();

            /// <summary>
            /// Starts as an empty delegate so Refresh can call it before any toggle exists; each
            /// CreateToggle appends to it.
            /// </summary>
            UnityAction onRefresh = () => { };

            void Start()
            {
                var gd = GameData.Get;
                var gs = GameState.Get;

                var colLeft = containers[0].transform;
                var colMid = containers[1].transform;
                var colRight = containers[2].transform;

                CreateToggle("DoChorusGame", colLeft,
                        () => { return gd.DoChorusGame; },
                        b =>
                        {
                                gd.DoChorusGame = b;
                        });
                CreateToggle("Loop Section 1", colLeft,
                        () => { return gd.DoInfiniteDebugLoop; },
                        b =>
                        {
                                gd.DoInfiniteDebugLoop = b;
                        });
                CreateToggle("Chorus Tester", colLeft,
                        () => { return gd.DoChorusTester; },
                        b =>
                        {
                                gd.DoChorusTester = b;
                        });

                CreateButton("Load Game", colLeft,
                        () =>
                        {
                                gs.Load();
                        });

                CreateButton("Save Game", colLeft,
                    () =>
                        {
                                gs.Save();
                        });
                CreateButton("Reset to New Game", colLeft,
                        () =>
                        {
                                gs.InitializeToNewGame();
                        });

                CreateButton("Unlock all Locations", colMid,
                    () =>
                        {
                                // Locations with unlockLevel 999 or higher stay locked, and levels
                                // are reconfigured after the change.
                                gs.locations.Values.Each(l =>
                                {
                                        if(l.GetConfig().unlockLevel < 999)
                                                l.unlocked = true;
                                });
                                gs.ConfigureAllLevels();
                        });
                CreateButton("Unlock to Venue", colMid,
                    () =>
                        {
                                gs.DEBUGGING_UnlockToVenue();
                        });
                CreateButton("Unlock all Characters", colMid,
                    () =>
                        {
                                gs.characters.Values.Each(c => c.unlocked = true);
                        });
                CreateButton("Unlock ALL Cards", colMid,
                    () =>
                        {
                                gs.DEBUGGING_UnlockAllCards();
                        });
                CreateButton("Unlock 20 Move Cards", colMid,
                    () =>
                        {
                                gs.DEBUGGING_RewardRandomMoveCards(20);
                        });
                CreateButton("Unlock a Recruit Card", colMid,
                    () =>
                        {
                                gs.DEBUGGING_RewardRandomRecruitCard();
                        });
                CreateButton("Complete In-Progress Recruit", colMid,
                    () =>
                        {
                                gs.DEBUGGING_CompleteRecruitmentOfCurrentOpponent();
                        });

                CreateButton("End Dance *****", colRight,
                    () =>
                        {
                                // Ends the current dance through the cheat, passing 5 here and 3
                                // below, matching the stars in the labels.
                                GlobalDebugging.Cheat_WinLevel(5);
                        });
                CreateButton("End Dance ***", colRight,
                    () =>
                        {
                                GlobalDebugging.Cheat_WinLevel(3);
                        });

                CreateButton("Reset Tutorial", colRight,
                    () =>
                        {
                                // Tutorial flag changes are saved at once.
                                gs.tutorialFlags = TutorialFlag.NONE;
                                gs.Save();
                        });
                CreateButton("Complete Tutorial", colRight,
                    () =>
                        {
                                gs.tutorialFlags = TutorialFlag.ALL;
                                gs.Save();
                        });

                CreateButton("Win game conditions", colRight, ()=>
                {
                        GameState.Get.DEBUGGING_SetWinConditions();
                });

                // Called after all toggles exist, so each one gets its starting value.
                Refresh();
                StartCoroutine(FocusNextFrame());
            }

            IEnumerator FocusNextFrame()
            {
                    // Waits until the end of the frame in which Start ran, when the created
                    // controls exist, then selects through OnEnable.
                    yield return new WaitForEndOfFrame();
                    OnEnable();
            }

            public override void OnEnable()
            {
                    // Selects the first active Selectable found among the children, if there is
                    // one.
                    var selectable = GetComponentInChildren<Selectable>();
                    if (selectable)
                            selectable.Select();
            }

            void Refresh()
            {
                    onRefresh();

                    // A threshold of 0.5 shows "ChorusAccuracyThreshold = 0.5", since F1 keeps one
                    // decimal.
                    chorusAccuracySlider.value = GameData.Get.ChorusAccuracyThreshold;
                    chorusAccuracySliderLabel.text = "ChorusAccuracyThreshold = " + GameData.Get.ChorusAccuracyThreshold.ToString("F1");
            }

            Toggle CreateToggle(string label, Transform container, ToggleGetter getter, UnityAction<bool> setter)
            {
                var clone = (Toggle)Instantiate(prefabToggle, container, false);
                clone.gameObject.SetActive(true);
                clone.name = "Toggle - " + label;
                clone.GetComponentInChildren<Text>().text = label;
                // The setter writes GameData on each change. When Refresh sets isOn from the
                // getter, a changed value fires onValueChanged and writes the same value back.
                clone.onValueChanged.AddListener(setter);
                // Each toggle adds its own closure, so one onRefresh call updates all of them.
                onRefresh += () =>
                {
                        clone.isOn = getter();
                };
                return clone;
            }

            Button CreateButton(string label, Transform container, UnityAction action)
            {
                    var clone = (Button)Instantiate(prefabButton, container, false);
                    clone.gameObject.SetActive(true);
                    clone.name = "Button - " + label;
                    clone.GetComponentInChildren<Text>().text = label;
                    // Buttons get no refresh entry; their actions run only on click.
                    clone.onClick.AddListener(action);
                    return clone;
            }

            public void SetChorustAccuracy(float f)
            {
                    // Stores the value, then Refresh redraws the slider and label and re-syncs
                    // every toggle.
                    GameData.Get.ChorusAccuracyThreshold = f;
                    Refresh();
            }
        }
}
