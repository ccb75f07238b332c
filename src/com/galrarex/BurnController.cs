/*
 * Runs one character's burn meter. Taps in time with the metronome fill a slider, badly timed taps
 * freeze it for a while, and two beats without a change drain it. Input and Dance round and chorus
 * events are subscribed in OnEnable. The character's burn and shield events are subscribed in
 * Initialize, which must run before any input or round event arrives, because the handlers read
 * character. Once the meter is full and its charge time has passed, a button press or a Launch*
 * call raises OnBurnTriggered, and after the travel and burst beats the meter empties and starts
 * filling again.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	public class BurnController : MonoBehaviour
	{
		/// <summary>
		/// FROZEN_METER ignores taps until its wait ends, and BURN_THROWN lasts until the burn's
		/// travel and burst beats have passed.
		/// </summary>
		public enum BurnMeterState
		{
			INACTIVE,
			FILLING_METER,
			FROZEN_METER,
			FULL_METER,
			BURN_THROWN
		}

		public Color warningColor;

		[Header("Object References")]

		public Slider slider;

		public GameObject burnButtons;

		public GameObject burnChargeIndicator;

		public GameObject shieldRechargeIndicator;

		public Image shieldRechargeMask;

		public Image burnChargeImage;

		public Image burnChargeMask;

		public Image burnMeterFrame;

		public Graphic warningIndicator;

		public TextMeshProUGUI burnMsgLabel;

		public TextMeshProUGUI burnPointsLabel;

		private Character character;

		/// <summary>
		/// Time of the last meter change. It drives the drain timer while filling, and it is the
		/// start of the charge timer once the meter is full.
		/// </summary>
		private float lastBurnMeterUpdate;

		/// <summary>
		/// Time of the previous tap, kept even when the tap froze the meter. It starts at 0, so the
		/// first tap normally takes the more-than-1.5-beats branch.
		/// </summary>
		private float lastPlayerTap;

		/// <summary>
		/// Meter value from 0 to 1, copied to the slider after every change.
		/// </summary>
		private float burnProgress;

		private BurnMeterState currentState;

		public event Action<MoveCategory> OnBurnTriggered;

		public void LaunchToprockBurn()
		{
			LaunchBurn(MoveCategory.TOPROCK);
		}

		public void LaunchDownrockBurn()
		{
			LaunchBurn(MoveCategory.DOWNROCK);
		}

		public void LaunchFreezeBurn()
		{
			LaunchBurn(MoveCategory.FREEZE);
		}

		public void LaunchPowerBurn()
		{
			LaunchBurn(MoveCategory.POWER);
		}

		private void Start()
		{
			burnMsgLabel.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			InputBase.OnAcceptedInput += OnAcceptedInput;
			Dance.OnRoundStart += OnRoundStart;
			Dance.OnRoundEnd += OnRoundEnd;
			Dance.OnSongEnded += OnSongEnded;
			Dance.OnChorusBegan += OnChorusBegan;
			Dance.OnChorusEnded += OnChorusEnded;
		}

		private void OnDisable()
		{
			InputBase.OnAcceptedInput -= OnAcceptedInput;
			Dance.OnRoundStart -= OnRoundStart;
			Dance.OnRoundEnd -= OnRoundEnd;
			Dance.OnSongEnded -= OnSongEnded;
			Dance.OnChorusBegan -= OnChorusBegan;
			Dance.OnChorusEnded -= OnChorusEnded;
		}

		public void Initialize(Character c)
		{
			character = c;
			c.allowShield = true;
			SetState(BurnMeterState.INACTIVE);
		    character.OnBurnSuccess += OnBurnSuccess;
		    character.OnShieldCharging += OnShieldCharging;
		    character.OnShieldCharged += OnShieldCharged;
		}

		/// <summary>
		/// The unsubscribe runs only if Initialize set character.
		/// </summary>
		public void OnDestroy()
		{
		    if (character != null) {
		        character.OnBurnSuccess -= OnBurnSuccess;
		        character.OnShieldCharging -= OnShieldCharging;
		        character.OnShieldCharged -= OnShieldCharged;
		    }
		}

		private void Update()
		{
			if (currentState == BurnMeterState.FILLING_METER)
			{
				// Each drain resets lastBurnMeterUpdate, so an idle meter loses burnDecrement once
				// every two beats. For example, at 0.5 s per beat it drains once per second.
				if (Time.time - lastBurnMeterUpdate > 2f * GlobalSystem.Instance.metronome.TimePerBeat)
				{
					DecrementBurnMeter();
				}
			}
			else if (currentState == BurnMeterState.FULL_METER)
			{
				// The mask fills from 0 to 1 over burnChargeDuration, counted from the moment the
				// meter filled.
				burnChargeMask.fillAmount = Mathf.Clamp((Time.time - lastBurnMeterUpdate) / GameData.Get.burnChargeDuration, 0f, 1f);
			}
		}

		private void OnAcceptedInput(PressedButton button, int cid)
		{
			// Input counts only from this character's controller. A SINGLE player also accepts
			// controller 1.
			if ((int)character.pid != cid && (character.pid != PlayerId.SINGLE || cid != 1))
			{
				return;
			}
			if (BaseDialog.anyDialoguesOpen)
			{
				return;
			}
			if (currentState != BurnMeterState.FILLING_METER)
			{
				// A full meter launches only after the charge time has passed. A launch from input
				// carries MoveCategory.NONE.
				if (currentState == BurnMeterState.FULL_METER && Time.time - lastBurnMeterUpdate > GameData.Get.burnChargeDuration && ((button & PressedButton.Up) != 0 || (button & PressedButton.X) != 0 || (button & PressedButton.Left) != 0 || (button & PressedButton.Y) != 0 || (button & PressedButton.Right) != 0 || (button & PressedButton.A) != 0 || (button & PressedButton.Down) != 0 || (button & PressedButton.B) != 0 || (button & PressedButton.L) != 0 || (button & PressedButton.ZL) != 0 || (button & PressedButton.R) != 0 || (button & PressedButton.ZR) != 0))
				{
					LaunchBurn(MoveCategory.NONE);
				}
			}
			else
			{
				if (!((button & PressedButton.Up) != 0 || (button & PressedButton.X) != 0 || (button & PressedButton.Left) != 0 || (button & PressedButton.Y) != 0 || (button & PressedButton.Right) != 0 || (button & PressedButton.A) != 0 || (button & PressedButton.Down) != 0 || (button & PressedButton.B) != 0 || (button & PressedButton.L) != 0 || (button & PressedButton.ZL) != 0 || (button & PressedButton.R) != 0 || (button & PressedButton.ZR) != 0))
				{
					return;
				}
				// Checks the gap since the last tap, taking 0.5 s per beat and a threshold of 0.1
				// as an example. A gap over 0.75 s adds a full increment, a gap of 0.4 to 0.6 s
				// adds a full one, and a gap within about 0.033 s of 0.25 s adds half. Any other
				// gap freezes the meter.
				if (Time.time - lastPlayerTap > GlobalSystem.Instance.metronome.TimePerBeat * 1.5f)
				{
					IncrementBurnMeter(GameData.Get.burnIncrement);
				}
				else if (Mathf.Abs(Time.time - lastPlayerTap - GlobalSystem.Instance.metronome.TimePerBeat) < GameData.Get.burnMeterTapThreshold)
				{
					IncrementBurnMeter(GameData.Get.burnIncrement);
				}
				else if (Mathf.Abs(Time.time - lastPlayerTap - GlobalSystem.Instance.metronome.TimePerBeat / 2f) < GameData.Get.burnMeterTapThreshold / 3f)
				{
					IncrementBurnMeter(GameData.Get.burnIncrement / 2f);
				}
				else
				{
					SetState(BurnMeterState.FROZEN_METER);
					// After burnMeterFreezeTime the meter is set back to FILLING_METER. Until
					// then, taps fall into the first branch and do nothing.
					Waiters.Wait(GameData.Get.burnMeterFreezeTime, warningIndicator.gameObject).Then(delegate
					{
						SetState(BurnMeterState.FILLING_METER);
					});
				}
				lastPlayerTap = Time.time;
			}
		}

		private void OnRoundStart(PlayerId pid)
		{
			ResetBurnMeter();
			// The meter fills only while the other side dances: in a P1 or SINGLE round for the
			// opponent, and in other rounds for the non-opponent.
			bool isPlayerRound = pid == PlayerId.P1 || pid == PlayerId.SINGLE;
			if ((isPlayerRound && character.opponent) || (!isPlayerRound && !character.opponent))
			{
				SetState(BurnMeterState.FILLING_METER);
			}
			else
			{
				SetState(BurnMeterState.INACTIVE);
			}
		}

		private void OnRoundEnd(PlayerId pid)
		{
			SetState(BurnMeterState.INACTIVE);
		}

		private void OnSongEnded()
		{
			SetState(BurnMeterState.INACTIVE);
		}

		private void OnChorusEnded(bool b)
		{
			SetState(BurnMeterState.INACTIVE);
		}

		private void OnChorusBegan()
		{
			SetState(BurnMeterState.INACTIVE);
		}

		private void ResetBurnMeter()
		{
			burnProgress = 0f;
			slider.value = burnProgress;
			lastBurnMeterUpdate = Time.time;
		}

		private void IncrementBurnMeter(float amount)
		{
			// Reaching 1 clamps the meter and switches to FULL_METER. The time written below then
			// starts the charge timer.
			if (burnProgress + amount >= 1f)
			{
				burnProgress = 1f;
				Debug.Log("Burn meter filled!");
				SetState(BurnMeterState.FULL_METER);
				AudioManager.Get.PlaySoundEffect("FK_SFX_A16_BURN_MATERIALIZE", 0f);
			}
			else
			{
				burnProgress += amount;
				AudioManager.Get.PlaySoundEffect("FK_SFX_A19_BURN_CHARGE_UP_CLICK", 0f);
			}
			slider.value = burnProgress;
			lastBurnMeterUpdate = Time.time;
		}

		private void DecrementBurnMeter()
		{
			// The meter stops at 0 instead of going negative.
			if (burnProgress - GameData.Get.burnDecrement <= 0f)
			{
				burnProgress = 0f;
			}
			else
			{
				burnProgress -= GameData.Get.burnDecrement;
			}
			lastBurnMeterUpdate = Time.time;
			slider.value = burnProgress;
		}

		/// <summary>
		/// Every state change goes through here, so the slider, charge indicator, warning indicator
		/// and frame colour always match currentState. The slider is hidden only while INACTIVE.
		/// </summary>
		public void SetState(BurnMeterState newState)
		{
			Debug.Log("Set state for " + character.id.ToString() + " to " + newState.ToString());
			currentState = newState;
			slider.gameObject.SetActive(currentState != BurnMeterState.INACTIVE);
			burnChargeIndicator.SetActive(currentState == BurnMeterState.FULL_METER);
			warningIndicator.gameObject.SetActive(currentState == BurnMeterState.FROZEN_METER);
			burnMeterFrame.color = ((currentState == BurnMeterState.FROZEN_METER) ? warningColor : Color.black);
		}

		/// <summary>
		/// Sets every child sprite's alpha to full when active or to half when not, leaving its RGB
		/// unchanged.
		/// </summary>
		private void UpdateButton(UnityEngine.UI.Button btn, bool active)
		{
			SpriteRenderer[] componentsInChildren = btn.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].color = new Color(componentsInChildren[i].color.r, componentsInChildren[i].color.g, componentsInChildren[i].color.b, active ? 1f : 0.5f);
			}
		}

		private void LaunchBurn(MoveCategory moveCategory)
		{
			AudioManager.Get.PlaySoundEffect("FK_SFX_A14_BURN_LAUNCH", 0f);
			this.OnBurnTriggered(moveCategory);
			SetState(BurnMeterState.BURN_THROWN);
			// The wait is counted in beats. For example, 2 travel beats plus 1 burst beat at 0.5 s
			// per beat gives 1.5 s.
			Waiters.Wait((GameData.Get.burnTravelDuration + GameData.Get.burnBurstDuration) * GlobalSystem.Instance.metronome.TimePerBeat, gameObject).Then(delegate
			{
				// The meter resets only if nothing else changed the state in the meantime, so a
				// round or chorus event that set INACTIVE is left in place.
				if (currentState == BurnMeterState.BURN_THROWN)
				{
					ResetBurnMeter();
					SetState(BurnMeterState.FILLING_METER);
				}
			});
		}

		private void OnBurnSuccess()
		{
			burnMsgLabel.gameObject.SetActive(true);
			// The bonus label stays visible for 2 seconds.
			burnPointsLabel.text = "+" + GameData.Get.BurnBonus;
			Waiters.Wait(2f, null).Then(delegate
			{
				burnMsgLabel.gameObject.SetActive(false);
			});
		}

		private void OnShieldCharged()
		{
			shieldRechargeIndicator.gameObject.SetActive(false);
		}

		private void OnShieldCharging(float duration)
		{
			shieldRechargeIndicator.gameObject.SetActive(true);
			// The recharge mask fills from 0 to 1 over the given duration. OnShieldCharged hides
			// it.
			Waiters.Interpolate(duration, (Action<float>) delegate(float t)
			{
				shieldRechargeMask.fillAmount = t;
			}, null);
		}
	}
}
