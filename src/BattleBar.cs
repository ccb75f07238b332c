/*
 * Drives the battle HUD. After Initialize, each metronome tick turns both characters' total scores
 * into bar shares, tweens the sliders, and refreshes the stamina bars and pulses. Update writes
 * the raw scores as text every frame. Initialize must run first, because the score and stamina
 * properties read the stored characters. A separate coroutine counts the round clock down once per
 * second and raises OnRoundTimeUp at zero, unless StopRoundClock cancels it first.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using com.galrarex;
using DG.Tweening;

public class BattleBar : MonoBehaviour
{
    public Slider playerScoreSlider;
    public Slider opponentScoreSlider;
	public StaminaBar playerStaminaSlider;
	public StaminaBar opponentStaminaSlider;
    public Text clock;
    /// <summary>
    /// Starts with an empty handler, so the countdown can invoke it without a null check.
    /// </summary>
    public event Action OnRoundTimeUp = delegate {};
    public Slider playerBaseScoreSlider;
    public Slider opponentBaseScoreSlider;

    public BattleBarPulse playerPulse;
    public BattleBarPulse opponentPulse;

    public Text playerScoreDisplay;
    public Text opponentScoreDisplay;
    public GameObject multiplayerLabels;

    public bool staminaRounds = false;

    private Character player;
    private Character opponent;

    private bool initialized;

    private float playerScorePercentage;
    private float opponentScorePercentage;
    /// <summary>
    /// Handle to the running countdown, kept so StopRoundClock can cancel it.
    /// </summary>
    private IEnumerator coroutineRef;

    public float PlayerScore {
        get {
            return player.scoring.GetTotalScore();
        }
    }
    public float OpponentScore {
        get {
            return opponent.scoring.GetTotalScore();
        }
    }
    /// <summary>
    /// Returns the total score, so the bar shares and base ratios below are computed from totals.
    /// </summary>
    public float PlayerPotentialScore {
        get {
            return PlayerScore;
        }
    }
    public float OpponentPotentialScore {
        get {
            return OpponentScore;
        }
    }
    /// <summary>
    /// Stamina as a fraction of the configured maximum; for example, 30 of 100 gives 0.3.
    /// </summary>
    public float PlayerStamina {
        get {
            return player.Stamina/GameData.Get.MaxStamina;
        }
    }
    public float OpponentStamina {
        get {
            return opponent.Stamina/GameData.Get.MaxStamina;
        }
    }
    /// <summary>
    /// Sets the bar to the current stamina before toggling it, so a bar that is shown never starts
    /// from an old value. Does nothing when no stamina bar is assigned.
    /// </summary>
    public bool ShowPlayerStamina {
        set { 
			if (playerStaminaSlider) {
				playerStaminaSlider.characterStaminaSlider.value = PlayerStamina;
                playerStaminaSlider.gameObject.SetActive(value);
            }
        }
    }
    public bool ShowOpponentStamina {
        set {
			if (opponentStaminaSlider) {
				opponentStaminaSlider.characterStaminaSlider.value = OpponentStamina;
                opponentStaminaSlider.gameObject.SetActive(value);
            }
        }
    }

	// Use this for initialization
	void Awake()
	{
        clock.text = "0:00";
        playerScoreDisplay.text = "0";
        opponentScoreDisplay.text = "0";
	}

	void OnEnable () {
        if (Singleton<GlobalSystem>.Instance != null) {
			Singleton<GlobalSystem>.Instance.metronome.OnTick += new Metronome.MetronomeEvent(UpdateOnTick);
		}
	}

	void OnDisable () {
        if (Singleton<GlobalSystem>.Instance != null) {
			// Removing a freshly built delegate works because delegates over the same method and
			// target compare equal.
			Singleton<GlobalSystem>.Instance.metronome.OnTick -= new Metronome.MetronomeEvent(UpdateOnTick);
		}
	}

	public void Initialize(Character p, Character o) {
		Debug.Log("Init Battle Bar");
		
        player = p;
		opponent = o;
		
		playerScorePercentage = 0f;
		opponentScorePercentage = 0f;

        playerScoreDisplay.text = "0";
        opponentScoreDisplay.text = "0";

        UpdateSlider(playerScoreSlider, playerScorePercentage);
        UpdateSlider(opponentScoreSlider, opponentScorePercentage);

		if (playerStaminaSlider) {
			playerStaminaSlider.UpdateSlider(PlayerStamina);
            // Stamina bars start hidden; ShowPlayerStamina and ShowOpponentStamina turn them on.
            playerStaminaSlider.gameObject.SetActive(false);
		}
		
		if (opponentStaminaSlider) {
			opponentStaminaSlider.UpdateSlider(OpponentStamina);
            opponentStaminaSlider.gameObject.SetActive(false);
		}

        // The multiplayer labels appear only when the level configuration assigns a character to
        // the second player.
        CharacterId cid = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P2);
        multiplayerLabels.gameObject.SetActive(cid != CharacterId.NONE);

		// Until this is set, UpdateOnTick and Update do nothing, because the characters are still
		// unassigned.
		initialized = true;
	}

	/// <summary>
	/// Computes each side's share of the combined score. While the player is below
	/// BattleBarPadding, that padding is added to the total, so early points fill only a little of
	/// the bar. With padding 100, player 20 and opponent 30, the total is 150 and the shares are
	/// about 0.13 and 0.2. When the total is zero, the previous shares are kept.
	/// </summary>
	void CalculateScorePercentage(float pScore, float oScore) {
        // don't let the player only see a tiny amount of points being added
        float padding = 0;
        if (pScore < GameData.Get.BattleBarPadding)
        {
            padding = GameData.Get.BattleBarPadding;
        }
        float totalScore = pScore + oScore + padding;
		if (totalScore > 0) {
			playerScorePercentage = pScore/totalScore;
            opponentScorePercentage = oScore/totalScore;
        }
	}
	
	void UpdateOnTick (Metronome m) {
        if (!initialized)
            return;

		CalculateScorePercentage(PlayerPotentialScore, OpponentPotentialScore);
        
		UpdateSlider(playerScoreSlider, playerScorePercentage);
        UpdateSlider(opponentScoreSlider, opponentScorePercentage);

        // Because the potential scores equal the totals, a positive score gives 1, and a zero or
        // negative one falls back to 1.
        float playerBaseScore = PlayerPotentialScore > 0 ? PlayerScore / PlayerPotentialScore : 1f;
        float opponentBaseScore = OpponentPotentialScore > 0 ? OpponentScore / OpponentPotentialScore : 1f;

        UpdateSlider(playerBaseScoreSlider, playerBaseScore);
        UpdateSlider(opponentBaseScoreSlider, opponentBaseScore);

		// The stamina bars are checked for null here, as in Initialize.
		if (playerStaminaSlider && playerStaminaSlider.gameObject.activeInHierarchy) {
			// Stamina and pulses are refreshed only while the bar is shown.
			playerStaminaSlider.UpdateSlider(PlayerStamina);
            // The pulse alpha follows the score share, and the two pulses travel in opposite
            // directions.
            playerPulse.SetAlpha(playerScorePercentage);
            playerPulse.Pulse(1);
		}

		if (opponentStaminaSlider && opponentStaminaSlider.gameObject.activeInHierarchy) {
			opponentStaminaSlider.UpdateSlider(OpponentStamina);
            opponentPulse.SetAlpha(opponentScorePercentage);
            opponentPulse.Pulse(-1);
        }
	}

    void Update()
    {
        if (initialized)
        {
            // "N0" rounds to whole points with group separators; for example, 12345.6 shows as
            // 12,346 in an English culture.
            playerScoreDisplay.text = PlayerScore.ToString("N0");
            opponentScoreDisplay.text = OpponentScore.ToString("N0");
        }
    }

    void UpdateSlider(Slider s, float value) {
        if (s == null)
            return;
        // Tweens over 0.15 s to the fraction times the slider's span; for example, 0.4 on a 0–100
        // slider gives 40. A null slider is skipped.
        s.DOValue(value * (s.maxValue - s.minValue), 0.15f).SetEase(Ease.InOutQuad);
    }

    public void StopRoundClock()
    {
        if (coroutineRef != null)
        {
            StopCoroutine(coroutineRef); 
        }
        // Stopping the coroutine also keeps OnRoundTimeUp from firing for this round.
        clock.text = "0:00";
    }

    public void StartRoundClock(float seconds) {
        coroutineRef = StartCountdown(seconds);
        StartCoroutine(coroutineRef);        
    }

    /// <summary>
    /// Shows minutes and zero-padded seconds (75 gives 1:15), then lowers the count by one each
    /// second. After showing zero it waits one more second, resets the text and raises
    /// OnRoundTimeUp.
    /// </summary>
    IEnumerator StartCountdown(float seconds) {
        while (seconds >= 0) {
            var min = Mathf.Floor(seconds / 60).ToString();
            var sec = (seconds % 60).ToString("00");
            clock.text = min + ":" + sec;
            seconds--;
            yield return new WaitForSeconds(1);
        }
        clock.text = "0:00";
        OnRoundTimeUp();
    }
    
    /// <summary>
    /// Reports whether the clock's GameObject is active, not whether a countdown is running.
    /// </summary>
    public bool IsRoundClockActive() {
        return clock.gameObject.activeSelf; 
    }
}
