/*
 * Routes one character's move events to its on-screen displays: a move-name display chosen by
 * player slot, the combo and bonus displays it initializes, and pooled pop-ups for flavor and
 * flyness bonuses. Initialize sets the character before activating the object so OnEnable can
 * subscribe to character and scoring events, and OnDisable unsubscribes and deactivates every
 * pooled visual. sequenceTriggered records which sequence already has its name on screen, so a
 * later performed event for it doesn't restart the name; falls, upkeep failures, burn hits and
 * re-enabling clear it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    public class MoveDisplay : MonoBehaviour
    {
        public MoveComboDisplay moveComboDisplay;
        public List<MoveNameDisplay> moveNameDisplays;
        public MoveBonusDisplay moveBonusDisplay;
        public Transform flavourBonusLocation;
        public ScoreVisual flynessBonusVisual;
        public ScoreVisual scoreVisualPrefab;
        public BonusVisual bigTextVisualPrefab;
        public BonusVisual flavorBonusPrefab;
        public BonusVisual flynessBonusPrefab;
        public Transform BonusPoolParent;

        [Header("F-metric Icon Refs")]
        public Sprite FlavorIcon;
        public Sprite FireIcon;
        public Sprite FunkIcon;
        public Sprite FlowIcon;
        public Sprite FlynessIcon;

        private Character character;    

        private BonusVisualPooler bigTextVisualPooler;
        private BonusVisualPooler flavorBonusPooler;
        private BonusVisualPooler flynessBonusPooler;

        private int currentNameDisplayIndex = 0;

        private Sequence sequenceTriggered;

        private void Awake()
        {
            // Pools are created in Awake, sized 4, 2 and 8 under BonusPoolParent, before OnEnable
            // or OnDisable can use them.
            bigTextVisualPooler = new BonusVisualPooler(4, bigTextVisualPrefab, BonusPoolParent);
            flavorBonusPooler = new BonusVisualPooler(2, flavorBonusPrefab, BonusPoolParent);
            flynessBonusPooler = new BonusVisualPooler(8, flynessBonusPrefab, BonusPoolParent);
        }

        private void OnEnable()
        {
            sequenceTriggered = null;
            if (character)
            {            
                character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
                character.OnScoreableMovePerformed += OnScoreableMovePerformed;
                character.scoring.OnFlavorBonus += OnFlavorBonus;
                character.scoring.OnFlyBonus += OnScoreFlynessBonus;
                character.OnUpkeepFailure += OnUpkeepFailure;
                character.OnFall += OnFall;
                character.OnResetToIdle += OnResetToIdle;
                character.OnBurnHit += OnBurnHit;
            }
        }



        private void OnDisable()
        {
            if (character)
            {            
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                character.OnScoreableMovePerformed -= OnScoreableMovePerformed;
                character.scoring.OnFlavorBonus -= OnFlavorBonus;
                character.scoring.OnFlyBonus -= OnScoreFlynessBonus;
                character.OnUpkeepFailure -= OnUpkeepFailure;
                character.OnFall -= OnFall;
                character.OnResetToIdle -= OnResetToIdle;
                character.OnBurnHit -= OnBurnHit;
            }
            bigTextVisualPooler.DeactivateAll();
            flynessBonusPooler.DeactivateAll();
            flavorBonusPooler.DeactivateAll();
        }

        public void Initialize(Character c)
        {
            character = c;
            // Player 2 uses the second name display when one exists, and every other case,
            // including a single-entry list, uses index 0; only the chosen display is initialized.
            currentNameDisplayIndex = (c.pid == PlayerId.P2 && moveNameDisplays.Count > 1) ? 1 : 0;
            moveNameDisplays[currentNameDisplayIndex].Initialize(character);
            moveComboDisplay.Initialize(character);
            moveBonusDisplay.Initialize(character);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns null for any score type without a case.
        /// </summary>
        public Sprite GetIconForScoreType(ScoreType scoreType)
        {
            Sprite icon = null;
            switch (scoreType)
            {
                case ScoreType.FLAVOR:
                    icon = FlavorIcon;
                    break;
                case ScoreType.FIRE:
                    icon = FireIcon;
                    break;
                case ScoreType.FLOW:
                    icon = FlowIcon;
                    break;
                case ScoreType.FUNK:
                    icon = FunkIcon;
                    break;
                case ScoreType.FLYNESS:
                    icon = FlynessIcon;
                    break;
                default:
                    break;
            }
            return icon;
        }

        private void DestroyScoreVisual(ScoreVisual vis, ScoreVisualObjectPooler pool)
        {
            // Hides the visual and returns one slot to the given pool; a null visual is skipped.
            if (vis != null)
            {
                vis.gameObject.SetActive(false);
                vis = null;
                pool.ReleaseObject();
            }
        } 

        private void OnScoreableMoveTriggered(Sequence seq,float duration)
        {
            MoveNameDisplay currentDisplay = moveNameDisplays[currentNameDisplayIndex];       
            currentDisplay.StopNameDisplay();
            // The current name is always stopped, but a new one starts only for a sequence with no
            // next link, and only that sequence is recorded.
            if (seq.next == null)
            {
                sequenceTriggered = seq;
                MoveNameDisplay md = moveNameDisplays[currentNameDisplayIndex];
                md.StartNameDisplay(seq, duration);
            }
        }

        private void OnScoreableMovePerformed(Sequence seq)
        {
            MoveNameDisplay currentDisplay = moveNameDisplays[currentNameDisplayIndex];
            // Starts the name with duration 0 only if the triggered handler did not already show
            // this sequence, e.g. when the triggered sequence had a next link.
            if(sequenceTriggered != seq)
            {
                currentDisplay.StopNameDisplay();
                sequenceTriggered = seq;
                MoveNameDisplay md = moveNameDisplays[currentNameDisplayIndex];
                md.StartNameDisplay(seq,0);
            }
        }

        private void OnUpkeepFailure()
        {
            Debug.Log("MoveDisplay-Upkeep failure");
            sequenceTriggered = null;
            moveNameDisplays[currentNameDisplayIndex].StopNameDisplay();
        }

        private void OnFall(Character c)
        {
            Debug.Log("MoveDisplay-Fall Detected.");
            sequenceTriggered = null;
            moveNameDisplays[currentNameDisplayIndex].StopNameDisplay();
        }

        private void OnScoreFlynessBonus(float value)
        {        
            // The flyness prefab must be a FlynessBonusVisual, because as yields null for any
            // other type and the next line would then throw.
            FlynessBonusVisual visual = flynessBonusPooler.GetObject() as FlynessBonusVisual;
            // A value of zero or less leaves the label empty, which makes the visual keep its text
            // and icons hidden.
            visual.scoreLabel.text = value > 0 ? "+" + value : string.Empty;
            visual.moveCategory = character.currentSequence.category;
            // Each pop-up lasts 1.5 beats and releases its pool slot from the completion callback.
            visual.Show(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 1.5f, () =>
            {
                flynessBonusPooler.ReleaseObject();
            });
        }

            

        private void OnFlavorBonus(float value, int count)
        {
            // Clears any earlier flavor pop-up first, so only one is on screen at a time.
            flavorBonusPooler.DeactivateAll();
            FlavorBonusVisual visual = flavorBonusPooler.GetObject() as FlavorBonusVisual;
            visual.position = flavourBonusLocation.GetComponent<RectTransform>().anchoredPosition;
            // Tilts by 3 to 8 degrees in a random direction, e.g. -5.2 or 7.1.
            visual.rotation = UnityEngine.Random.Range(3f, 8f) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
            // Shows the count after a smaller #, e.g. count 3 gives "#3" with the # at 70% size.
            visual.counterLabel.text = "<size=70%>#<size=100%>" + count;
            visual.scoreLabel.text = "+" + value;
            visual.Show(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 3, () =>
            {
                flavorBonusPooler.ReleaseObject();
            });

        }

        private void OnResetToIdle()
        {
            Debug.Log("MoveDisplay-Reset character to idle");
            moveNameDisplays[currentNameDisplayIndex].Hide(true);
        }

        private void OnBurnHit()
        {
            Debug.Log("MoveDisplay-Burn hit");
            // A burn hit clears sequenceTriggered as a fall does, while a reset to idle keeps it
            // and passes true to Hide instead of false.
            sequenceTriggered = null;
            moveNameDisplays[currentNameDisplayIndex].Hide(false);
        }
    }
}
