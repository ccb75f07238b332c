/*
 * Drives a pooled tap target from its intro to a scored result. TapTargetUI owns the colours,
 * particles and button state, and it reports a tap through OnHit or an unanswered window through
 * OnMiss. TimedTapTarget subscribes to both events while enabled and runs the coroutine that opens
 * and closes the window. It grades a hit as early, late or perfect against startTime. Whichever
 * event arrives first removes both handlers, so a second event in the same activation reaches no
 * handler.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;
using com.galrarex.fx;


public class TapTargetUI : MonoBehaviour
{
    public Button button;
    public FxHitTimerAnimation hitTimer;
    public Image innerTarget;
    public Image outerTarget;

    public ParticleSystem correctParticle;
    public ParticleSystem wrongParticle;

    [HideInInspector]
    public bool targetEnabled = false;
    
    /// <summary>
    /// Seeded with empty lambdas so both events can be invoked without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event Action<TapTargetUI> OnHit = t => { };
    public event Action<TapTargetUI> OnMiss = t => { };

    protected bool hit = false;
    
    void Awake()
    {
        hitTimer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets colours, scale, button and particles on every activation, because pooled targets are
    /// reused and may still show the result of their last use.
    /// </summary>
    void OnEnable()
    {
        button.interactable = false;
        innerTarget.transform.localScale = Vector3.one;
        outerTarget.transform.localScale = Vector3.one;
        innerTarget.color = GameData.Get.targetDisabledColor;
        outerTarget.color = GameData.Get.targetEnabledColor;
        if (correctParticle) correctParticle.gameObject.SetActive(false);
        if (wrongParticle) wrongParticle.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        button.interactable = false;
        this.StopAllCoroutines();
    }

    public void ShowHitTimer(float intro = 1)
    {
        hitTimer.gameObject.SetActive(true);
        hitTimer.Play(intro);
    }

    /// <summary>
    /// Clears hit for the new window, because DisableInteraction reads it to decide whether the
    /// window ended unanswered.
    /// </summary>
    public void EnableInteraction()
    {
        targetEnabled = true;
        button.interactable = true;
        hit = false;
        outerTarget.color = GameData.Get.targetEnabledColor;
    }

    /// <summary>
    /// Ends the window and raises OnMiss only if Hit was not called since EnableInteraction, so
    /// closing after a hit reports nothing. Passing false leaves the button clickable.
    /// </summary>
    public void DisableInteraction(bool disableButton = true)
    {
        if(disableButton) button.interactable = false;
        targetEnabled = false;
        innerTarget.DOColor(GameData.Get.targetDisabledColor, 0.25f);
        if (!hit) OnMiss(this);
    }

    public void ShowEnabled()
    {
        innerTarget.color = GameData.Get.targetEnabledColor;
        outerTarget.color = GameData.Get.targetEnabledColor;
    }

    public void ShowPartialCorrect()
    {
        innerTarget.color = GameData.Get.targetDisabledColor;
        outerTarget.color = GameData.Get.targetPartialColor;
    }

    public void ShowCorrect()
    {
        innerTarget.color = GameData.Get.targetDisabledColor;
        outerTarget.color = GameData.Get.targetCorrectColor;

        if (correctParticle)
            correctParticle.gameObject.SetActive(true);
    }

    /// <summary>
    /// With shake, both rings turn the wrong colour and shake for 0.25 s (strength 20, vibrato 30,
    /// randomness 90, fading out). Without it they just take the disabled colour.
    /// </summary>
    public void ShowMiss(bool shake = true)
    {
        if (shake)
        {
            innerTarget.color = GameData.Get.targetWrongColor;
            outerTarget.color = GameData.Get.targetWrongColor;
            innerTarget.transform.DOShakePosition(0.25f, 20, 30, 90, false, true);
            outerTarget.transform.DOShakePosition(0.25f, 20, 30, 90, false, true);
        }
        else
        {
            innerTarget.color = GameData.Get.targetDisabledColor;
            outerTarget.color = GameData.Get.targetDisabledColor;
        }
        if (wrongParticle)
            wrongParticle.gameObject.SetActive(true);
    }

    public void Hit()
    {
        hit = true;
        OnHit(this);
    }

    protected void InvokeMiss()
    {
        OnMiss(this);
    }
}

public class TimedTapTarget : RhythmTarget
{
    [Header("Tap Target Variables")]
    public TapTargetUI tapTarget;

    /// <summary>
    /// Handlers are attached on enable and removed on disable, so a pooled instance keeps no stale
    /// subscriptions between uses.
    /// </summary>
    void OnEnable()
    {
        tapTarget.OnHit += HitTarget;
        tapTarget.OnMiss += MissTarget;
        if (autoPlayDebug)
        {
            Waiters.Wait(3, null).Then(() =>
            {
                Initialize();
                PlayIntro();
            });
        }
    }

    void OnDisable()
    {
        tapTarget.OnHit -= HitTarget;
        tapTarget.OnMiss -= MissTarget;
        this.StopAllCoroutines();
    }

    public override void PlayIntro()
    {
        StartCoroutine(StartTargetAnimation());
    }

    /// <summary>
    /// After a one-frame wait, the beat lands at startTime, introDuration from now, and the button
    /// is live at once so early taps can score. Example: introDuration 1, introDisplayOffsetPercent
    /// 0.75 and duration 0.5 show the enabled colours at 0.75 s and close the window at 0.75 + 0.5
    /// + 0.25 = 1.5 s, which is introDuration + duration.
    /// </summary>
    IEnumerator StartTargetAnimation()
    {
        yield return null;

        startTime = Time.time + introDuration;
        
        tapTarget.ShowHitTimer(introDuration);
        tapTarget.EnableInteraction();

        yield return new WaitForSeconds(introDuration * introDisplayOffsetPercent);
        tapTarget.ShowEnabled();

        yield return new WaitForSeconds(duration + (introDuration * (1f - introDisplayOffsetPercent)));
        tapTarget.DisableInteraction();

        yield return null;
    }

    void HitTarget(TapTargetUI t)
    {
        StopCoroutine(StartTargetAnimation());
        tapTarget.OnHit -= HitTarget;
        tapTarget.OnMiss -= MissTarget;
        
        // The perfect window is ±tolerance around startTime. For example, introDuration 1 and
        // tolerancePercentage 0.1 give ±0.1 s, so a tap 0.2 s before the beat is EARLY and earns
        // tapTargetScore × partialScorePercentage.
        float tolerance = introDuration * tolerancePercentage;
        TargetState target;
        float score;
        if (Time.time < startTime - tolerance){
            Debug.Log("Early");
            t.ShowPartialCorrect();
            AudioManager.Get.PlaySoundEffect("FK_SFX_A29_RHYTHMTARGET_TAP_OKAY");
            target = TargetState.EARLY;
            score = GameData.Get.tapTargetScore * GameData.Get.partialScorePercentage;
        }
        else if (Time.time > startTime + tolerance){
            Debug.Log("Late");
            t.ShowPartialCorrect();
            AudioManager.Get.PlaySoundEffect("FK_SFX_A29_RHYTHMTARGET_TAP_OKAY");
            target = TargetState.LATE;
            score = GameData.Get.tapTargetScore * GameData.Get.partialScorePercentage;
        }
        else{
            Debug.Log("Perfect");
            t.ShowCorrect();
            AudioManager.Get.PlaySoundEffect("FK_SFX_A44_RHYTHMTARGET_FASTTAP_TAPPING");
            target = TargetState.PERFECT;
            score = GameData.Get.tapTargetScore;
        }
        CompleteTarget(target, score);
        TriggerDebugHitLog(Time.time - (eventStartTime + introDuration), target);
    }

    /// <summary>
    /// Reached through DisableInteraction when the window closed without a hit; CompleteTarget gets
    /// MISS and no score.
    /// </summary>
    void MissTarget(TapTargetUI t){
        tapTarget.OnHit -= HitTarget;
        tapTarget.OnMiss -= MissTarget;
        t.ShowMiss();
        CompleteTarget(TargetState.MISS);
    }
}
