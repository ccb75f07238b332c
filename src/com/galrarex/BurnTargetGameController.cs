/*
 * Runs a tap-target mini-game on a UI canvas. When the watched opponent's base score crosses each
 * multiple of scoreMilestone, one or more BurnTarget objects fly out from the opponent's spawn
 * point, and hitting one raises OnHit with its hit points. Initialize, inherited from
 * CommandController, triggers OnReady. OnReady loads the prefab and finds the foreground camera.
 * When this controller's character is flagged as the opponent, it also starts a coroutine that
 * hits the queued targets itself. RegisterOpponent then picks which opponent event drives
 * spawning, and OnDisable undoes the subscriptions, stops the coroutine and destroys the targets
 * still queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    /// <summary>
    /// Mini-game for which objects spawn on the user's window for user to touch
    /// </summary>
    [Obsolete("Minigame no longer active, using taps and meter instead.")]
    public class BurnTargetGameController : CommandController
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised with no subscribers.
        /// </summary>
        public event Action<float> OnHit = (f) => { };

        public Canvas targetCanvas;
        public float timeout = 1;
        public float scoreMilestone = 500;
        public float increaseMilestone = 2500;
        private bool spawnByScore = true;
        private float lastSpawnValue = 0;
        private int spawnCount = 1;
        private int spawnMax = 3;
        private float scalefactor = 1f;

        Character opponent;
        Queue<BurnTarget> targets;
        BurnTarget burnTargetPrefab;
        Camera characterCamera;

        Coroutine opponentScript;
        string prevSequenceName;

        protected override void OnReady() {
            targets = new Queue<BurnTarget>();
            burnTargetPrefab = CachingResources.Load<BurnTarget>("Prefabs/BurnTarget");
            characterCamera = Camera.main.GetComponent<BattleCamera>().fgCamera;

            // Screen height in inches; a screen under 4 inches tall gets 0.66. Example: 1080 px at
            // 400 dpi is 2.7 in, so the factor is 0.66. A dpi of 0 divides to infinity in float
            // math and keeps the factor at 1.
            scalefactor = Screen.height / Screen.dpi < 4 ? 0.66f : 1f;
            Debug.Log("Burn target game scale factor: " + scalefactor + " (height=" + (Screen.height / Screen.dpi) + "in, thresh=4in)");

            // Only an opponent-side controller hits its own targets; the player's targets are left
            // to be touched.
            if (character.opponent) {
                opponentScript = StartCoroutine(OpponentScript());
            }
        }
        
        void OnDisable() {
            if (opponentScript != null) {
                StopCoroutine(opponentScript);
            }

            // Removing a handler that was never added does nothing, so both events are detached
            // whichever one RegisterOpponent chose.
            if (opponent != null) {
                opponent.animationController.OnSequenceChanged -= OnOpponentSequenceChange;
                opponent.scoring.OnUpdatedBaseScore -= OnUpdatedBaseScore;
            }

            foreach (var t in targets) {
                if (t != null) {
                    GameObject.Destroy(t.gameObject);
                }
            }
            targets = null;
        }

        void Update() {
        }

        public void RegisterOpponent(Character c) {
            opponent = c;
            if (spawnByScore) {
                // Restarts milestone counting so the first milestone crossed after registering
                // spawns targets.
                lastSpawnValue = 0;
                opponent.scoring.OnUpdatedBaseScore += OnUpdatedBaseScore;
            } else {
                opponent.animationController.OnSequenceChanged += OnOpponentSequenceChange;
            }
        }
        
        void OnOpponentSequenceChange(Sequence s) {
            // Ignores a repeat of the last accepted sequence, looping sequences that chain to a
            // next one, transitions, and sequences with no display name.
            if(prevSequenceName == s.name)
                return;
            
            if (s.next != null && s.loop)
            	return;
            	
            if (s.type == SequenceType.TRANSITION)
				return;
				
			if (String.IsNullOrEmpty(s.displayName)) {
				return;
			}

            prevSequenceName = s.name;
                
            int count = 0;
            if (count > spawnMax) {
                count = spawnMax;
            }
            for (int i = 0; i < count; i++) {
                SpawnBurnTarget();
            }
        }

        void OnUpdatedBaseScore(float baseScore) {
            // Counts whole milestones reached; targets spawn once per new value. Example with
            // scoreMilestone 500 and increaseMilestone 2500: a score of 1200 gives 2, so if the
            // last value was 1 targets spawn, and spawnCount stays at 1200/2500+1 = 1. At 5100 the
            // value is 10 and spawnCount rises to 3.
            int value = (int) (baseScore / scoreMilestone);
            
            if(value <= lastSpawnValue)
                return;
            
            lastSpawnValue = value;
                
            // spawnCount only ever grows, and growth is checked only while it is below spawnMax.
            if (spawnCount < spawnMax) {

                int newSpawnCount = (int) (baseScore / increaseMilestone) + 1;
                if (newSpawnCount > spawnCount) {
                    spawnCount = newSpawnCount;
                }
            }
            for (int i = 0; i < spawnCount; i++) {
                SpawnBurnTarget();
            }
        }

        void SpawnBurnTarget() {
            BurnTarget newTarget = GameObject.Instantiate(burnTargetPrefab);
            newTarget.transform.SetParent(targetCanvas.transform, false);

            // Viewport coordinates run from 0 to 1 like anchors, so pinning both anchors to this
            // point places the target over the opponent's spawn location on screen.
            Vector2 randomPosition = characterCamera.WorldToViewportPoint(opponent.objectSpawnLocation.transform.position);

            RectTransform rt = newTarget.GetComponent<RectTransform>();
            rt.localPosition = Vector3.zero;
            rt.anchorMin = randomPosition;
            rt.anchorMax = randomPosition;

            newTarget.timeToLive = 2f;
            newTarget.hitPoints = GameData.Get.StaminaBurnValue;

            // Opponent-side targets are disabled on spawn and are hit only by OpponentScript.
            if (character.opponent){
                newTarget.opponentTarget = true;
                newTarget.Disable();
            }

            newTarget.OnHit += OnTargetHit;
            // The queue sets the order in which OpponentScript hits targets, oldest first.
            targets.Enqueue(newTarget);
            newTarget.FlyFromSource();
        }

        void OnTargetHit(BurnTarget t) {
            OnHit(t.hitPoints);
        }

        //Mocked out
        IEnumerator OpponentScript() {
            while (true) {
                // Waits a random 0.2 to 1 second before each attempt. A dequeued entry can be a
                // destroyed object, which compares to null under Unity's equality and is skipped.
                float time = UnityEngine.Random.Range(.2f, 1f);
                yield return new WaitForSeconds(time);

                if (targets.Count > 0) {
                    var t = targets.Dequeue();
                    if (t != null) {
                        t.Hit();
                    }
                }
            }
        }
    }
}
