/*
 * Draws the song timeline: a slider that tracks playback of the active dance track, and colored
 * markers spanning each round. Activate must run before the slider moves, because it reads the
 * track length and audio source that Update needs. Until then endTime stays −1 and Update leaves
 * the slider alone. SetRoundData places one marker per round from its start and end times, colored
 * by chorus or player. ShowRounds lays markers end to end from a list of round end times. Both
 * rebuild roundMarkers, which SetMarkerColor indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class SongProgressDisplay : MonoBehaviour
    {
        public Slider progressSlider;

        public Transform roundMarkerContainer;

        public RectTransform roundMarkerPrefab;

        List<RectTransform> roundMarkers;

        AudioSource activeSource;

        /// <summary>
        /// −1 marks that Activate has not run; Update only moves the slider once this is positive.
        /// </summary>
        float endTime = -1f;

        void OnEnable()
        {
            // The slider handle is visible only while this component is enabled.
            progressSlider.handleRect.gameObject.SetActive(true);
        }

        void OnDisable()
        {
            progressSlider.handleRect.gameObject.SetActive(false);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            endTime = GameState.Get.current.locationConfig.trackLength;
            activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();
        }

        public void SetRoundData(List<Dance.RoundData> roundData)
        {
            roundMarkers = new List<RectTransform>();
            float songLength = GameState.Get.current.locationConfig.trackLength;
            // A zero track length returns before any marker is made, which also keeps the division
            // below from using zero.
            if (songLength == 0)
            {
                return;
            }

            for (int i = 0; i < roundData.Count; i++)
            {
                RectTransform rt = Instantiate(roundMarkerPrefab);

                rt.SetParent(roundMarkerContainer, false);
                // Anchors are fractions of the song. For example, a round from 30 s to 60 s of a
                // 120 s track spans x 0.25 to 0.5, and the prefab's y anchors are kept.
                rt.anchorMin = new Vector2(roundData[i].startTime / songLength, rt.anchorMin.y);
                rt.anchorMax = new Vector2(roundData[i].endTime / songLength, rt.anchorMax.y);

                Image img = rt.GetComponent<Image>();
                if (img != null)
                {
                    // Chorus rounds are white whatever the player; otherwise P2 rounds get the P2
                    // color and every other player the P1 color.
                    if (roundData[i].isChorus)
                    {
                        img.color = Color.white;
                    }
                    else if (roundData[i].pid == PlayerId.P2)
                    {
                        img.color = GameData.Get.p2Color;
                    }
                    else
                    {
                        img.color = GameData.Get.p1Color;
                    }
                }


                roundMarkers.Add(rt);
                rt.gameObject.SetActive(true);

            }
        }

        public void ShowRounds(List<float> rounds)
        {
            roundMarkers = new List<RectTransform>();
            float songLength = GameState.Get.current.locationConfig.trackLength;
            if (songLength == 0)
            {
                return;
            }

            // Each marker begins where the previous one ended and spans the full height. For
            // example, ends [30, 90] in a 120 s track give spans 0–0.25 and 0.25–0.75.
            float startMarker = 0f;

            for (int i = 0; i < rounds.Count; i++)
            {
                RectTransform rt = Instantiate(roundMarkerPrefab);

                rt.SetParent(roundMarkerContainer, false);
                float endMarker = rounds[i] / songLength;
                rt.anchorMin = new Vector2(startMarker, 0f);
                rt.anchorMax = new Vector2(endMarker, 1f);
                roundMarkers.Add(rt);
                rt.gameObject.SetActive(true);

                startMarker = endMarker;
            }
        }

        /// <summary>
        /// roundIndex must fall within the list built by the latest SetRoundData or ShowRounds
        /// call.
        /// </summary>
        public void SetMarkerColor(int roundIndex, Color c)
        {
            Image img = roundMarkers[roundIndex].GetComponent<Image>();
            img.color = c;
        }

        void Update()
        {
            if (endTime > 0 && activeSource != null && progressSlider != null)
            {
                // The value is the elapsed fraction of the track; for example, 45 s into a 180 s
                // track gives 0.25.
                progressSlider.value = activeSource.time / endTime;
            }
        }
    }
}
