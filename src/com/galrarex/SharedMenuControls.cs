/*
 * Multiplayer setup screens. MultiplayerMenu steps through a list of panels on submit and cancel.
 * It advances only once both players have readied through CharacterSelector and, on the track
 * panel, once a routine is chosen; its last submit sets floor battle mode and sends "Next". The
 * other classes prefill P2's character, default and focus the location choice, and show the chosen
 * characters and track on confirmation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class MultiplayerCharacterSelectUI : MonoBehaviour
{
	public List<CharacterSelector> characterSelectors;
	public Dictionary<PlayerId, CharacterId> selectedCharacterIds;

	void OnEnable()
	{
		StartCoroutine(PreselectCharacters());
	}

	void OnDisable()
	{
		for (int i = 0; i < characterSelectors.Count; i++)
		{
			var selector = characterSelectors[i];
		}
	}

	System.Collections.IEnumerator PreselectCharacters()
	{
		yield return null;

		// Preselect Scribbles for P2
		for (int i = 0; i < characterSelectors.Count; i++)
		{
			if (i == 1)
			{
				var pid = characterSelectors[i].pid;
				var c = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(pid);
				// Only the second selector is touched: if its player has no character or has ROOK,
				// SCRIBBLES is chosen instead.
				if (c == CharacterId.NONE || c == CharacterId.ROOK)
				{
					characterSelectors[i].SelectCharacterById(CharacterId.SCRIBBLES);
				}
			}
		}
	}
}

public class MultiplayerLocationSelectUI : MonoBehaviour
{
	public List<Button> locations;
	public LocationId selectedLocation;

	void OnEnable()
	{
		// The first location button is focused one frame later, and the location resets to STUDIO
		// on every enable.
		StartCoroutine(ForceSelectButton(locations[0]));
		selectedLocation = LocationId.STUDIO;
	}

	public void LocationSelected(int id)
	{
		// The int from the UI event is cast straight to LocationId, so it must match the enum
		// values.
		selectedLocation = (LocationId)id;
		Debug.Log("Location selected: " + selectedLocation.ToString());
	}

	System.Collections.IEnumerator ForceSelectButton(Button b)
	{
		yield return null;
		b.Select();
	}
}

public class MultiplayerMenu : MonoBehaviour
{
	public List<GameObject> panels;
	public MultiPlayerTrackSelect trackSelect;

	public Button cancelButton;
	public Button submitButton;

	const int playerCount = 2;
	int panelIndex;
	List<PlayerId> readyPlayers;

	/// <summary>
	/// Submit and cancel share this timestamp, so any accepted press blocks both for 0.5 seconds.
	/// </summary>
	float lastInputTime = 0f;

	bool goToScene = false;

	float inputCooldownTime = 0.5f;

	void Start()
	{
		GameState.Get.current.Clear();
	}

	void OnEnable()
	{
		// Hide all the panels, then turn on the one we want
		for (var i = 0; i < panels.Count; i++)
		{
			panels[i].gameObject.SetActive(false);
		}

		// Every panel stays hidden until panel 0 appears after a 0.25 second wait.
		Waiters.Wait(0.25f, this.gameObject).Then(() =>
		{
			panelIndex = 0;
			ChangePanel(0);
		});

		// Readiness restarts empty on each enable.
		readyPlayers = new List<PlayerId>();

		GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
		CharacterSelector.OnCharacterReady += OnCharacterReady;

		cancelButton.onClick.AddListener(OnCancel);
		submitButton.onClick.AddListener(OnSubmit);
	}

	void OnDisable()
	{
		GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
		CharacterSelector.OnCharacterReady -= OnCharacterReady;

		cancelButton.onClick.RemoveListener(OnCancel);
		submitButton.onClick.RemoveListener(OnSubmit);
	}

	private void OnGamepadButtonPressed(PressedButton button, int cid)
	{
		if (button == com.galrarex.GameData.Get.SubmitButton)
		{
			OnSubmit();
		}
		else if (com.galrarex.GameData.Get.IsCancel(button))
		{
			OnCancel();
		}
	}

	public void OnCancel()
	{
		if(lastInputTime > Time.time - inputCooldownTime)
			return;

		lastInputTime = Time.time;

		if(panelIndex == 0)
		{
			if(readyPlayers.Count == 0)			// Only cancel if no one has readied up
				GlobalSystem.Instance.GlobalFSM.SendEvent("Back");
		} 
		else
		{
			// Decrementing first matters because ChangePanel shows panels[panelIndex]. Stepping
			// back from panel 1 returns to character select and clears readiness.
			ChangePanel(--panelIndex);

			if(panelIndex == 0)
				readyPlayers.Clear(); // Clear all character readies if we're back to showing the character select panel
		}
	}

	public void OnSubmit()
	{
		if(goToScene)
			return;

		if (lastInputTime > Time.time - inputCooldownTime)
			return;

		lastInputTime = Time.time;

		// Both players (playerCount is 2) must be ready before any advance.
		if (readyPlayers.Count != playerCount)
			return;

		if (trackSelect && trackSelect.gameObject.activeInHierarchy)
		{
			trackSelect.Submit();

			// If no track was selected yet, do nothing
			if (GameState.Get.current.routine == null)
				return;
		}

		// With 3 panels, submits move from 0 to 1 to 2, and a submit on panel 2 starts the battle.
		if (panelIndex < panels.Count - 1)
		{
			ChangePanel(++panelIndex);
		}
		else if (panelIndex == panels.Count - 1)
		{
			// goToScene is never reset here, so every later submit is ignored once "Next" is sent.
			goToScene = true;
			GameState.Get.current.danceMode = DanceMode.FLOOR_BATTLE;
			GlobalSystem.Instance.GlobalFSM.SendEvent("Next");
		}
	}

	void ChangePanel(int x)
	{
		for(int i = 0; i < panels.Count; i++)
		{
			panels[i].gameObject.SetActive(false);
		}

		// Shows panels[panelIndex], so callers update panelIndex before calling.
		panels[panelIndex].gameObject.SetActive(true);
	}

	void OnCharacterReady(PlayerId pid, bool ready)
	{
		if (ready && !readyPlayers.Contains(pid))
		{
			readyPlayers.Add(pid);
		}
		else if (!ready && readyPlayers.Contains(pid))
		{
			readyPlayers.Remove(pid);
		}
	}
}


namespace com.galrarex
{
	public class MultiplayerConfirmation : MonoBehaviour
	{
		public UnityEngine.UI.Image P1;
		public UnityEngine.UI.Image P2;
		public UnityEngine.UI.Image Track;
		public UnityEngine.UI.Text TrackName;

		void OnEnable()
		{
			CharacterId c1 = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P1);
			CharacterId c2 = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P2);

			// If either player has no character, the images are left unchanged.
			if (c1 == CharacterId.NONE || c2 == CharacterId.NONE)
				return;

			P1.sprite = GameData.Get.GetCharacterConfig(c1).fullsizeSprite;
			P2.sprite = GameData.Get.GetCharacterConfig(c2).fullsizeSprite;

			// The track icon and name are filled only once a routine has been chosen.
			if (GameState.Get.current.routine != null)
			{
				Track.sprite = GameState.Get.current.routine.icon;
				TrackName.text = GameState.Get.current.routine.routineName;
			}
		}
	}
}
