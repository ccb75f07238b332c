/*
 * Drives the in-dance HUD. It shows and hides per-round widgets in response to static dance
 * events. While a dance runs, it follows the player's animation controller to show gesture icons,
 * upkeep sliders, the beat indicator and cue text. OnEnable finds both characters by tag and
 * subscribes to dance events. OnDanceStart hooks the player's command, sequence and message
 * events, and OnDanceEnd unhooks them. A command with a known control type swaps in its gesture
 * icon, which later fades out. When the command carries a new sequence, that sequence becomes
 * nextMove, and a later change to that same sequence shows the ding cue. HideRoundWidgets is the
 * shared reset used on enable, round end and dance end.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

namespace com.galrarex
{
    public class HUDController : MonoBehaviour
    {
        public CharacterDanceInfo playerInfo;
        public CharacterDanceInfo opponentInfo;
        public Text bonusScorePrefab;
        public Image gestureSymbolContainer;
        public Image gestureSymbol;
        public BalanceSlider balanceSlider;
        public BeatIndicator beatIndicator;
        public VelocitySlider velocitySlider;
        public BurnMeterController playerBurnMeter;
        public BurnMeterController opponentBurnMeter;
        public Dropdown tapModeSelect;
        public FlowDisplay flowDisplay;

        public Text statusMessage;

        public Text sfx;

        /// <summary>
        /// Last sequence announced by a command. It is compared by reference when commands run and
        /// when the player's sequence changes.
        /// </summary>
        private Sequence nextMove;

        /// <summary>
        /// Starts as an empty lambda so it can be invoked without a null check. It fires only when
        /// showGestureSymbol is set and the icon sprite loads.
        /// </summary>
        public Action<ControlType> OnValidGesture = (c) => { };

        public bool showGestureSymbol;

        public int moveQueueSize = 1;

        /// <summary>
        /// True for P1 or SINGLE rounds.
        /// </summary>
        private bool isPlayerRound = true;
        private Character playerCharacter;
        private Character opponentCharacter;

        /// <summary>
        /// The container's resting colour, captured at Start. It is restored whenever a fade is
        /// interrupted or finishes.
        /// </summary>
        Color gestureSymbolColor;
        Coroutine animationCoroutine;
        Coroutine hideSymbolCoroutine;

        // Use this for initialization
        void Start()
        {
            // Captured before any fade can run, so it holds the fully opaque colour.
            gestureSymbolColor = gestureSymbolContainer.GetComponent<Image>().color;
        }

        void OnEnable()
        {
            Debug.Log("HudController enabled");
            GameObject player = GameObject.FindGameObjectWithTag("Player");

            // The character is looked up only while none is cached, so later enables keep the
            // first character found.
            if (player && playerCharacter == null)
            {
                playerCharacter = player.GetComponent<Character>();
            }

            GameObject opponent = GameObject.FindGameObjectWithTag("Opponent");

            if (opponent && opponentCharacter == null)
            {
                opponentCharacter = opponent.GetComponent<Character>();
            }

            Dance.OnDanceStart += OnDanceStart;
            Dance.OnDanceEnd += OnDanceEnd;
            Dance.OnRoundStart += OnRoundStart;
            Dance.OnRoundEnd += OnRoundEnd;
            Dance.OnChorusBegan += OnChorusBegan;

            // Every enable starts with all round widgets hidden.
            HideRoundWidgets();

            // Both burn meters are reset and hidden on every enable.
            if (playerBurnMeter)
            {
                playerBurnMeter.Reset();
                playerBurnMeter.gameObject.SetActive(false);
            }

            if(opponentBurnMeter)
            {
                opponentBurnMeter.Reset();
                opponentBurnMeter.gameObject.SetActive(false);
            }

            if(sfx)
            {
                sfx.gameObject.SetActive(false);
            }
        }

        void OnDisable()
        {
            Debug.Log("HudController disabled");
            Dance.OnDanceStart -= OnDanceStart;
            Dance.OnDanceEnd -= OnDanceEnd;
            Dance.OnRoundStart -= OnRoundStart;
            Dance.OnRoundEnd -= OnRoundEnd;
            Dance.OnChorusBegan -= OnChorusBegan;
        }

        void OnRoundStart(PlayerId pid)
        {
            // Any id other than P1 or SINGLE counts as an opponent round and shows opponentInfo
            // instead.
            isPlayerRound = pid == PlayerId.P1 || pid == PlayerId.SINGLE;

            if (playerInfo)
                playerInfo.gameObject.SetActive(isPlayerRound);

            if (opponentInfo)
                opponentInfo.gameObject.SetActive(!isPlayerRound);

            // Only player rounds turn the beat indicator and flow display back on. Opponent rounds
            // leave them hidden from the last reset.
            if(isPlayerRound)
            {
                if (beatIndicator)
                    beatIndicator.gameObject.SetActive(true);
                if (flowDisplay)
                    flowDisplay.gameObject.SetActive(true);
            }
        }

        void OnRoundEnd(PlayerId pid)
        {
            HideRoundWidgets();
        }

        void OnChorusBegan()
        {
        }

        void HideRoundWidgets()
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
            }

            // Stopping a fade midway would leave the container partly transparent, so its colour
            // is restored here.
            if (hideSymbolCoroutine != null)
            {
                StopCoroutine(hideSymbolCoroutine);
                hideSymbolCoroutine = null;
                gestureSymbolContainer.color = gestureSymbolColor;
            }

            if(playerInfo)
                playerInfo.gameObject.SetActive(false);

            if(opponentInfo)
                opponentInfo.gameObject.SetActive(false);

            if (gestureSymbolContainer)
                gestureSymbolContainer.gameObject.SetActive(false);

            if(balanceSlider)
                balanceSlider.gameObject.SetActive(false);

            if(velocitySlider)
                velocitySlider.gameObject.SetActive(false);

            if (bonusScorePrefab)
                bonusScorePrefab.gameObject.SetActive(false);

            if(beatIndicator)
                beatIndicator.gameObject.SetActive(false);

            if(flowDisplay)
                flowDisplay.gameObject.SetActive(false);

            if (statusMessage)
                statusMessage.gameObject.SetActive(false);
        }

        void OnDanceStart()
        {
            // The same check guards the unsubscriptions in OnDanceEnd, so hooks are added and
            // removed together.
            if (playerCharacter.animationController != null)
            {
                playerCharacter.animationController.OnCommandExecuted += OnCommandExecuted;
                playerCharacter.animationController.OnSequenceChanged += OnPlayerSequenceChanged;
                playerCharacter.OnCharacterMessage += OnCharacterMessage;

                // Sliders are bound only for upkeep types the character has enabled.
                // VelocitySlider subscribes when it is next enabled.
                if(playerCharacter.powerUpkeepEnabled && velocitySlider)
                    velocitySlider.Initialize(playerCharacter);

                if(playerCharacter.freezeUpkeepEnabled && balanceSlider)
                    balanceSlider.Initialize(playerCharacter);

                if(beatIndicator)
                    beatIndicator.Initialize(playerCharacter);
            }
            else
            {
                Debug.LogWarning("no playerCharacter.animationController !!");
            }
        }

        void OnDanceEnd()
        {
            if (playerCharacter.animationController != null)
            {
                playerCharacter.animationController.OnCommandExecuted -= OnCommandExecuted;
                playerCharacter.animationController.OnSequenceChanged -= OnPlayerSequenceChanged;
                playerCharacter.OnCharacterMessage -= OnCharacterMessage;
            }

            HideRoundWidgets();
        }

        void OnCommandExecuted(Command c)
        {
            // Commands with an UNKNOWN control type change nothing.
            if (c.controlType != ControlType.UNKNOWN)
            {
                if(gestureSymbolContainer)
                    gestureSymbolContainer.gameObject.SetActive(false);

                // The balance slider stays visible only if the command or the current sequence is
                // a freeze. The velocity slider follows the same rule for power moves.
                if (balanceSlider && (c.category != MoveCategory.FREEZE && playerCharacter.currentSequence.category != MoveCategory.FREEZE))
                    balanceSlider.gameObject.SetActive(false);

                if (velocitySlider && (c.category != MoveCategory.POWER && playerCharacter.currentSequence.category != MoveCategory.POWER))
                    velocitySlider.gameObject.SetActive(false);

                StopSizzle();

                ChangeSymbol(c);

                // Interrupts, and commands without a sequence, never change nextMove or the cue.
                if (c.type != CommandType.INTERRUPT && c.sequence != null)
                {
                    // A command repeating the same sequence does not retrigger the click cue.
                    if (c.sequence != nextMove)
                    {
                        if (sfx)
                        {
                            sfx.text = "[CLICK]";
                            sfx.gameObject.SetActive(true);
                            // The cue shows [CLICK] first. The deferred callback switches it to
                            // [SIZZLE], which stays until the ding.
                            Waiters.Wait(0.1f).Then(() =>
                            {
                                sfx.text = "[SIZZLE]";
                            });
                        }

                        nextMove = c.sequence;
                    }
                }
            }
        }

        void StopSizzle()
        {
        }

        void ChangeSymbol(Command c)
        {
            // With symbols off, no icon appears and OnValidGesture is not raised.
            if (!showGestureSymbol)
                return;

            // A new symbol cancels the previous fade and restores the colour, so it starts opaque.
            if (hideSymbolCoroutine != null)
            {
                StopCoroutine(hideSymbolCoroutine);
                gestureSymbolContainer.color = gestureSymbolColor;
            }

            // Default path from the lowercased enum name. ALT_TAP, for example, gives
            // "Icons/Gesture_alt_tap".
            string symbolPath = "Icons/Gesture_" + c.controlType.ToString().ToLower();

            //Default Rotation
            gestureSymbol.transform.localRotation = Quaternion.identity;

            // All eight directions share one arrow sprite that is rotated into place, and freezes
            // use the double arrow. RIGHT has no case, so it keeps the identity rotation set
            // above. For example, DOWN2 outside a freeze loads Gesture_single rotated -90 degrees.
            if (c.controlType == ControlType.LEFT ||
                c.controlType == ControlType.RIGHT ||
                c.controlType == ControlType.UP ||
                c.controlType == ControlType.DOWN ||
                c.controlType == ControlType.LEFT2 ||
                c.controlType == ControlType.RIGHT2 ||
                c.controlType == ControlType.UP2 ||
                c.controlType == ControlType.DOWN2)
            {
                if (c.category == MoveCategory.FREEZE)
                {
                    symbolPath = "Icons/Gesture_double";
                }
                else
                {
                    symbolPath = "Icons/Gesture_single";
                }

                switch (c.controlType)
                {
                    case ControlType.LEFT:
                    case ControlType.LEFT2:
                        gestureSymbol.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                        break;
                    case ControlType.UP:
                    case ControlType.UP2:
                        gestureSymbol.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                        break;
                    case ControlType.DOWN:
                    case ControlType.DOWN2:
                        gestureSymbol.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
                        break;
                }
            } else if(c.controlType == ControlType.FAST_ALT_TAP)
            {
                // FAST_ALT_TAP reuses the ALT_TAP icon.
                symbolPath = "Icons/Gesture_" + ControlType.ALT_TAP.ToString().ToLower();
            }

            // If the sprite fails to load, the miss is only logged and neither the icon nor
            // OnValidGesture appears.
            Sprite s = (Sprite)ResourcesUtil.LoadArt(symbolPath, typeof(Sprite));

            if (s != null)
            {
                OnValidGesture.Invoke(c.controlType);

                if (gestureSymbolContainer && showGestureSymbol)
                {
                    gestureSymbol.sprite = s;
                    gestureSymbolContainer.gameObject.SetActive(true);
                    hideSymbolCoroutine = StartCoroutine(HideSymbolAnimation());
                }
            }
            else
            {
                Debug.Log("Sprite not found");
            }
        }

        IEnumerator HideSymbolAnimation()
        {
            if (!showGestureSymbol)
            {
                yield break;
            }

            // The icon stays fully visible for one second. It then fades over about one second of
            // frame time, since t advances by deltaTime each frame.
            yield return new WaitForSeconds(1f);

            float t = 0f;

            while (t < 1f)
            {
                gestureSymbolContainer.color = Color.Lerp(gestureSymbolColor, Color.clear, t);
                t += Time.deltaTime;
                yield return null;
            }

            // The colour is restored after hiding, so the next showing starts opaque.
            gestureSymbolContainer.color = gestureSymbolColor;
            gestureSymbolContainer.gameObject.SetActive(false);
        }

        void OnPlayerSequenceChanged(Sequence s)
        {
            // Every sequence change hides both sliders first, then re-shows the one that matches
            // the new category.
            if(balanceSlider)
                balanceSlider.gameObject.SetActive(false);

            if(velocitySlider)
                velocitySlider.gameObject.SetActive(false);

            if (beatIndicator)
            {
                // The indicator shows for neutral or downrock sequences unless the next sequence is
                // some other kind.
                bool showIndicator = (s.category == MoveCategory.NEUTRAL || s.category == MoveCategory.DOWNROCK);

                // A neutral or downrock sequence with no next sequence still shows the indicator.
                if (s.next != null && 
                    (s.next.category != MoveCategory.NEUTRAL && 
                    s.next.category != MoveCategory.DOWNROCK))
                    showIndicator = false;

                beatIndicator.gameObject.SetActive(showIndicator);
            }

            // Only scorable sequences re-show a slider, and only for an upkeep type the character
            // has enabled.
            if (MoveListUtil.IsScorableSequence(s))
            {
                if (playerCharacter.freezeUpkeepEnabled &&
                       s.category == MoveCategory.FREEZE)
                {
                    if(balanceSlider)
                        balanceSlider.gameObject.SetActive(true);
                }
                else if (playerCharacter.powerUpkeepEnabled &&
                        s.category == MoveCategory.POWER)
                {
                    if(velocitySlider)
                        velocitySlider.gameObject.SetActive(true);
                }
            }

            // The announced move has arrived. The cue shows [DING], and the deferred callback
            // hides it.
            if (!string.IsNullOrEmpty(s.displayName) && s == nextMove)
            {
                if (sfx)
                {
                    StopSizzle();
                    sfx.text = "[DING]";
                    Waiters.Wait(0.5f).Then(() =>
                    {
                        sfx.gameObject.SetActive(false);
                    });
                }
            }
        }

        /// <summary>
        /// The text stays visible until the next HideRoundWidgets.
        /// </summary>
        public void OnCharacterMessage(string s)
        {
            if (statusMessage)
            {
                statusMessage.text = s;
                statusMessage.gameObject.SetActive(true);
            }
        }

        private void UpdateSlider(Slider s, float value)
        {
            if (s != null)
            {
                // The value is scaled by the slider's range and tweened over 0.15 s. On a 0 to 100
                // slider, 0.3 becomes 30.
                s.DOValue(value * (s.maxValue - s.minValue), 0.15f, false).SetEase(Ease.InOutQuad);
            }
        }
    }
}
