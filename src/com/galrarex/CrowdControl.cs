using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace com.galrarex {
	[ExecuteInEditMode]
	public class CrowdControl : MonoBehaviour {
		public CrowdAnimator recruitCharacterPlaceholder;
		public List<CrowdAnimator> crewCharacters;

		public int crowdSize = 1;
		public bool doPooling = true;
		[HideInInspector] public Color spriteColor = Color.white;
		[HideInInspector] public float saturation = 1; // lower values make it more grey-scale

		private bool enableCrowdReactions = false;
		private List<CrowdAnimator> currentCrowd;
		private CrowdAnimator crowdRequestCharacter;
		
		void OnEnable() {
			Dance.OnRoundStart += OnRoundStart;
			Dance.OnRoundEnd += OnRoundEnd;

			Dance.OnDanceStart += OnDanceStart;
			Dance.OnDanceEnd += OnDanceEnd;
			Dance.OnResults += OnResults;

			Dance.OnChorusBegan += OnChorusBegan;
			Dance.OnChorusEnded += OnChorusEnded;

			Character.OnMoveTriggered       += OnMoveTriggered;
			Character.OnMovePerformed       += OnMovePerformed;

			CrowdRequests.OnCrowdRequestDisable += OnCrowdRequestDisable;
		}

		void OnDisable() {
			Dance.OnRoundStart -= OnRoundStart;
			Dance.OnRoundEnd -= OnRoundEnd;

			Dance.OnDanceStart -= OnDanceStart;
			Dance.OnDanceEnd -= OnDanceEnd;
			Dance.OnResults -= OnResults;

			Dance.OnChorusBegan -= OnChorusBegan;
			Dance.OnChorusEnded -= OnChorusEnded;

			Character.OnMoveTriggered       -= OnMoveTriggered;
			Character.OnMovePerformed       -= OnMovePerformed;

			CrowdRequests.OnCrowdRequestDisable -= OnCrowdRequestDisable;
		}

		// Use this for initialization
		public void Start () {
			Refresh ();
			if(Application.isPlaying) {

				if (recruitCharacterPlaceholder && GameState.Get.current.danceMode == DanceMode.SINGLE && GameState.Get.current.opponentCharacterId != CharacterId.NONE) {
					Debug.LogWarning ("placing character in crowd: " + GameState.Get.current.opponentCharacterId);
					recruitCharacterPlaceholder.SetCrowdCharacter (GameState.Get.current.opponentCharacterId.ToString ().ToLower ());
				}

				if (crewCharacters.Count > 0) {
					Debug.LogWarning ("Disable crew characters in crowd that are dancing.");
					CharacterId pchar =  GameState.Get.current.GetCharacterForPlayer(PlayerId.SINGLE);
					if (pchar == CharacterId.NONE) { // if single player or 2 player.
						pchar = GameState.Get.current.GetCharacterForPlayer(PlayerId.P1); 
					}
					CharacterId p2char = GameState.Get.current.GetCharacterForPlayer(PlayerId.P2); 

					// check each player in the scene to see who is dancing/competiting.
					for (int i = 0; i < crewCharacters.Count; i++) {
						CrowdAnimator c = crewCharacters [i];
						if (pchar != CharacterId.NONE && pchar == c.crewCharacterId ||
							p2char != CharacterId.NONE && p2char == c.crewCharacterId) {
							c.gameObject.SetActive (false);
						}
					}

				}

				SetCrowdAnimating (false);
			}
		}

		void OnDanceStart() {
			SetCrowdAnimating (true);
		}

		void OnDanceEnd() {
			Debug.Log ("crowd got dance end");
			SetCrowdCheer (-1);
			enableCrowdReactions = false;	
		}

		void OnResults() {
			SetCrowdAnimating(false);
		}

		void OnRoundStart(PlayerId pid) {
			enableCrowdReactions = true;
		}

		void OnRoundEnd(PlayerId pid) {
		}

		void OnChorusBegan() {
		}

		void OnChorusEnded(bool resumeDancing) {
		}

		void OnCrowdRequestDisable(float value) {
			if(value > 0) {
				SetCrowdCheer(2);
			}
		}

		void OnMovePerformed() {
			if (enableCrowdReactions && crowdSize > 0) {
				if(doPooling) {
					AdvanceRandomCrowdToCheer (UnityEngine.Random.Range (0.5f, 1.5f));
				} else {
					SetCrowdCheer(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 2);
				}
			}
		}

		void OnMoveTriggered(float duration) {
			if (enableCrowdReactions && crowdSize > 0) {	
				if(doPooling) {
					AdvanceRandomCrowdToReady (-1f);
				} else {
					SetCrowdReady (-1);
				}
			}
		}

		public void Refresh() {
			currentCrowd = new List<CrowdAnimator>( FindObjectsOfType<CrowdAnimator>() );

			Debug.Log ("setting sturation to " + saturation);
			SetSpriteTint (spriteColor);
			SetSaturation (saturation);
		}

		public void SetSpriteTint(Color c) {
			this.spriteColor = c;
			
			CrowdAnimator[] crowds = GetComponentsInChildren<CrowdAnimator> (true);
			for (int i=0; i<crowds.Length; i++) {
				crowds[i].SetTint(c);
			}
		}

		public void SetSaturation(float s) 
		{
			MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock ();
			int tintID = Shader.PropertyToID ("_Saturation");
			this.saturation = s;
			
			SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer> (true);
			for (int i=0; i<renderers.Length; i++) {
				renderers [i].GetPropertyBlock (propertyBlock);
				propertyBlock.SetFloat (tintID, this.saturation);
				renderers [i].SetPropertyBlock (propertyBlock);
			}			
		}

		public void AdvanceRandomCrowdToReady(float duration) 
		{
			currentCrowd.Shuffle();
			List<CrowdAnimator> tempCrowd = currentCrowd.GetRange(0,Math.Min(5, currentCrowd.Count));
			int steps = tempCrowd.Count;

			for (int i=0; i < steps; i++) {
				tempCrowd [i].AdvanceToReady (duration);
			}
		}

		public void AdvanceRandomCrowdToCheer(float duration) 
		{
			currentCrowd.Shuffle ();
			List<CrowdAnimator> tempCrowd = currentCrowd.GetRange(0,Math.Min(5, currentCrowd.Count));
			int steps = tempCrowd.Count;
			
			for (int i=0; i < steps; i++) {
				tempCrowd [i].AdvanceToCheer (duration);
			}
		}

		public void SetCrowdAnimating(bool isAnimating) 
		{
			for (int i = 0; i < currentCrowd.Count; i++) {
				currentCrowd[i].isAnimating = isAnimating;
			}
		}
		
		public void SetCrowdIdle() 
		{
			for (int i = 0; i < currentCrowd.Count; i++) {
				currentCrowd[i].DoIdle(-1);
			}
		}
		
		public void SetCrowdReady(float duration) 
		{
			for (int i=0; i < currentCrowd.Count; i++) {
				currentCrowd[i].DoReady(duration);
			}	
		}	

		public void SetCrowdCheer(float duration) 
		{
			for (int i=0; i < currentCrowd.Count; i++) {
				currentCrowd[i].DoCheer(duration);			
			}	
		}	
	}
}
