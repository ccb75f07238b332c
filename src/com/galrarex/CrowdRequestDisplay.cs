/*
 * Shows one side of a crowd request by listening to the static events that CrowdRequests raises,
 * so every enabled display reacts to every request. An init event shows the warning. An enable
 * event shows the request with its category label, icon, colour and a timer that fills over the
 * request's duration. A disable event either plays the success flow with the awarded score or
 * hides everything at once. The looping alarm started on enable is stopped on disable, and also
 * whenever a dialog becomes visible.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace com.galrarex
{
    public class CrowdRequestDisplay : MonoBehaviour
    {
        public GameObject requestContainer;
        public GameObject warningContainer;
        public GameObject scoreContainer;

        [Header("Request Properties")]
        public Image timer;
        public Image categoryIcon;
        public Image bg;
        public Image pointer;

        public TextMeshProUGUI categoryLabel;

        public Text requestScore;
        public ParticleSystem attentionParticle;

        public RhythmicSpriteAnimator animatedIcon;

        private TextEffectColor textColor;

        /// <summary>
        /// Seconds the current request lasts; zero means the timer is idle and Update leaves it
        /// alone.
        /// </summary>
        private float timeToLive;
        private float currentTime;

        private void Awake()
        {
            // The label needs a TextEffectColor, since each enable event recolours it through this
            // reference.
            textColor = categoryLabel.GetComponent<TextEffectColor>();
        }

        private void OnEnable()
        {
            CrowdRequests.OnCrowdRequestInit += OnCrowdRequestInit;
            CrowdRequests.OnCrowdRequestEnable += OnCrowdRequestEnable;
            CrowdRequests.OnCrowdRequestDisable += OnCrowdRequestDisable;

            BaseDialog.OnVisibilityChanged += VisibilityChanged;

            // Resetting here keeps the timer from running until the next enable event supplies a
            // duration.
            timeToLive = 0.0f;
            currentTime = 0.0f;
            requestContainer.SetActive(false);
            warningContainer.SetActive(false);
            scoreContainer.SetActive(false);
            animatedIcon.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            CrowdRequests.OnCrowdRequestInit -= OnCrowdRequestInit;
            CrowdRequests.OnCrowdRequestEnable -= OnCrowdRequestEnable;
            CrowdRequests.OnCrowdRequestDisable -= OnCrowdRequestDisable;

            BaseDialog.OnVisibilityChanged -= VisibilityChanged;
        }

        private void Update()
        {
            if (timeToLive > 0)
            {
                // The fill goes from 0 towards 1 as the request runs: with a 4-second request, it
                // is 0.25 after 1 second. Once currentTime reaches timeToLive, timeToLive drops to
                // zero, which stops updates and leaves the last fill just below 1.
                currentTime += Time.deltaTime;
                if(currentTime < timeToLive)
                    timer.fillAmount = currentTime / timeToLive;
                else
                    timeToLive = 0;
            }
        }

        private void OnCrowdRequestInit()
        {
            Debug.Log("Show incoming request.");
            requestContainer.SetActive(false);
            warningContainer.SetActive(true);
            scoreContainer.SetActive(false);
        }

        private void OnCrowdRequestEnable(MoveCategory category, float duration)
        {
            Debug.Log("Crowd request: " + category.ToString() + " " + duration.ToString());
            requestContainer.SetActive(true);
            scoreContainer.SetActive(false);

            // Only the four listed categories set the label; any other value keeps the previous
            // text.
            switch (category)
            {
                case MoveCategory.TOPROCK: categoryLabel.text = "TOPROCK"; break;
                case MoveCategory.DOWNROCK: categoryLabel.text = "DOWNROCK"; break;
                case MoveCategory.POWER: categoryLabel.text = "POWER"; break;
                case MoveCategory.FREEZE: categoryLabel.text = "FREEZE"; break;
            }
            categoryIcon.sprite = GameData.Get.GetIconForMoveCategory(category, false);

            Color c = Color.white;
            
            c = GameData.Get.GetColorForMoveCategory(category);

            textColor.ChangeColor(c);
            bg.color = c;
            pointer.color = c;
            // Restarts the timer fill that Update advances each frame.
            timeToLive = duration;
            currentTime = 0.0f;

            AudioManager.Get.PlaySoundEffect("FK_SFX_A65_CROWD_REQUEST_POPUP", 0f);
            AudioManager.Get.PlaySoundEffect("FK_SFX_A71_CROWD_REQUEST_LOOPALARM", 0f);
        }

        private void OnCrowdRequestDisable(float value)
        {
            Debug.Log("Disable request " + value);

            // A positive value means the request was earned; a zero, as sent when the request
            // times out, takes the else branch.
            if (value > 0.0f)
            {
                AudioManager.Get.StopSoundEffect("FK_SFX_A71_CROWD_REQUEST_LOOPALARM");
                AudioManager.Get.PlaySoundEffect("FK_SFX_A64_CROWD_REQUEST_SUCCESS", 0f);

                requestScore.text = "+" + value.ToString();
                animatedIcon.SetDurationInSeconds(2.0f);
                animatedIcon.gameObject.SetActive(true);

                // After 0.5 seconds the request swaps for the score, and 1.5 seconds later
                // everything hides, which matches the 2-second icon animation set just above.
                Waiters.Wait(0.5f, gameObject).Then(() =>
                {
                    scoreContainer.SetActive(true);
                    requestContainer.SetActive(false);
                }
                )
                .ThenWait(1.5f).Then(() =>
                {
                    scoreContainer.SetActive(false);
                    warningContainer.SetActive(false);
                    animatedIcon.gameObject.SetActive(false);
                }
                );
            }
            else
            {
                AudioManager.Get.StopSoundEffect("FK_SFX_A71_CROWD_REQUEST_LOOPALARM");
                requestContainer.SetActive(false);
                scoreContainer.SetActive(false);
                warningContainer.SetActive(false);
                animatedIcon.gameObject.SetActive(false);
            }
        }

        private void VisibilityChanged(BaseDialog d, bool b)
        {
           // Only a dialog becoming visible stops the alarm; hiding a dialog does not restart it.
           if(b == true)
                AudioManager.Get.StopSoundEffect("FK_SFX_A71_CROWD_REQUEST_LOOPALARM");
        }
    }
}
