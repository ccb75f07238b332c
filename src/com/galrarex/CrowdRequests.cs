/*
 * Turns Koreographer events with the ID "Meta" into the static Init, Enable and Disable events
 * that the displays listen to. Each event carrying a crowd request payload sets the current
 * category and duration and raises Init. After 0.25 seconds it raises Enable and arms a timeout
 * that disables the request with a value of zero. A bonus reported by either player's scoring ends
 * the request early with the awarded value. The category field doubles as the active flag: NONE
 * means no request is running, so Disable is raised at most once per request.
 */
using SonicBloom.Koreo;
using System;
using UnityEngine;

namespace com.galrarex
{
    public class CrowdRequests : MonoBehaviour
    {
        public CrowdRequestDisplay leftCrowdRequestDisplay;
        public CrowdRequestDisplay rightCrowdRequestDisplay;

        private MoveCategory category;
        private float duration;

        private Character player1;
        private Character player2;

        private void OnEnable()
        {
            if (Koreographer.Instance)
            {
                Koreographer.Instance.RegisterForEventsWithTime("Meta", KoreographerEventCallback);
            }
        }

        private void OnDisable()
        {
            // Unregister this object with all Koreography Events!
            if (Koreographer.Instance != null)
            {
                Koreographer.Instance.UnregisterForAllEvents(this);
            }

            if (player1)
                player1.scoring.OnCrowdRequestBonus -= OnCrowdRequestAwarded;
            if (player2)
                player2.scoring.OnCrowdRequestBonus -= OnCrowdRequestAwarded;
        }

        /// <summary>
        /// Shows the left display only when p1 is given and the right only when p2 is given, and
        /// subscribes to each given player's crowd request bonus.
        /// </summary>
        public void InitializeCharacter(Character p1, Character p2 = null)
        {
            player1 = p1;
            player2 = p2;

            if (leftCrowdRequestDisplay)
                leftCrowdRequestDisplay.gameObject.SetActive(false);

            if (rightCrowdRequestDisplay)
                rightCrowdRequestDisplay.gameObject.SetActive(false);

            if (player1)
            {
                if (leftCrowdRequestDisplay)
                    leftCrowdRequestDisplay.gameObject.SetActive(true);
                player1.scoring.OnCrowdRequestBonus += OnCrowdRequestAwarded;
            }
            if (player2)
            {
                if (rightCrowdRequestDisplay)
                    rightCrowdRequestDisplay.gameObject.SetActive(true);
                player2.scoring.OnCrowdRequestBonus += OnCrowdRequestAwarded;
            }
        }

        private void KoreographerEventCallback(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
        {
            if (evt.HasCrowdRequestPayload())
            {
                // Enum.Parse throws if the payload's category text names no MoveCategory value.
                category = (MoveCategory)Enum.Parse(typeof(MoveCategory), evt.GetCategory());
                duration = evt.GetDuration();
                OnCrowdRequestInit();

                StartCrowdRequest(duration);
            }
        }

        private void StartCrowdRequest(float duration)
        {
            // A NONE category is replaced by one of the enum values 0 to 3, picked at random.
            if (category == MoveCategory.NONE)
                category = (MoveCategory)UnityEngine.Random.Range(0, 4);

            Waiters.Wait(0.25f, gameObject).Then(() =>
            {
                // If the request was disabled during the 0.25-second delay, category is NONE again
                // here, so it falls back to TOPROCK.
                if (category == MoveCategory.NONE)
                {
                    Debug.LogWarning("Category for crowd request is still NONE!");
                    category = MoveCategory.TOPROCK;
                }

                OnCrowdRequestEnable(category, duration);

                // The timeout passes zero; if the request was already awarded, the NONE check in
                // DisableCrowdRequest leaves it alone.
                Waiters.Wait(duration, gameObject).Then(() =>
                {
                    DisableCrowdRequest(0);
                }); 
            });
        }

        private void OnCrowdRequestAwarded(float value)
        {
            DisableCrowdRequest(value);
        }

        private void DisableCrowdRequest(float value)
        {
            if(category != MoveCategory.NONE)
            {
                category = MoveCategory.NONE;
                OnCrowdRequestDisable(value);
            }
        }


        /// <summary>
        /// Empty default handlers let these events be raised when nothing is subscribed.
        /// </summary>
        public static event System.Action OnCrowdRequestInit = delegate { };

        public static event System.Action<MoveCategory, float> OnCrowdRequestEnable = delegate { };

        public static event System.Action<float> OnCrowdRequestDisable = delegate { };
    }
}
