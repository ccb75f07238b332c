/*
 * Shows the busking score, a row of medals that fill as accuracy rises, and a slider that follows
 * playback of the active dance track. OnEnable subscribes to metronome ticks and to the player's
 * total-score event, and picks up the playing audio source. OnDisable removes both subscriptions.
 * Each score update divides the total by 10000 to get a hit fraction, then moves the medal index
 * forward through the C, B and A grade thresholds. Each metronome tick pulses the medal at the
 * current index. The player must be assigned before the object is enabled, or no score events
 * arrive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using com.galrarex;

public class BuskingBar : MonoBehaviour
{
    public Text scoreField;
    public List<MedalDisplayItem> medals;
    public Color nextMedalColor;
    public Slider progressSlider;

    /// <summary>
    /// Index of the medal now filling. It resets to 0 on every enable, rises only in
    /// UpdateBuskingBar, and falls back to 0 whenever accuracy drops below grade C.
    /// </summary>
    private int currentMedalIndex;
    /// <summary>
    /// The progress slider only moves while this is positive, so the default of -1 leaves it
    /// frozen. It is compared against AudioSource.time, so it uses the same seconds scale.
    /// </summary>
    public float endTime = -1f;
    private AudioSource activeSource;

    public com.galrarex.Character player { get; set; }

    void OnEnable()
    {
        if (Singleton<GlobalSystem>.Instance != null)
        {
            Singleton<GlobalSystem>.Instance.metronome.OnTick += OnTick;
        }

        // Fetched again on every enable. Update dereferences it as soon as endTime is positive.
        activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();
        
        if (player)
        {
            player.scoring.OnUpdatedTotalScore += OnUpdatedTotalScore;
        }

        currentMedalIndex = 0;
    }

    void OnDisable()
    {
        if (Singleton<GlobalSystem>.Instance != null)
        {
            Singleton<GlobalSystem>.Instance.metronome.OnTick -= OnTick;
        }

        if (player)
        {
            player.scoring.OnUpdatedTotalScore -= OnUpdatedTotalScore;
        }
    }

    void Start()
    {
        // Every medal starts hidden, empty and tinted with nextMedalColor until a score update
        // reveals the current one.
        for(int i = 0; i < medals.Count; ++i)
        {
            MedalDisplayItem item = medals[i];
            item.progressDisplay.fillAmount = 0;

            item.medalContainer.SetActive(false);
            item.medalImage.color = nextMedalColor;
        } 
    }

    void Update()
    {
        if(endTime > 0f)
        {
            // For example, 30 s into the track with endTime 120 gives a slider value of 0.25.
            progressSlider.value = activeSource.time / endTime;
        }
    }

    void OnUpdatedTotalScore(float totalScore)
    {
        // A total of 2500 becomes a hit fraction of 0.25.
        UpdateBuskingBar((int)totalScore, (totalScore / 10000f));
    }

    void OnTick(Metronome m)
    {
        // Pulses to 1.05 times scale over 0.25 s, with vibrato 10 and elasticity 1.
        medals[currentMedalIndex].medalContainer.transform.DOPunchScale(Vector3.one * 1.05f, 0.25f, 10, 1);
    }

    public void UpdateBuskingBar(int score, float hitPercentage)
    {
        scoreField.text = score.ToString();

        float progress = 0f;

        // Zero matches no branch: progress stays 0 and the current medal is shown empty.
        if (hitPercentage > 0 && hitPercentage < GameData.Get.accuracyGradeC)
        {
            // Dropping below C sends the index back to 0 but leaves the colours of medals already
            // finished.
            currentMedalIndex = 0;
            progress = hitPercentage / GameData.Get.accuracyGradeC;
        }
        else if(hitPercentage >= GameData.Get.accuracyGradeC && hitPercentage < GameData.Get.accuracyGradeB)
        {
            // Entering the C band finishes medal 0 (white, full) only once. With C = 0.5 and B =
            // 0.75, a hit fraction of 0.6 gives progress (0.6 - 0.5) / 0.25 = 0.4 on medal 1.
            if(currentMedalIndex < 1)
            {
                medals[currentMedalIndex].medalImage.color = Color.white;
                medals[currentMedalIndex].progressDisplay.fillAmount = 1f;
                currentMedalIndex = 1;
            }

            progress = (hitPercentage - GameData.Get.accuracyGradeC) / (GameData.Get.accuracyGradeB - GameData.Get.accuracyGradeC);
        }
        else if(hitPercentage >= GameData.Get.accuracyGradeB && hitPercentage < GameData.Get.accuracyGradeA)
        {
            // A jump from index 0 straight into the B band finishes only medal 0. Medal 1 is
            // skipped, and the index moves to 2.
            if(currentMedalIndex < 2)
            {
                medals[currentMedalIndex].medalImage.color = Color.white;
                medals[currentMedalIndex].progressDisplay.fillAmount = 1f;
                currentMedalIndex = 2;
            }

            progress = (hitPercentage - GameData.Get.accuracyGradeB) / (GameData.Get.accuracyGradeA - GameData.Get.accuracyGradeB);
        }
        else if(hitPercentage >= GameData.Get.accuracyGradeA)
        {
            // At grade A or above, the current medal turns white and fills, and the index stays
            // where it is.
            medals[currentMedalIndex].medalImage.color = Color.white;
            progress = 1f;
        }

        // The medals list needs at least three entries, because the index can reach 2.
        var item = medals[currentMedalIndex];

        item.progressDisplay.fillAmount = progress;
        item.medalContainer.SetActive(true);
    }
}
