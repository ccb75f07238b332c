/*
 * Turns a player's gestures and button presses into dance move commands for its character, and
 * runs "upkeep" checks that make the character fall when the player stops feeding input in time.
 * Gestures from each attached input reach ProcessInput, which sorts them into taps, freezes,
 * flicks and holds; these end in DirectCommand, CategoryChange or the base class's Send*Command
 * calls. OnSequenceChanged runs when the animation enters a new sequence and arms the tap, freeze
 * or power upkeep. Update then runs the armed upkeeps each frame, and each one sends a fall once
 * its timing window lapses. A static button event can also start a strobe effect during a fast
 * power move.
 */
using Galrarex;
using I2.Loc;
using System;
using UnityEngine;

namespace com.galrarex
{
    public class DanceController : CommandController
    {
        /// <summary>
        /// Raised from ProcessInput for every gesture, before it is dispatched. The empty default
        /// lambda lets it be invoked without a null check.
        /// </summary>
        public Action<ControlType, Vector2> OnInputRecieved = (i, v) => { };

        /// <summary>
        /// Copied from the dance-mode config in OnEnable. It only gates the no-mojo check in
        /// Update.
        /// </summary>
        private bool upkeepEnabled;
        /// <summary>
        /// Timestamped tap positions. ProcessTap compares the last two entries, TapUpkeep reads the
        /// newest timestamp, and OnSequenceChanged trims entries older than two beats.
        /// </summary>
        protected TimedSequence<Vector2> timedTaps = new TimedSequence<Vector2>();
        /// <summary>
        /// Refreshed by accepted button presses, by each new scorable sequence and by pauses.
        /// Update leaves the head-bob idle once 0.2s pass without a refresh.
        /// </summary>
        private float lastInputTime;
        private bool performTapUpkeep;
        /// <summary>
        /// Measured in centimetres. The pixel distance between two taps is divided by
        /// DotsPerCentimeter before it is compared against this value.
        /// </summary>
        private float alternatingDistThreshold = 1.5f;
        private bool performFreezeUpkeep;
        private bool performPowerUpkeep;
        /// <summary>
        /// Missed beats during tap upkeep. Reaching 4 forces a fall. The count is cleared on every
        /// sequence change except into a FALL sub-category, and on every pause callback.
        /// </summary>
        private int tapStrikes;
        /// <summary>
        /// Lets TapUpkeep add at most one strike per beat.
        /// </summary>
        private float timeOfLastStrike;
        /// <summary>
        /// Raised on every change to the strike count, including resets to zero.
        /// </summary>
        public static event Action<int> OnTapStrikesChanged = (i) => {};
        private Sequence moveAfterMojoFound;

        /// <summary>
        /// Copied from v.x of HOLD input. ProcessHold reads 0 as release, 1 as hold, and 2 or more
        /// as pose.
        /// </summary>
        private int holdCount;
        /// <summary>
        /// Signed tilt passed to SetTilt with maxTilt as the bound. Its sign sets the direction
        /// FreezeUpkeep drifts it in.
        /// </summary>
        private float currentTilt;
        private float tiltStartTime;
        private static readonly float initialTiltVelocity = 1f;
        private float startGyroZ;
        private float lastFreezeTriggerTime;
        /// <summary>
        /// Left and right flicks during a freeze adjust the tilt only while this is true.
        /// </summary>
        private bool controlTilt;
        private float maxTilt = 10f;
        private float maxTiltVelocity = 25f;
        /// <summary>
        /// Reset to 1 at each freeze start. FreezeUpkeep multiplies it every frame and caps it at
        /// maxTiltVelocity.
        /// </summary>
        private float tiltVelocity = initialTiltVelocity;
        private float tiltAccel = 0.002f;
        private float tiltIncrementAmount = 2f;

        private float lastPowerTriggerTime;
        private float lastPowerStrobeTime;
        private float lastPowerAccelerateTime;
        /// <summary>
        /// Cleared while a button-started strobe runs, so PowerUpkeep skips the decay and the
        /// four-beat inactivity check. StartPowerUpkeep sets it again.
        /// </summary>
        private bool performPowerDeceleration = true;
        /// <summary>
        /// Power "velocity" is an animation frame rate. It starts at 14 and decays by 6 per second.
        /// Each acceleration adds 3, within the range 6 to 18 that is also passed to SetFramerate
        /// as its min and max.
        /// </summary>
        private float deceleration = -6f;
        private float initialVelocity = 14f;
        private float speedUp = 3f;
        private float velocityLimit = 18f;
        private float fallThreshold = 6f;
        private float velocity = 14f;
        /// <summary>
        /// Cleared when a strobe ends in PowerUpkeep, so a power move can strobe once until the
        /// next power sequence sets it again.
        /// </summary>
        private bool allowStrobe = true;

        /// <summary>
        /// The last tap-type command, which CategoryChange uses to find the matching move in the
        /// target category.
        /// </summary>
        private ControlType lastTapControlType;
        /// <summary>
        /// The last command DirectCommand recorded. Repeats of it are ignored. It is reset to IDLE
        /// on every sequence change and on a reset to idle.
        /// </summary>
        private ControlType currentControlType = ControlType.IDLE;

        // Category swap case. Ignores all inputs until the swap is completed.
        private bool changingCategory;

        /// <summary>
        /// Carries warning text and a display duration; every call in this file passes 4.
        /// </summary>
        public static Action<string, float> OnInputWarning = (s, f) => { };

        /// <summary>
        /// Subscribes the static button event; OnDisable removes it.
        /// </summary>
        void OnEnable()
        {
            upkeepEnabled = GameState.Get.current.danceModeConfig.upkeepEnabled;
            InputBase.OnAcceptedInput += this.OnAcceptedInput;
        }

        /// <summary>
        /// Wires this controller into the character's animation events. OnDisable undoes this only
        /// while the character still exists.
        /// </summary>
        protected override void OnReady()
        {
            AddBaseInputComponents();
            character.animationController.OnSequenceChanged += this.OnSequenceChanged;
            character.animationController.RegisterPausedCallback(OnSequencePaused);
            character.OnResetToIdle += this.OnResetToIdle;
        }

        /// <summary>
        /// Each added input's four events are routed here. OnDisable walks the inputs list to
        /// unsubscribe them.
        /// </summary>
        protected override void OnInputAdded(InputBase input)
        {
            input.OnInput += this.ProcessInput;
            input.OnDirectCommand += this.DirectCommand;
            input.OnTauntCommand += this.TauntCommand;
            input.OnShieldCommand += this.ShieldCommand;
        }

        void OnDisable()
        {
            InputBase.OnAcceptedInput -= this.OnAcceptedInput;

            for (int i = 0; i < inputs.Count; ++i)
            {
                var input = inputs[i];
                input.OnInput -= this.ProcessInput;
                input.OnDirectCommand -= this.DirectCommand;
                input.OnTauntCommand -= this.TauntCommand;
                input.OnShieldCommand -= this.ShieldCommand;
            }

            if (character)
            {
                character.animationController.OnSequenceChanged -= this.OnSequenceChanged;
                character.animationController.UnRegisterPausedCallback(OnSequencePaused);
                character.OnResetToIdle -= this.OnResetToIdle;
            }
        }

        /// <summary>
        /// Watches raw button presses for the strobe trigger during power moves.
        /// </summary>
        void OnAcceptedInput(PressedButton button, int cid)
        {
            // Ignora otros jugadores usando sus controles.
            if (character.pid != (PlayerId)cid && (character.pid != PlayerId.P1 || cid != 1)) return;

            lastInputTime = Time.time;

            // With the defaults, a left-stick press starts the strobe only when velocity is at
            // least 16 (limit 18 minus 2), outside a fall. Starting it restarts the power fail
            // window and stops the decay. Later presses during the strobe push back its end, which
            // PowerUpkeep sets one beat after the last press.
            if ((button & PressedButton.StickL) != 0)
            {
                if (this.allowStrobe && CurrentSequence.category == MoveCategory.POWER && !character.isStrobing && this.velocity >= this.velocityLimit - 2f && CurrentSequence.subCategory != SubCategory.FALL)
                {
                    Debug.Log("Initiating Strobe Effect!");
                    //Activamos Strobe!!
                    character.SetStrobeEffect(true);
                    this.lastPowerTriggerTime = Time.time;
                    this.lastPowerStrobeTime = Time.time;
                    this.performPowerDeceleration = false;
                }
                else if (character.isStrobing)
                {
                    this.lastPowerStrobeTime = Time.time;
                }
            }
        }

        public void OnSequenceChanged(Sequence seq)
        {
            // Drops taps from before the move change so they can't pair with the next tap. At 0.5s
            // per beat, taps older than 1s go.
            timedTaps.ClearOlderThan(Time.time - Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 2f);

            // Tap upkeep is disarmed here and re-armed below only for scorable moves that are
            // neither freeze nor power.
            performTapUpkeep = false;

            // Strikes carry into a fall sequence; TapUpkeepFailure clears them one beat after
            // sending the fall.
            if (seq.subCategory != SubCategory.FALL)
            {
                ResetTapStrikes();
            }

            if (character.isStrobing)
            {
                character.SetStrobeEffect(false);
            }

            // Reaching an idle sequence ends any category change, so DirectCommand and ProcessHold
            // accept input again.
            if (seq.subCategory == SubCategory.IDLE)
            {
                changingCategory = false;
            }

            currentControlType = ControlType.IDLE;

            // New move started.

            if (MoveListUtil.IsScorableSequence(CurrentSequence))
            {
                lastInputTime = Time.time;
                changingCategory = false;

                // Start some upkeeps.
                if (CurrentSequence.category == MoveCategory.FREEZE)
                {
                    lastFreezeTriggerTime = Time.time;
                    // Range on ints returns 0 to 9, so each sign has half the chance. The tilt
                    // starts non-zero so FreezeUpkeep's sign test has a direction from the first
                    // frame.
                    if (UnityEngine.Random.Range(0, 10) >= 5)
                    {
                        currentTilt = 0.01f;
                    }
                    else
                    {
                        currentTilt = -0.01f;
                    }
                    tiltVelocity = initialTiltVelocity;
                    tiltStartTime = Time.time;
                    character.SetTilt(currentTilt, maxTilt);

                    // The tilt is applied either way, but the timed drift and fail check run only
                    // when the character enables freeze upkeep.
                    if (character.freezeUpkeepEnabled)
                    {
                        performFreezeUpkeep = true;
                    }
                }
                else if (CurrentSequence.category == MoveCategory.POWER)
                {
                    allowStrobe = true;
                    StartPowerUpkeep();
                }
                else
                {
                    performTapUpkeep = true;
                }
            }
            else
            {
                // A non-scorable sequence clears the tilt. A freeze or power upkeep left before
                // its fail threshold is disarmed. If the threshold has already passed, the flag
                // stays set and the next upkeep call in Update finds the window expired and sends
                // the fall.
                character.SetTilt(0, 10);

                if (performFreezeUpkeep && Time.time < lastFreezeTriggerTime + GameData.Get.FreezeFailThreshold)
                {
                    performFreezeUpkeep = false;
                }

                if (performPowerUpkeep && Time.time < lastPowerTriggerTime + GameData.Get.PowerFailThreshold)
                {
                    performPowerUpkeep = false;
                }
            }
        }

        /// <summary>
        /// Lets the next DirectCommand go through even if it repeats the previous control type.
        /// </summary>
        void OnResetToIdle()
        {
            currentControlType = ControlType.IDLE;
        }

        void OnSequencePaused(Sequence seq)
        {
            // Tap upkeep stops while the sequence is paused and resumes when it unpauses, with
            // strikes cleared either way.
            performTapUpkeep = !seq.isPaused;
            ResetTapStrikes();

            // HACK: Logica de pausa fallando muy seguido. Mientras remodelamos esta logica, esto
            // hace que la animacion nunca llegue a la pausa. Comentar para debugear la falla.
            lastInputTime = Time.time;
        }

        /// <summary>
        /// Runs once per frame, in this order: head-bob timeout, no-mojo failure, then the upkeeps.
        /// </summary>
        void Update()
        {
            // Cuando estamos en estado headbob y el tiempo supera desde ultimo toque a 0.2s, standing.
            if (CurrentSequence.subCategory == SubCategory.IDLE &&
                CurrentSequence == controlMap.headBob && Time.time - lastInputTime > 0.2f)
            {
                SendInterruptCommand(controlMap.standing);
            }

            // While tap upkeep is armed and the character has no mojo, a move in a category is
            // interrupted to fallDown, or to standing when the control map has no fallDown. A move
            // with category NONE goes to standing. An upkeep failure is raised in both cases.
            if (!character.muteInput &&
                !character.HasMojo() &&
                upkeepEnabled &&
                performTapUpkeep &&
                CurrentSequence != controlMap.standing)
            {
                Debug.LogWarning("Character has no mojo.");
                if (CurrentSequence.category != MoveCategory.NONE)
                {
                    if (controlMap.fallDown)
                        SendInterruptCommand(controlMap.fallDown);
                    else
                        SendInterruptCommand(controlMap.standing);

                    character.RaiseUpkeepFailure();
                }
                else
                {
                    SendInterruptCommand(controlMap.standing);
                    character.RaiseUpkeepFailure();
                }

                // The hint appears only until the BASICS tutorial flag is set. The English text is
                // used when the localization key returns nothing.
                if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0)
                {
                    // Poniendo un mensaje en pantalla para indicar que toquen.
                    string key = LocalizationManager.GetTranslation("Tutorial/BASIC_KEEP_TAPPING");
                    if (!String.IsNullOrEmpty(key))
                    {
                        OnInputWarning(key, 4);
                    }
                    else
                    {
                        OnInputWarning("KEEP TAPPING TO DANCE", 4);
                    }
                }
            }

            // Tap upkeep can run alongside the others, but only one of freeze and power runs in a
            // frame, and freeze comes first.
            if (character.tapUpkeepEnabled && performTapUpkeep)
            {
                TapUpkeep();
            }

            if (character.freezeUpkeepEnabled && performFreezeUpkeep)
            {
                FreezeUpkeep();
            }
            else if (character.powerUpkeepEnabled && performPowerUpkeep)
            {
                PowerUpkeep();
            }
        }

        void ShieldCommand()
        {
            // Shields are granted on request, whatever sequence is playing.
            character.ActivateShield(true);
        }

        void TauntCommand(ControlType c)
        {
            // Taunts are searched with category NONE and run only from an idle sub-category.
            var move = MoveListUtil.FindMoveFromControlType(character.controlMap, c, MoveCategory.NONE);
            if (move != null && CurrentSequence.subCategory == SubCategory.IDLE)
            {
                Debug.Log("Perform taunt " + move.name);
                SendInterruptCommand(move);
            }
        }

        /// <summary>
        /// Maps a control type to a move and sends it. This is the common exit for tap
        /// classification and for commands the inputs send directly.
        /// </summary>
        void DirectCommand(ControlType c)
        {
            // A category change in progress blocks commands until an idle sequence or a new
            // scorable sequence clears the flag.
            if (changingCategory && CurrentSequence.subCategory != SubCategory.IDLE)
            {
                Debug.LogWarning("Skip command " + c.ToString());
                return;
            }

            // Avoid firing commands multiple times while performing a Power Move
            if (currentControlType == c)
            {
                // Except for accelerating it
                if (performPowerUpkeep)
                {
                    AccelerateFrameRate();
                }
                return;
            }

            // Flip is allowed only from top rock.
            if (c == ControlType.FLIP && CurrentSequence.category != MoveCategory.TOPROCK)
            {
                Debug.LogWarning("Flip not in Top Rock.");
                return;
            }

            // Busco la secuencia del Mundo
            var cat = MoveCategory.NONE;
            // Si es uno de las dobles taps, me aseguro de buscarlo en el mundo actual
            if (c == ControlType.SLOW_TAP || c == ControlType.FAST_TAP || c == ControlType.ALT_TAP ||
                c == ControlType.FAST_ALT_TAP || c == ControlType.A || c == ControlType.B ||
                c == ControlType.X || c == ControlType.Y || c == ControlType.AA || c == ControlType.BB ||
                c == ControlType.XX || c == ControlType.YY)

            {
                cat = CurrentMove.category;
                lastTapControlType = c;
            }

            var firstMove = MoveListUtil.FindMoveFromControlType(character.controlMap, c, cat);
            if (firstMove == null)
            {
                firstMove = MoveListUtil.FindMoveFromControlType(character.controlMap, c, MoveCategory.TOPROCK);
            }

            // Setteo manual de velocidad de animacion con el threshold de cada tap.
            if (c == ControlType.AA || c == ControlType.BB || c == ControlType.XX || c == ControlType.YY)
            {
                firstMove.frameRate = GameData.Get.FastFrameRate;
            }
            else
            {
                firstMove.frameRate = 12;
            }

            // While strobing, the current frame rate is kept. Otherwise the move's rate is applied
            // within the range 6 to 24.
            if (!character.isStrobing)
            {
                // Establecemos factor de velocidad a la secuencia siguiente...
                character.animationController.SetFramerate(firstMove.frameRate, 6, 24);
            }

            SendMoveCommand(firstMove, c);

            // While input is muted, the command is still sent but not recorded, so the repeat
            // filter won't block it later.
            if (!character.muteInput)
            {
                currentControlType = c;
            }
        }

        void ProcessInput(ControlType type, Vector2 v)
        {
            // HOLD's count is stored before dispatch so ProcessHold can read it.
            if (type == ControlType.HOLD)
            {
                holdCount = (int)v.x;
            }

            OnInputRecieved(type, v);

            switch (type)
            {
                case ControlType.PRIMARY:
                case ControlType.SECONDARY:
                    {
                        ProcessTap(v);
                        break;
                    }
                case ControlType.FREEZE:
                    {
                        ProcessFreeze(v);
                        break;
                    }
                case ControlType.FLICK:
                    {
                        ProcessFlick(v);
                        break;
                    }
                case ControlType.HOLD:
                    {
                        ProcessHold(v);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Classifies each tap against the previous one. Two taps more than 1.5cm apart are
        /// alternating, and a gap under 0.75 beat is fast. At 0.5s per beat, two taps 2cm apart and
        /// 0.3s apart give FAST_ALT_TAP. Classification runs only with at least two stored taps,
        /// and only in idle or during tap upkeep. Otherwise a tap during a freeze makes the
        /// character hop.
        /// </summary>
        void ProcessTap(Vector2 v)
        {
            timedTaps.Add(v);
            
            if (timedTaps.Count > 1 && (CurrentSequence.subCategory == SubCategory.IDLE || performTapUpkeep))
            {
                var distance = Vector2.Distance(timedTaps[timedTaps.Count - 1], timedTaps[timedTaps.Count - 2]);

                var controlType = ControlType.SLOW_TAP;
                if(distance / GestureRecognition.DotsPerCentimeter > alternatingDistThreshold)
                {
                    if(timedTaps.GetLastDelta() < (0.75f * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat))
                    {
                        controlType = ControlType.FAST_ALT_TAP;
                    }
                    else
                    {
                        controlType = ControlType.ALT_TAP;
                    }
                }
                else
                {
                    if (timedTaps.GetLastDelta() < (0.75f * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat))
                    {
                        controlType = ControlType.FAST_TAP;
                    }
                    else
                    {
                        controlType = ControlType.SLOW_TAP;
                    }
                }

                DirectCommand(controlType);
            }
            else
            {
                if (CurrentSequence.category == MoveCategory.FREEZE)
                {
                    character.Hop();
                }
            }
        }

        /// <summary>
        /// At 0.5s per beat, a strike is added once no tap has come for over 0.625s and more than
        /// 0.5s have passed since the last strike.
        /// </summary>
        void TapUpkeep()
        {
            // Si pasaron 1.25 beat y ademas pasaron 1 beat desde el ultimo strike, es una falla
            if (Time.time - timedTaps.LastTimestamp() > Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 1.25f &&
                Time.time - timeOfLastStrike > Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)
            {
                TapUpkeepFailure();
            }
        }

        void TapUpkeepFailure()
        {
            tapStrikes++;
            OnTapStrikesChanged(tapStrikes);
            timeOfLastStrike = Time.time;

            // The fall targets fallDown from downrock and fall from anything else. The strike
            // count is cleared one beat later.
            if (tapStrikes >= 4)
            {
                SendFallCommand(CurrentSequence.category == MoveCategory.DOWNROCK ? controlMap.fallDown : controlMap.fall);
                Waiters.Wait(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat).Then(() => ResetTapStrikes());
            }
        }

        private void ResetTapStrikes()
        {
            tapStrikes = 0;
            OnTapStrikesChanged(tapStrikes);
        }

        void ProcessFreeze(Vector2 v)
        {
            // Only exact unit directions match; any other vector sends nothing.
            if (v == Vector2.up)
            {
                SendMoveCommand(controlMap.FreezeUp, ControlType.UP2);
            }
            else if (v == Vector2.down)
            {
                SendMoveCommand(controlMap.FreezeDown, ControlType.DOWN2);
            }
            else if (v == Vector2.left)
            {
                SendMoveCommand(controlMap.FreezeLeft, ControlType.LEFT2);
            }
            else if (v == Vector2.right)
            {
                SendMoveCommand(controlMap.FreezeRight, ControlType.RIGHT2);
            }
        }

        void ProcessFlick(Vector2 v)
        {
            // The rotation values from InputBase are checked first, in any category. After that,
            // directions depend on the current category, and up in top rock does nothing.
            if (v == InputBase.clockwise)
            {
                SendMoveCommand(controlMap.PowerClockwise, ControlType.CLOCKWISE);
            }
            else if (v == InputBase.counterClockwise)
            {
                SendMoveCommand(controlMap.PowerCounterclockwise, ControlType.COUNTERCLOCKWISE);
            }
            else if (CurrentSequence.category == MoveCategory.TOPROCK)
            {
                if (v == Vector2.up)
                {
                }
                else if (v == Vector2.down)
                {
                    CategoryChange(MoveCategory.DOWNROCK);
                }
                else if (v == Vector2.left)
                {
                    SendReverseCommand(true);
                }
                else if (v == Vector2.right)
                {
                    SendReverseCommand(false);
                }
            }
            else if (CurrentSequence.category == MoveCategory.DOWNROCK)
            {
                if (v == Vector2.up)
                {
                    CategoryChange(MoveCategory.TOPROCK);
                }
                else if (v == Vector2.left)
                {
                    SendReverseCommand(true);
                }
                else if (v == Vector2.right)
                {
                    SendReverseCommand(false);
                }
            }
            else if (CurrentSequence.category == MoveCategory.POWER)
            {
                if (v == Vector2.left || v == Vector2.right)
                {
                    // Agilizamos la Animacion en forma paulatina.
                    AccelerateFrameRate();
                }
                else if (v == Vector2.up)
                {
                    CategoryChange(MoveCategory.TOPROCK);
                }
                else if (v == Vector2.down)
                {
                    CategoryChange(MoveCategory.DOWNROCK);
                }
            }
            else if (CurrentSequence.category == MoveCategory.FREEZE)
            {
                if (v == Vector2.up)
                {
                    CategoryChange(MoveCategory.TOPROCK);
                }
                else if (v == Vector2.down)
                {
                    CategoryChange(MoveCategory.DOWNROCK);
                }
                else if (v == Vector2.left && controlTilt)
                {
                    // Each corrective flick moves the tilt by tiltIncrementAmount, 2 by default,
                    // against its drift.
                    currentTilt -= tiltIncrementAmount;
                }
                else if (v == Vector2.right && controlTilt)
                {
                    currentTilt += tiltIncrementAmount;
                }
            }
        }

        /// <summary>
        /// The growth factor per frame is 1 plus the seconds since the freeze began times 0.002.
        /// After 10s each frame multiplies velocity by 1.02, up to 25. The tilt drifts away from
        /// zero in its sign's direction. Past plus or minus 10 it snaps to 0, and from 0 the next
        /// frame drifts negative. The fall comes once FreezeFailThreshold has passed since the
        /// freeze began.
        /// </summary>
        void FreezeUpkeep()
        {
            tiltVelocity *= 1 + (Time.time - tiltStartTime) * tiltAccel;
            if (tiltVelocity > maxTiltVelocity)
            {
                tiltVelocity = maxTiltVelocity;
            }

            if (currentTilt > 0)
            {
                currentTilt += tiltVelocity * Time.deltaTime;
            }
            else
            {
                currentTilt -= tiltVelocity * Time.deltaTime;
            }

            if (currentTilt > maxTilt)
            {
                currentTilt = 0;
                character.SetTilt(currentTilt, maxTilt);
            }
            else if (currentTilt < -maxTilt)
            {
                currentTilt = 0;
                character.SetTilt(currentTilt, maxTilt);
            }
            else
            {
                character.SetTilt(currentTilt, maxTilt);
            }

            if (Time.time > lastFreezeTriggerTime + GameData.Get.FreezeFailThreshold)
            {
                performFreezeUpkeep = false;
                BattleCamera.Instance.AnimShake(0.25f, 0.25f);
                SendFallCommand(controlMap.fall);
                if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0)
                {
                    string key = LocalizationManager.GetTranslation("Tutorial/BASIC_FREEZE_WARNING");
                    // Poniendo un mensaje en pantalla para indicar que toquen.
                    if (!String.IsNullOrEmpty(key))
                        OnInputWarning(key, 4);
                    else
                        OnInputWarning("EXIT FREEZE BEFORE YOU FALL", 4);
                }
            }
        }

        /// <summary>
        /// Adds 3 and clamps to the range 6 to 18, so 14 goes to 17 and then 18. Only velocity and
        /// time are stored here; the next decay step in PowerUpkeep applies the frame rate. The
        /// stored time restarts the four-beat inactivity window.
        /// </summary>
        protected void AccelerateFrameRate()
        {
            if (character.powerUpkeepEnabled)
            {
                float newVelocity = velocity + speedUp;

                if (newVelocity > velocityLimit)
                {
                    velocity = velocityLimit;
                }
                else
                {
                    velocity = Mathf.Clamp(newVelocity, fallThreshold, velocityLimit);
                }

                lastPowerAccelerateTime = Time.time;
            }
        }

        /// <summary>
        /// Runs when a power sequence starts and again when a strobe ends, so both restart the
        /// power fail window and set velocity back to 14.
        /// </summary>
        private void StartPowerUpkeep()
        {
            lastPowerTriggerTime = Time.time;
            lastPowerAccelerateTime = Time.time;
            velocity = initialVelocity;

            character.animationController.SetFramerate(velocity, fallThreshold, velocityLimit);

            if (character.powerUpkeepEnabled)
            {
                performPowerUpkeep = true;
            }


            performPowerDeceleration = true;
        }

        /// <summary>
        /// Decides power failure each frame: no acceleration for four beats while decaying, or
        /// PowerFailThreshold elapsed since the last trigger. Either one sends the fall, shakes the
        /// camera and disarms the upkeep.
        /// </summary>
        protected void PowerUpkeep()
        {
            bool power_fail = false;

            if (character.isStrobing)
            {
                // The strobe ends one beat after the last left-stick press. Its end restarts power
                // upkeep with strobing no longer allowed.
                if (Time.time > lastPowerStrobeTime + Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)
                {
                    //Desactivamos Strobe
                    character.SetStrobeEffect(false);
                    allowStrobe = false;
                    StartPowerUpkeep();
                }

                // For every player except P2, a strobe still running within one beat of the power
                // fail threshold processes the strobe achievement.
                if (character.pid != PlayerId.P2 && Time.time > lastPowerTriggerTime + (GameData.Get.PowerFailThreshold - Singleton<GlobalSystem>.Instance.metronome.TimePerBeat))
                {
                    // Procesar Achievement por Poder exitoso.
                    GameState.Get.ProcessAchievement(AchievementId.STROBE);
                }
            }
            else if (performPowerDeceleration)
            {
                // At 6 per second, velocity falls from 14 to the floor of 6 in about 1.33s. The
                // frame rate updates only while velocity is above the floor.
                velocity += deceleration * Time.deltaTime;

                if (velocity <= fallThreshold)
                {
                    velocity = fallThreshold;
                }
                else if (velocity > fallThreshold && velocity <= velocityLimit)
                {
                    character.animationController.SetFramerate(velocity, fallThreshold, velocityLimit);
                }

                if (Time.time > lastPowerAccelerateTime + Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 4)
                {
                    power_fail = true;
                }
            }

            if (Time.time > lastPowerTriggerTime + GameData.Get.PowerFailThreshold)
            {
                power_fail = true;
            }

            if (power_fail)
            {
                performPowerUpkeep = false;
                BattleCamera.Instance.AnimShake(0.25f, 0.25f);
                SendFallCommand(controlMap.fall);
                if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0)
                {
                    string key = LocalizationManager.GetTranslation("Tutorial/BASIC_POWER_WARNING");
                    // Poniendo un mensaje en pantalla para indicar que toquen.
                    if (!String.IsNullOrEmpty(key))
                        OnInputWarning(key, 4);
                    else
                        OnInputWarning("EXIT POWER BEFORE YOU FALL", 4);
                }
            }
        }

        /// <summary>
        /// Any hold input disarms tap upkeep. A count of 2 or more poses an unposed sequence.
        /// Otherwise an existing pose is dropped, a count of 1 holds an unpaused sequence, and a
        /// count of 0 releases the hold.
        /// </summary>
        void ProcessHold(Vector2 v)
        {
            if (changingCategory)
            {
                Debug.LogWarning("Skip hold because in category change.");
                return;
            }

            performTapUpkeep = false;

            if (holdCount >= 2 && CurrentSequence.isPosed == false)
            {
                SendPoseCommand(true);
            }
            else
            {
                if (CurrentSequence.isPosed)
                {
                    SendPoseCommand(false);
                }

                if (holdCount == 1 && CurrentSequence.isPaused == false)
                {
                    SendHoldCommand(true);
                }

                if (holdCount == 0)
                {
                    SendHoldCommand(false);
                }
            }
        }

        /// <summary>
        /// Handles only TOPROCK and DOWNROCK. For any other category the move stays null and
        /// nothing is sent. The flag set here blocks DirectCommand and ProcessHold until the change
        /// finishes.
        /// </summary>
        void CategoryChange(MoveCategory cat)
        {
            Sequence newMove = null;
            if (cat == MoveCategory.TOPROCK)
            {
                // Prefers the target category's version of the last tap command, falling back to
                // the category default.
                if (lastTapControlType != ControlType.NONE)
                {
                    newMove = MoveListUtil.FindMoveFromControlType(character.controlMap, lastTapControlType, MoveCategory.TOPROCK);
                }

                if (newMove == null)
                {
                    newMove = controlMap.defaultTopRock;
                }
            }
            else if (cat == MoveCategory.DOWNROCK)
            {
                if (lastTapControlType != ControlType.NONE)
                {
                    newMove = MoveListUtil.FindMoveFromControlType(character.controlMap, lastTapControlType, MoveCategory.DOWNROCK);
                }

                if (newMove == null)
                {
                    newMove = controlMap.defaultDownRock;
                }
            }

            if (newMove != null)
            {
                changingCategory = true;
                SendMoveCommand(newMove, lastTapControlType);
            }
        }

        /// <summary>
        /// Sends the stored move once and clears it. With none stored, it sends default top rock.
        /// </summary>
        void OnFoundMojo()
        {
            if (moveAfterMojoFound)
            {
                SendMoveCommand(moveAfterMojoFound, ControlType.UNKNOWN);
                moveAfterMojoFound = null;
            }
            else
            {
                SendMoveCommand(controlMap.defaultTopRock, ControlType.UNKNOWN);
            }
        }
    }
}
