/*
 * Drives one dancing character as a MonoBehaviour. It loads a character config and swaps a single
 * CommandController component in and out. It routes commands through EvaluateCommand into the
 * AnimationController, and turns that controller's sequence callbacks and the global metronome's
 * ticks into many events for feedback, scoring and UI. Awake must run before Initialize, because
 * Initialize uses the AnimationController that Awake adds. LoadStatistics must run before the burn
 * methods, because they write to the stats object it creates. Stamina is drained on a fixed time
 * grid in LateUpdate. Mojo, from 0 to 4, is refilled by accepted input and sequence events and
 * decays on beats without input.
 */
namespace com.galrarex
{
    using System;
    using UnityEngine;
    using DG.Tweening;
    using HoloPlaymaker;
    using com.galrarex.rumble;

    public class Character : MonoBehaviour
    {
        /// <summary>
        /// Every event starts with an empty delegate, so handlers and Raise methods invoke them
        /// with no null check. This static one carries the new controller from LoadController, or
        /// null from UnloadController, and the first argument tells subscribers which character
        /// changed.
        /// </summary>
        public static event Action<Character, CommandController> ControllerChanged = delegate { };
        public event Action OnUpkeepFailure = delegate { };
        public event Action<float> OnUpdateStamina = delegate { };
        public event Action StaminaDepleted = delegate { };
        public event Action<Character> OnFall = delegate { };
        public event Action<Character> OnRecover = delegate { };
        public event Action OnReverseDirection = delegate { };
        public event Action<SequenceRenderer.PausedType> OnHoldOrPose = delegate { };
        public event Action OnHop = delegate { };
        public event Action<bool> OnStrobe = delegate { };
        public event Action<float> OnTiltChanged = delegate { };
        public event Action<string> OnCharacterMessage = delegate { };
        public event Action<ChorusScoreType> OnChorusHit = delegate { };
        public event Action<int> OnMojoUpdate = delegate { };
        public event Action<Sequence> OnSidelineTaunt = delegate { };
        public event Action<float> OnShieldCharging = delegate { };
        public event Action OnShieldCharged = delegate { };
        public event Action OnBurnSuccess = delegate { };
        public event Action OnBurnFailure = delegate { };
        public event Action OnBurnAvoided = delegate { };
        public event Action OnBurnBlocked = delegate { };
        public event Action OnBurnHit = delegate { };
        public event Action OnResetToIdle = delegate { };
                
        /// <summary>
        /// Raised only by RaiseChorusFinished, which passes its arguments through unchanged.
        /// </summary>
        public delegate void OnChorusFinishedDelegate(int chorusNumber, float grade, int hitCount, int errorCount, int numTargets);
        public event OnChorusFinishedDelegate OnChorusFinished = delegate { };
        public static event Action<float> OnComboDecrement = delegate { };

        /// <summary>
        /// Raised when a transition into a scorable move starts, with that next move and the
        /// transition length in seconds. OnScoreableMovePerformed follows once the scorable
        /// sequence itself becomes current.
        /// </summary>
        public event Action<Sequence, float> OnScoreableMoveTriggered = delegate { };
        public event Action<Sequence> OnScoreableMovePerformed = delegate { };
        /// <summary>
        /// Static twins of the two events above that omit the character; they are raised at the
        /// same points.
        /// </summary>
        public static event Action<float> OnMoveTriggered = delegate { };
        public static event Action OnMovePerformed = delegate { };

        public const float SCORE_TICK = 1f;
        public const float STAMINA_TICK = 0.5f;
        /// <summary>
        /// OnIdChanged loads the config for this id, and Initialize overwrites it with the id of
        /// the config it receives.
        /// </summary>
        public CharacterId id;

        [Header("Character Setup Properties")]
        public CharacterActivity initialState = CharacterActivity.IDLE;
        public bool powerUpkeepEnabled = true;
        public bool freezeUpkeepEnabled = true;
        /// <summary>
        /// When false, EvaluateCommand drops any command whose sequence is in the FALL
        /// sub-category.
        /// </summary>
        public bool fallingEnabled = true;
        public bool showWarnings = true;
        /// <summary>
        /// Component type that LoadBaseController adds; Initialize and Reset both load it.
        /// </summary>
        public Type baseController = typeof(CommandController);

        [Header("Character Components")]
        public GameObject characterSpriteContainer;
        public SpriteRenderer colorSprite;
        public SpriteRenderer shadowSprite;
        public BattleIcons battleIcons;
        public GameObject objectSpawnLocation;
        public GameObject groundSpawnLocation;
        public CharacterFeedbackDonut feedbackDonut;
        public CharacterInputFeedback inputFeedback;
        public CharacterInputMetronome inputMetronome;
        public RhythmicSpriteAnimator shieldAnimator;
        public CharacterVFX vfx;
        public CharacterSFX sfx;
        public StrobeEffect strobeEffect;
        public AcceptedInputFeedback acceptedInputFeedback;

        public bool opponent = false;
        /// <summary>
        /// Gates the drain in UpdateStamina; Reset turns it off.
        /// </summary>
        public bool drainStamina = false;
        /// <summary>
        /// Enables the tutorial-sequence and FREEZE/POWER checks in EvaluateCommand.
        /// </summary>
        public bool evaluateCommands = false;
        public bool startPaused = false;
        /// <summary>
        /// When true, EvaluateCommand ignores every command.
        /// </summary>
        public bool muteInput = false;
        public bool tapUpkeepEnabled = false;
        /// <summary>
        /// ActivateShield does nothing while this is false.
        /// </summary>
        public bool allowShield = false;

        [Header("Character Runtime Properties")]
        public PlayerId pid;
        /// <summary>
        /// The controller currently loaded by LoadController, which keeps at most one
        /// CommandController on this object.
        /// </summary>
        public CommandController commandController;
        public MoveList moveList { get; set; }
        public ControlMap controlMap { get; set; }
        public bool isStrobing { get; set; }
        public ScoringController scoring { get; set; }
        public ComboController ComboController { get; private set; }
        public StatisticsConfig stats;                                       
        /// <summary>
        /// Assigned here by HandleOnSequenceChanged. OnBeat, Hop, RecoverFromFall and
        /// HandleOnCommandExecuted read it without a null check, so a sequence must have become
        /// current first.
        /// </summary>
        public Sequence currentSequence;
        /// <summary>
        /// Stored by JumpinOnBeat and sent by StartMove on the next metronome tick.
        /// </summary>
        public Sequence startingMove;
        /// <summary>
        /// Last isReversed value seen, so OnReverseDirection fires only when the direction actually
        /// changes.
        /// </summary>
        private bool reversed;
        public int Burns;

        /// <summary>
        /// Seconds between stamina updates. Awake sets it to 5/60, about 0.083 s, which gives
        /// roughly 12 updates per second.
        /// </summary>
        private float staminaInterval;
        private float timeOfLastStaminaInterval;
        private float stamina;
        /// <summary>
        /// Kept between 0 and 4 by AddMojo and OnBeat.
        /// </summary>
        private int mojo;
        /// <summary>
        /// Set by accepted input during a beat and cleared at the end of each OnBeat, so it tells
        /// OnBeat whether the beat just ending had input.
        /// </summary>
        private bool inputOnBeat;
        private Vector3 startingPosition;
        /// <summary>
        /// Local position of the sprite container captured in Awake; Hop bounces from it and
        /// returns to it.
        /// </summary>
        private Vector3 spriteGroundPosition;
        public Type danceController; // used for loading default dance target controller
        public Type sidelineController; // used for loading default sideline controller

        [Header("Debug Variables")]
        public int positionIndex;
        /// <summary>
        /// True between the end of an active shield and the end of its cooldown; ActivateShield
        /// refuses to start a shield meanwhile.
        /// </summary>
        private bool shieldIsCooling;

        /// <summary>
        /// Clamped to the range from 0 to MaxStamina. With a MaxStamina of 100, assigning -3 stores
        /// 0, assigning 120 stores 100, and assigning 40 stores 40.
        /// </summary>
        public float Stamina
        {
            get { return stamina; }
            set
            {
                if (value < 0f)
                {
                    stamina = 0f;
                }
                else if (value > GameData.Get.MaxStamina)
                {
                    stamina = GameData.Get.MaxStamina;
                }
                else
                {
                    stamina = value;
                }
            }
        }

        public Vector3 battlePosition { get; set; }
        public Vector3 StartingPosition
        {
            get { return startingPosition; }
            // Moves the transform as well as storing the value, so setting this places the
            // character immediately.
            set
            {
                transform.localPosition = value;
                startingPosition = value;
            }
        }

        /// <summary>
        /// Name of the scorable move whose transition last fired feedback. It stops a repeated
        /// transition into the same move from replaying it. Falls and upkeep failures clear it, so
        /// the next transition into that move fires again.
        /// </summary>
        private string lastMoveTriggered = string.Empty;

        /// <summary>
        /// When set and evaluateCommands is on, a command carrying any other sequence is rejected.
        /// </summary>
        public Sequence tutorialSequenceExpected { get; set; }
        public bool underPressure { get; set; }
        public bool shieldActive { get; set; }
        public CharacterConfig config { get; set; }
        public AnimationController animationController { get; set; }
        public CharacterActivity state { get; set; }
        public int positionOrigin { get; set; }
        public int positionReturn { get; set; }

        #region unity methods

        /// <summary>
        /// Adds the helper components at runtime. The scoring and combo controllers start disabled
        /// and are only prepared later by LoadStatistics and Initialize.
        /// </summary>
        void Awake()
        {
            timeOfLastStaminaInterval = 0;
            staminaInterval = 5f / 60f;

            // Initialize, OnIdChanged's play path and OnDestroy all use this component, so it must
            // exist before any of them runs.
            animationController = gameObject.AddComponent<AnimationController>();
            animationController.SetRendererSprites(colorSprite, shadowSprite);
            spriteGroundPosition = characterSpriteContainer.transform.localPosition;
            danceController = typeof(DanceController);
            sidelineController = typeof(SidelineController);
            scoring = gameObject.AddComponent<ScoringController>();
            scoring.enabled = false;
            ComboController = gameObject.AddComponent<ComboController>();
            ComboController.enabled = false;

            // A metronome left inactive in the scene is destroyed. Later checks such as "if
            // (inputMetronome)" use Unity's destroyed-object test and so skip it.
            if (!inputMetronome.gameObject.activeSelf)
            {
                Destroy(inputMetronome.gameObject);
            }

            acceptedInputFeedback.Initialize(this);
            strobeEffect.gameObject.SetActive(true);
        }

        void OnEnable()
        {
            // Subscription is tied to enable and disable, so a disabled character ignores accepted
            // input.
            InputBase.OnAcceptedInput += OnAcceptedInput;
        }

        void OnDisable()
        {
            InputBase.OnAcceptedInput -= OnAcceptedInput;
        }

        void Start()
        {
            // Overrides any state set by a controller load that ran between Awake and Start.
            state = initialState;
            if (inputMetronome)
            {
                inputMetronome.gameObject.SetActive(false);
            }
        }

        public static Character FindCurrentCharacter()
        {
            GameObject go = GameObject.FindGameObjectWithTag("Player");
            // Returns null when no object carries the tag or when the tagged object has no
            // Character.
            return go ? go.GetComponent<Character>() : null;
        }

        public static Character FindOpponentCharacter()
        {
            GameObject go = GameObject.FindGameObjectWithTag("Opponent");
            return go ? go.GetComponent<Character>() : null;
        }

        void LateUpdate()
        {
            // Fires at most once per frame. The overshoot is carried forward so updates stay on a
            // fixed grid. With an interval of 0.083, a last tick at 1.0 and a frame at 1.1,
            // timeDiff is 0.017 and the last tick becomes 1.083. After a long gap the code catches
            // up one interval per frame, which is why Initialize restarts the timer at the current
            // time.
            if (Time.time >= timeOfLastStaminaInterval + staminaInterval)
            {
                UpdateStamina();
                float timeDiff = Time.time - (timeOfLastStaminaInterval + staminaInterval);
                timeOfLastStaminaInterval = Time.time - timeDiff;
            }
        }

        void OnDestroy()
        {
            // Removes every subscription made in Initialize and JumpinOnBeat. The metronome is
            // only touched if the GlobalSystem singleton still exists during teardown.
            UnloadController(commandController);
            animationController.OnSequenceChanged -= HandleOnSequenceChanged;
            animationController.OnSequenceReversed -= HandleOnSequenceReversed;
            animationController.OnCommandExecuted -= HandleOnCommandExecuted;
            animationController.UnRegisterPausedCallback(HandleOnCharacterHold);
            if (Singleton<GlobalSystem>.Instance)
            {
                Singleton<GlobalSystem>.Instance.metronome.OnTick -= OnBeat;
                Singleton<GlobalSystem>.Instance.metronome.OnTick -= StartMove;
            }

            if (config != null)
            {
                config.Dispose();
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// In play mode this performs a full Initialize. Outside play mode it only loads the config
        /// and shows the first standing frame on the first child SpriteRenderer and on the shadow,
        /// so the editor preview updates.
        /// </summary>
        public void OnIdChanged()
        {
            Debug.Log("Character changed to: " + id);
            if (Application.isPlaying)
            {
                Initialize(GameData.Get.GetCharacterConfig(id));
            }
            else
            {
                config = GameData.Get.GetCharacterConfig(id);
                moveList = config.data.moveList;
                controlMap = config.data.controls.controlMap;
                SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
                sr.sprite = controlMap.standing.frames[0].sprite;
                if (shadowSprite != null)
                {
                    shadowSprite.sprite = sr.sprite;
                }
            }
        }

        /// <summary>
        /// Throws for a null config or a config without data. Any previous config is disposed
        /// before the new one is stored.
        /// </summary>
        public void Initialize(CharacterConfig c)
        {
            if (c == null || c.data == null)
            {
                throw c == null
                    ? new UnityException("Character config is null")
                    : new UnityException("The character config is an empty object.");
            }
            if (config != null)
            {
                Debug.Log("Releasing old character" + config.name);
                config.Dispose();
            }

            Debug.Log("<color=green>Initialize Character: </color>" + c.name);

            config = c;

            id = c.id;
            moveList = c.data.moveList;
            controlMap = c.data.controls.controlMap;
            // Restarts the stamina grid at the current time so LateUpdate does not catch up on
            // intervals that passed before initialization.
            timeOfLastStaminaInterval = Time.time;

            animationController.SetMoveList(moveList);
            // These handlers are removed and then added on every call to Initialize, so calling
            // Initialize more than once keeps a single subscription. OnDestroy removes them.
            animationController.OnSequenceChanged -= HandleOnSequenceChanged;
            // These are removed before they are added so that repeated calls to Initialize leave a
            // single subscription.
            animationController.OnSequenceReversed -= HandleOnSequenceReversed;
            animationController.OnCommandExecuted -= HandleOnCommandExecuted;
            animationController.UnRegisterPausedCallback(HandleOnCharacterHold);
            animationController.OnSequenceChanged += HandleOnSequenceChanged;
            animationController.OnSequenceReversed += HandleOnSequenceReversed;
            animationController.OnCommandExecuted += HandleOnCommandExecuted;
            animationController.RegisterPausedCallback(HandleOnCharacterHold);
            animationController.PlaySequence(controlMap.standing, true);

            // Same remove-then-add pattern for the beat handler, so OnBeat runs once per tick.
            Singleton<GlobalSystem>.Instance.metronome.OnTick -= OnBeat;
            Singleton<GlobalSystem>.Instance.metronome.OnTick += OnBeat;

            if (battleIcons != null)
            {
                battleIcons.Initialize(this);
            }

            // Loading the base controller resets state to IDLE before the combo controller is
            // initialized.
            LoadBaseController();
            ComboController.Initialize(this);
        }

        /// <summary>
        /// Creates a fresh StatisticsConfig on each call, so earlier statistics are replaced.
        /// ResetScore then refills stamina and clears Burns.
        /// </summary>
        public void LoadStatistics(string statTemplateFile)
        {
            stats = ScriptableObject.CreateInstance<StatisticsConfig>();
            stats.Init(this);
            stats.Reset();
            scoring.InitializeWithStats(this);
            ResetScore();
        }

        /// <summary>
        /// Walks every descendant of the sprite container, inactive ones included, and moves each
        /// onto the given layer unless it sits on the CharacterShadow layer.
        /// </summary>
        public void SetLayer(LayerMask layer)
        {
            Transform[] components = characterSpriteContainer.GetComponentsInChildren<Transform>(true);
            LayerMask shadowLayer = LayerMask.NameToLayer("CharacterShadow");
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].gameObject.layer != shadowLayer)
                {
                    components[i].gameObject.layer = layer;
                }
            }
        }

        /// <summary>
        /// Each loader sets state before loading and returns null, changing nothing, when its type
        /// field is null.
        /// </summary>
        public CommandController LoadDanceController()
        {
            if (danceController != null)
            {
                state = CharacterActivity.DANCE;
                return LoadController(danceController);
            }
            return null;
        }

        public CommandController LoadSidelineController()
        {
            if (sidelineController != null)
            {
                state = CharacterActivity.IDLE;
                return LoadController(sidelineController);
            }
            return null;
        }

        public CommandController LoadBaseController()
        {
            if (baseController != null)
            {
                state = CharacterActivity.IDLE;
                return LoadController(baseController);
            }
            return null;
        }

        public void UnloadController()
        {
            if (commandController != null)
            {
                UnloadController(commandController);
            }
        }

        /// <summary>
        /// Keeps exactly one controller. If the single existing controller already has type t, it
        /// is reused and initialized if needed, and ControllerChanged is not raised. A controller
        /// of another type is unloaded; several controllers are all unloaded. The new component is
        /// then added, initialized and announced.
        /// </summary>
        public CommandController LoadController(Type t)
        {
            CommandController[] commandControllers = gameObject.GetComponents<CommandController>();
            if (commandControllers.Length == 1 && commandControllers[0] != null)
            {
                if (commandControllers[0].GetType() == t)
                {
                    Debug.LogWarning("Controller " + t.Name + " is already loaded.");
                    if (!commandControllers[0].initialized)
                    {
                        commandControllers[0].Initialize(this);
                    }
                    commandController = commandControllers[0];
                    return commandController;
                }
                UnloadController(commandControllers[0]);
            }
            else if (commandControllers.Length > 1)
            {
                Debug.LogWarning("Too many controllers! Remove all.");
                foreach (var controller in commandControllers)
                {
                    UnloadController(controller);
                }
            }

            // t must be a CommandController type; otherwise the cast yields null and the
            // Initialize call below fails.
            commandController = gameObject.AddComponent(t) as CommandController;
            commandController.Initialize(this);
            ControllerChanged(this, commandController);
            Debug.Log("Controller loaded: " + commandController.GetType());
            return commandController;
        }

        /// <summary>
        /// Raises ControllerChanged with null but leaves the commandController field as it was.
        /// </summary>
        private void UnloadController(CommandController c)
        {
            Destroy(c);
            ControllerChanged(this, null);
        }

        /// <summary>
        /// Order matters. Muted input is dropped first. A FALL command starts fall recovery and
        /// then continues to be queued. Rule checks run only when evaluateCommands is on. Finally
        /// the command either runs immediately or is queued.
        /// </summary>
        public void EvaluateCommand(Command c)
        {
            if (muteInput)
                return;

            if (c.sequence != null)
            {
                if (c.sequence.subCategory == SubCategory.FALL)
                {
                    if (!fallingEnabled)
                    {
                        Debug.LogWarning("Falling disabled for character");
                        return;
                    }
                    // Schedules the return to standing; the fall command itself still goes on
                    // below.
                    RecoverFromFall();
                }
            }

            if (evaluateCommands)
            {
                try
                {
                    if (c.sequence != null && tutorialSequenceExpected != null && c.sequence != tutorialSequenceExpected)
                    {
                        // Each rejection throws so the single catch below reports it through
                        // ThrowCommandFailed and stops the command.
                        throw new InvalidOperationException();
                    }

                    if (state != CharacterActivity.SPOTLIGHT && state != CharacterActivity.BONUS)
                    {
                        // Outside SPOTLIGHT and BONUS, FREEZE and POWER are refused whether they
                        // come from the sequence's category or from the command's own category.
                        if (((c.sequence != null) && (c.sequence.category == MoveCategory.FREEZE || c.sequence.category == MoveCategory.POWER)) || (c.category == MoveCategory.FREEZE || c.category == MoveCategory.POWER))
                        {
                            throw new InvalidOperationException();
                        }
                    }
                }
                catch
                {
                    string seqName = c.sequence == null ? string.Empty : c.sequence.name;
                    animationController.ThrowCommandFailed(c, c.type + " command not allowed right now " + seqName);
                    return;
                }
            }

            if (c.immediate)
            {
                animationController.ExecuteCommand(c);
            }
            else
            {
                animationController.QueueCommand(c);
            }
        }

        /// <summary>
        /// Runs once: it unsubscribes itself before sending the jump-in interrupt toward
        /// startingMove.
        /// </summary>
        private void StartMove(Metronome m)
        {
            Singleton<GlobalSystem>.Instance.metronome.OnTick -= StartMove;
            commandController.SendInterruptCommand(controlMap.jumpin, startingMove);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Handles two cases. Entering a scorable move fills mojo and raises the performed events.
        /// Entering a transition whose next move is scorable plays the feedback donut, stops
        /// effects and rumbles, and raises the triggered events once per target move.
        /// </summary>
        private void HandleOnSequenceChanged(Sequence s)
        {
            currentSequence = s;
            
            if (MoveListUtil.IsScorableSequence(s))
            {
                AddMojo(true);
                Debug.Log("Move is scorable. " + s.name);
                OnMovePerformed();
                OnScoreableMovePerformed(s);
            }
            else if (s.type == SequenceType.TRANSITION 
                && MoveListUtil.IsScorableSequence(s.next) 
                && lastMoveTriggered != s.next.name)
            {
                lastMoveTriggered = s.next.name;
                if (feedbackDonut && feedbackDonut.isActiveAndEnabled)
                    feedbackDonut.PlayIntro();
                // The transition's length in seconds is its frame count divided by its frame rate.
                // For example, 12 frames at 24 fps gives 0.5 s, which feeds PlaySizzle and the
                // triggered events; anything over 1 s is also logged as a warning.
                float numFrames = s.frames.Count;
                float framerate = s.frameRate;
                float duration = numFrames / framerate;
                if (feedbackDonut && feedbackDonut.isActiveAndEnabled)
                    feedbackDonut.PlaySizzle(duration);
                vfx.StopVFX();
                Debug.Log("New Transition to Scoreable Move! '" + s.name + "'. s.next=" + s.next.name + " TransitionFrames=" + s.frames.Count + ", framerate=" + s.frameRate + ", duration=" + duration);
                if (duration > 1f)
                {
                    Debug.LogWarning("Long: " + s.name + " to " + s.next.name + "\nframes=" + s.frames.Count + ", framerate=" + s.frameRate + ", duration=" + duration);
                }
                RumbleManager.Get.Play((int)pid, RumbleTrigger.CharacterInputAccepted);
                OnMoveTriggered(duration);
                OnScoreableMoveTriggered(s.next, duration);
            }
        }

        /// <summary>
        /// Any reversal callback fills mojo; the direction event fires only on an actual change.
        /// </summary>
        private void HandleOnSequenceReversed(Sequence s)
        {
            AddMojo(true);
            if (reversed != s.isReversed)
            {
                reversed = s.isReversed;
                OnReverseDirection();
            }
        }

        /// <summary>
        /// Posed takes precedence over paused; a sequence that is neither is reported as PLAYING.
        /// </summary>
        private void HandleOnCharacterHold(Sequence s)
        {
            AddMojo(true);
            if (s.isPosed)
            {
                OnHoldOrPose(SequenceRenderer.PausedType.POSING);
            }
            else if (s.isPaused)
            {
                OnHoldOrPose(SequenceRenderer.PausedType.HOLDING);
            }
            else
            {
                OnHoldOrPose(SequenceRenderer.PausedType.PLAYING);
            }
        }

        private void HandleOnCommandExecuted(Command c)
        {
            if (c.type == CommandType.INTERRUPT)
                return;
            if (c.sequence == null)
                return;
            if (c.sequence.name == currentSequence.name)
                return;
            if (!c.sequence.loop)
                return;
        }

        #endregion

        #region private methods

        /// <summary>
        /// OnFall is raised unless the current move is DOWNROCK. After FallRecoveryTime the
        /// character is sent to standing and OnRecover is raised, but only if a FALL sequence is
        /// still playing then. If another move took over, the callback does nothing.
        /// </summary>
        private void RecoverFromFall()
        {
            if (currentSequence.category != MoveCategory.DOWNROCK)
            {
                OnFall(this);
            }
            // Cleared so that transition feedback fires again after the fall, even for the same
            // target move.
            lastMoveTriggered = string.Empty;
            RumbleManager.Get.Play((int)pid, RumbleTrigger.CharacterFall);
            vfx.StopVFX();
            Waiters.Wait(GameData.Get.FallRecoveryTime).Then(delegate
            {
                if (currentSequence.subCategory == SubCategory.FALL)
                {
                    commandController.SendInterruptCommand(controlMap.standing, null);
                    OnRecover(this);
                }
            });
        }

        /// <summary>
        /// Mojo decays by one per beat only while a scorable, non-special, unpaused POSE or
        /// DOWNROCK move plays and no input arrived that beat. For example, holding such a move
        /// from 4 with no input gives 3, 2, 1 and then 0, where it stays.
        /// </summary>
        private void OnBeat(Metronome m)
        {
            if (MoveListUtil.IsScorableSequence(currentSequence) && (currentSequence.special == false) && ((currentSequence.category == MoveCategory.POSE) || (currentSequence.category == MoveCategory.DOWNROCK)))
            {
                if (!currentSequence.isPaused && !inputOnBeat)
                {
                    if (mojo > 0)
                    {
                        mojo--;
                    }
                }
            }

            // Raised every beat even when mojo did not change; inputOnBeat is cleared afterwards
            // so the next beat starts without input.
            OnMojoUpdate(mojo);
            inputOnBeat = false;
        }

        private void OnAcceptedInput(PressedButton button, int cid)
        {
            // Input counts when the controller id matches pid. A character with pid PLAYER_1 also
            // accepts controller id 1.
            if ((int)pid != cid)
            {
                if ((pid != PlayerId.PLAYER_1) || (cid != 1))
                {
                    return;
                }
            }
            
            // With XYHolds on, only A or B counts; otherwise any of A, B, X or Y counts.
            if (GameData.Get.buttonPatternConfig.XYHolds)
            {
                if ((button & PressedButton.A) == 0 && (button & PressedButton.B) == 0)
                {
                    return;
                }
            }
            else
            {
                if ((button & PressedButton.A) == 0 && (button & PressedButton.B) == 0 && (button & PressedButton.X) == 0 && (button & PressedButton.Y) == 0)
                {
                    return;
                }
            }

            // Any counted input refills mojo to the maximum of 4 and marks this beat as having had
            // input.
            AddMojo(true);

            if (inputOnBeat == false)
            {
                inputOnBeat = true;
            }
        }

        /// <summary>
        /// Reads config.name, so Initialize must have run. The method stops stamina drain, the
        /// shield and score keeping, resets the score, reloads the base controller and interrupts
        /// to standing.
        /// </summary>
        public void Reset()
        {
            Debug.Log("RESET CHARACTER (" + config.name + ", opponent?=" + opponent);
            state = CharacterActivity.IDLE;

            drainStamina = false;
            shieldActive = false;
            scoring.keepingScore = false;

            ResetScore();

            LoadBaseController();
            if (commandController != null)
            {
                commandController.SendInterruptCommand(controlMap.standing, null);
            }
        }

        /// <summary>
        /// The move starts on the next metronome tick through StartMove, and the input metronome is
        /// shown until ExitStage hides it.
        /// </summary>
        public void JumpinOnBeat(Sequence nextMove)
        {
            Debug.Log("Starting on next beat with move: " + nextMove);
            vfx.StopVFX();
            startingMove = nextMove;            
            if (Singleton<GlobalSystem>.Instance.metronome != null)
            {
                Singleton<GlobalSystem>.Instance.metronome.OnTick += StartMove;
            }

            if (inputMetronome)
            {
                inputMetronome.gameObject.SetActive(true);
            }
        }

        public void ExitStage()
        {
            vfx.StopVFX();
            // A tilt of 0 straightens the sprite and raises OnTiltChanged with 0.5.
            SetTilt(0f);

            if (inputMetronome)
            {
                inputMetronome.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Negates the x scale of the root, the input feedback and, if it still exists, the input
        /// metronome; calling it twice restores the original facing.
        /// </summary>
        public void FlipCharacter()
        {
            transform.localScale = new Vector3(transform.localScale.x * -1f, transform.localScale.y, transform.localScale.z);
            inputFeedback.transform.localScale = new Vector3(inputFeedback.transform.localScale.x * -1f, inputFeedback.transform.localScale.y, inputFeedback.transform.localScale.z);
            if (inputMetronome != false)
                inputMetronome.transform.localScale = new Vector3(inputMetronome.transform.localScale.x * -1f, inputMetronome.transform.localScale.y, inputMetronome.transform.localScale.z);
        }

        public void Flash(Color c)
        {
            // Ten yoyo loops of 0.1 s each make five round trips to the given color and back,
            // about 1 s in all, then the color is forced back to white.
            colorSprite.DOColor(c, 0.1f).SetEase(Ease.Linear).SetLoops(10, LoopType.Yoyo).OnComplete(delegate
            {
                colorSprite.color = Color.white;
            });
        }

        public void PlaySidelineTaunt(Sequence seq)
        {
            commandController.SendInterruptCommand(seq, null);
            OnSidelineTaunt(seq);
        }

        /// <summary>
        /// Clamps tilt to plus or minus maxTilt, rotates the sprite container by the opposite angle
        /// about z, and reports tilt normalized to 0..1. With maxTilt 10, a tilt of 5 reports 0.75
        /// and a tilt of 25 is clamped to 10 and reports 1. maxTilt must be positive.
        /// </summary>
        public void SetTilt(float tilt, float maxTilt = 10f)
        {
            if (tilt > maxTilt)
            {
                tilt = maxTilt;
            }
            else if (tilt < -maxTilt)
            {
                tilt = -maxTilt;
            }

            characterSpriteContainer.transform.localRotation = Quaternion.Euler(0f, 0f, -tilt);

            OnTiltChanged((tilt + maxTilt) / (2 * maxTilt));
        }

        /// <summary>
        /// Only a scorable FREEZE move hops. The sprite is raised by freezeJumpHeight times
        /// sin(t·π), which is 0 at t = 0 and t = 1, and the follow-up sets the container back to
        /// the ground position.
        /// </summary>
        public void Hop()
        {
            if (MoveListUtil.IsScorableSequence(currentSequence) && (currentSequence.category == MoveCategory.FREEZE))
            {
                float hopDuration = 0.2f;
                float freezeJumpHeight = 0.075f;

                var startPos = spriteGroundPosition;
                Waiters.Interpolate(hopDuration, delegate (float t)
                {
                    characterSpriteContainer.transform.localPosition = new Vector3(startPos.x, startPos.y + freezeJumpHeight * Mathf.Sin(t * Mathf.PI), startPos.z);
                }).Then(() =>
                {
                    characterSpriteContainer.transform.localPosition = startPos;
                });

                OnHop();
            }
        }

        /// <summary>
        /// Stores the flag, switches the visual strobe and notifies listeners, in that order.
        /// </summary>
        public void SetStrobeEffect(bool b)
        {
            isStrobing = b;
            strobeEffect.EnableStrobe(b);
            OnStrobe(b);
        }

        public void RaiseChorusHit(ChorusScoreType t)
        {
            OnChorusHit(t);
        }

        public void RaiseChorusFinished(int chorusNumber, float grade, int hitCount, int errorCount, int numTargets)
        {
            OnChorusFinished(chorusNumber, grade, hitCount, errorCount, numTargets);
        }

        /// <summary>
        /// Clears lastMoveTriggered so the next transition into the same move replays its feedback.
        /// </summary>
        public void RaiseUpkeepFailure()
        {
            OnUpkeepFailure();
            lastMoveTriggered = string.Empty;
        }

        /// <summary>
        /// Each burn method adds 1 to its statistic before raising its event; stats must already
        /// exist from LoadStatistics.
        /// </summary>
        public void RaiseBurnSuccess()
        {
            stats.AddValue(Statistic.StatisticType.BATTLE_BURNS_SUCCEEDED, 1);
            OnBurnSuccess();
        }

        public void RaiseBurnFailure()
        {
            stats.AddValue(Statistic.StatisticType.BATTLE_BURNS_FAILED, 1);
            OnBurnFailure();
        }

        public void RaiseBurnAvoided()
        {
            stats.AddValue(Statistic.StatisticType.BATTLE_BURNS_AVOIDED, 1);
            OnBurnAvoided();
        }

        public void RaiseBurnBlocked()
        {
            stats.AddValue(Statistic.StatisticType.BATTLE_BURNS_BLOCKED, 1);
            OnBurnBlocked();
        }

        public void RaiseBurnHit()
        {
            stats.AddValue(Statistic.StatisticType.BATTLE_BURNS_HIT, 1);
            OnBurnHit();
        }

        public void RaiseResetToIdle()
        {
            OnResetToIdle();
        }

        /// <summary>
        /// Refills stamina to MaxStamina through the clamping setter and clears Burns.
        /// </summary>
        public void ResetScore()
        {
            scoring.Reset();
            Stamina = GameData.Get.MaxStamina;
            Burns = 0;
        }

        /// <summary>
        /// Returns at once when shields are not allowed, a shield is already up or the cooldown is
        /// running.
        /// </summary>
        public void ActivateShield(bool b)
        {
            if (!allowShield || shieldActive || shieldIsCooling)
            {
                return;
            }

            if (b)
            {
                shieldActive = true;
                shieldAnimator.SetDurationInBeats(GameData.Get.shieldDuration);
                shieldAnimator.gameObject.SetActive(true);
                AudioManager.Get.PlaySoundEffect("FK_SFX_A17_BURN_SHIELD", 0f);

                // The shield stays up for shieldDuration beats, converted to time by multiplying
                // with the metronome's TimePerBeat. Then shieldCooldown must pass before
                // OnShieldCharged and the next activation.
                Waiters.Wait(GameData.Get.shieldDuration * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat, gameObject).Then(() =>
                {
                    shieldActive = false;
                    shieldAnimator.gameObject.SetActive(false);

                    shieldIsCooling = true;
                    OnShieldCharging(GameData.Get.shieldCooldown);
                }).ThenWait(GameData.Get.shieldCooldown).Then(() =>
                {
                    shieldIsCooling = false;
                    OnShieldCharged();
                });
            }
            else
            {
                shieldAnimator.gameObject.SetActive(false);
                shieldActive = false;
            }
        }

        /// <summary>
        /// Each tick subtracts StaminaDrainValue. With 100 stamina and a drain of 1, stamina
        /// reaches 0 after 100 ticks, about 8.3 s at the 5/60 interval. StaminaDepleted is raised
        /// on every tick while stamina stays at 0 and drain is on. When not draining, the battle
        /// icon is hidden instead.
        /// </summary>
        void UpdateStamina()
        {
            if (drainStamina)
            {
                Stamina -= GameData.Get.StaminaDrainValue;
                OnUpdateStamina(Stamina);
                if (Stamina <= 0f)
                {
                    StaminaDepleted();
                }
            }
            else if (battleIcons)
            {
                battleIcons.HideBattleIcon();
            }
        }

        /// <summary>
        /// With max set, mojo jumps straight to 4; otherwise it rises by one. At 4 it stays
        /// unchanged. OnMojoUpdate is raised either way.
        /// </summary>
        void AddMojo(bool max = false)
        {
            if (mojo < 4)
            {
                mojo = max ? 4 : mojo + 1;
            }
            OnMojoUpdate(mojo);
        }

        public bool HasMojo()
        {
            return mojo > 0;
        }

        #endregion
    }
}
