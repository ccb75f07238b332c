/*
 * Runs a timed tap-along minigame for one or two characters, scoring taps against a 32-step target
 * pattern over up to four sections. Each SetData call stores one section's pattern in the data
 * array and starts PlayChorusSection, which plays a lead-in and then sweeps a highlight across the
 * segments for two bars. While the component is enabled, OnAcceptedInput maps each tap to a
 * segment by elapsed time and records a hit or an error for that player in the current section.
 * Finish stops the latest section coroutine and starts ResultsCoroutine, which grades sections 0
 * and 2 only, shows the results and then hides the object. Initialize must supply the characters
 * before the first SetData, because that call builds each player's records from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.galrarex.fx;
using com.galrarex.rumble;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace com.galrarex {
	/// <summary>
	/// Component on a chorus UI object; going inactive marks the end of a chorus, so the next
	/// SetData starts a fresh one.
	/// </summary>
	[Obsolete("See ChorusGame")]
	public class ChorusRhythmGame : MonoBehaviour {
		[SerializeField] public Transform chorusBars;
		[SerializeField] public Transform chorusBarsNoTargets;
		[SerializeField] public Transform fills;
		[SerializeField] public Transform fillsNoTargetsTop;
		[SerializeField] public Transform fillsNoTargetsBottom;
		[SerializeField] public Transform borders;
		[SerializeField] public Text instructionText;
		[SerializeField] public ChorusTapMeter chorusTapMeterPrefab;
		[SerializeField] public RectTransform graphicPlayhead;
		[SerializeField] public Image topIcon;
		[SerializeField] public Image bottomIcon;
		[SerializeField] public ScoreVisual scoreVisualPrefab;
		[SerializeField] public bool doIconPlayhead;
		[SerializeField] public bool doGraphicPlayhead;
		[SerializeField] public Color normalColor = Color.gray;
		[SerializeField] public Color hightlightColor = Color.white;
		[SerializeField] public Color successColor = Color.yellow;
		[SerializeField] public Color errorColor = Color.red;
		[Header("1 player results")] [SerializeField]
		public GameObject singleplayerResultsObj;

		[SerializeField] public TextMeshProUGUI multiplayerResultsHeader;
		public ChorusResultsUI singlePlayerResultsUI;

		[Header("2 player results")] [SerializeField]
		public GameObject multiplayerResultsObj;

		public ChorusResultsUI[] multiplayerResultsUI;

		[Serializable]
		public class ChorusSegment {
			public Image	  bgTop;
			public Image	  bgBottom;
			public Image	  label;
			public Image	  border;
			public bool		  isTarget;

			public ChorusSegment ( Image bgTopSprite , Image bgBottomSprite , Image labelSprite , Image borderSprite ) {
				this.bgTop = bgTopSprite;
				this.bgBottom = bgBottomSprite;
				this.label = labelSprite;
				this.border = borderSprite;
			}

			/// <summary>
			/// Player id 0 tints both halves, 1 only the top and 2 only the bottom; any other value
			/// changes nothing.
			/// </summary>
			public void Highlight ( Color c , int pid ) {
				if ( pid == 0 ) {
					bgTop.color = c;
					bgBottom.color = c;
				}
				else if ( pid == 1 ) {
					bgTop.color = c;
				}
				else if ( pid == 2 ) {
					bgBottom.color = c;
				}
			}
		}

		/// <summary>
		/// Per-section record: hits is the target pattern, and playerHits and playerErrors hold 32
		/// per-segment flags for each player id, created in SetData.
		/// </summary>
		public class ChorusSectionData
		{
			public List<bool> hits;
			public Dictionary<int , List<bool>> playerHits = new Dictionary<int ,List<bool>> ();
			public Dictionary<int , List<bool>> playerErrors = new Dictionary<int , List<bool>> ();
			public int totalPossibleHits;
			
			/// <summary>
			/// Counts the set flags, e.g. hits on segments 0, 4 and 9 give 3; an id with no entry
			/// throws KeyNotFoundException.
			/// </summary>
			public int GetHitsForPlayer(int playerId) {
				return playerHits[playerId].Where(b => b == true).Count();
			}

			public int GetErrorsForPlayer(int playerId) {
				return playerErrors[playerId].Where(b => b == true).Count();
			}
		}

		[Serializable]
		public class ChorusResultsUI
		{
			public Image				icon;
			public TextMeshProUGUI		bonusLabel;
			public TextMeshProUGUI		detailsLabel;
			public ParticleSystem		burst;
		}

		private Character[]					   	characters;
		private List<ChorusTapMeter>			tapMeters;
		private List<ChorusSegment>				beatSegments;
		private List<Image>						beatSegmentsNoTargets;
		private float							startTime;
		/// <summary>
		/// Both lengths are in seconds, e.g. at 0.5 s per beat a bar is 2 s and a segment 0.125 s,
		/// so two bars span 32 segments.
		/// </summary>
		private float							barDuration;
		private float							segmentDuration;
		/// <summary>
		/// Segment highlighted last, used to restore its colour when the sweep moves on.
		/// </summary>
		private int								lastIndex;
		/// <summary>
		/// -1 before the first lead-in, 0 from near its end, then raised by each later section;
		/// indexes data.
		/// </summary>
		private int								currentSection;
		private int								chorusNumber;
		private ChorusSectionData[]				data;
		private ChorusScoreType					currentScoreType;
		private Coroutine						theCoroutine;

		private bool							allowInteraction;
		private ScoreVisualObjectPooler			scoreVisualObjectPool;
		/// <summary>
		/// Slot in data that the latest SetData wrote to.
		/// </summary>
		private int								lastDataReceived;

		private void Awake () {
			barDuration = GlobalSystem.Instance.metronome.TimePerBeat * 4f;
			segmentDuration = GlobalSystem.Instance.metronome.TimePerBeat / 4f;

			// Each fills child needs at least three children (top background, bottom background,
			// label), and borders needs at least as many children as fills.
			beatSegments = new List<ChorusSegment> ( fills.childCount );
			for ( int i = 0 ; i < fills.childCount ; i++ ) {
				beatSegments.Add (
					new ChorusSegment (
						fills.GetChild ( i ).GetChild ( 0 ).GetComponent<Image> () ,
						fills.GetChild ( i ).GetChild ( 1 ).GetComponent<Image> () ,
						fills.GetChild ( i ).GetChild ( 2 ).GetComponent<Image> () ,
						borders.GetChild ( i ).GetComponent<Image> ()
					)
				);
			}

			// Top images come first, then bottom; the sweep indexes this list by segment number.
			beatSegmentsNoTargets = new List<Image> ( fillsNoTargetsTop.childCount + fillsNoTargetsBottom.childCount );
			for ( int i = 0 ; i < fillsNoTargetsTop.childCount ; i++ ) {
				beatSegmentsNoTargets.Add ( fillsNoTargetsTop.GetChild ( i ).GetComponent<Image> () );
			}
			for ( int i = 0 ; i < fillsNoTargetsBottom.childCount ; i++ ) {
				beatSegmentsNoTargets.Add ( fillsNoTargetsBottom.GetChild ( i ).GetComponent<Image> () );
			}

			// Four section slots; only slots 0 and 2, the target sections, are graded.
			data = new[] {new ChorusSectionData() , new ChorusSectionData() , new ChorusSectionData() , new ChorusSectionData()};

			var pool = new GameObject ();
			pool.name = "PoolParent";
			pool.transform.SetParent ( transform , false );
			// Score popups come from a pool of 128 under a child of this object, so OnDisable can
			// deactivate them all.
			scoreVisualObjectPool = new ScoreVisualObjectPooler ( 128 , scoreVisualPrefab , pool.transform );
		}

		private void OnEnable () {
			InputBase.OnAcceptedInput += OnAcceptedInput;
		}

		/// <summary>
		/// Unsubscribing stops taps from being scored while hidden; pooled popups are also
		/// deactivated.
		/// </summary>
		private void OnDisable () {
			InputBase.OnAcceptedInput -= OnAcceptedInput;
			scoreVisualObjectPool.DeactivateAll ();
		}

		public void Initialize ( Character[] c ) {
			this.characters = c;

			// With one character only the bottom icon shows; with two, character 0 is bottom and
			// character 1 top. Other counts leave the icons as they were.
			if ( doIconPlayhead ) {
				if ( c.Length == 1 ) {
					topIcon.gameObject.SetActive ( false );
					bottomIcon.gameObject.SetActive ( true );
					bottomIcon.sprite = c[0].config.portraitSprite;
				}
				else if ( c.Length == 2 ) {
					topIcon.gameObject.SetActive ( true );
					bottomIcon.gameObject.SetActive ( true );
					topIcon.sprite = c[1].config.portraitSprite;
					bottomIcon.sprite = c[0].config.portraitSprite;
				}
			}
			else {
				topIcon.gameObject.SetActive ( false );
				bottomIcon.gameObject.SetActive ( false );
			}
		}

		/// <summary>
		/// "*" means every one of the 32 segments is a target; a 32-character string marks a target
		/// with '1' and anything else as empty. Any other length logs a warning and is dropped.
		/// </summary>
		public void SetData ( string chorusData ) {
			List<bool> data = new List<bool> ( 32 );
			if ( chorusData == "*" ) {
				for ( int i = 0 ; i < 32 ; i++ ) {
					data.Add ( true );
				}
			}
			else if ( chorusData.Length == 32 ) {
				for ( int i = 0 ; i < 32 ; i++ ) {
					data.Add ( chorusData[i] == '1' );
				}
			}
			else {
				Debug.LogWarning ( "Oops! Chorus data was badly formatted!" );
				return;
			}

			SetData ( data );
		}

		public void SetData ( List<bool> hits ) {
			// An inactive object means a new chorus: reset the slot and section counters and give
			// every player 32 cleared hit and error flags in all four sections.
			if ( !this.gameObject.activeSelf ) {
				chorusNumber += 1;

				singleplayerResultsObj.SetActive ( false );
				multiplayerResultsObj.SetActive ( false );

				this.gameObject.SetActive ( true );

				lastDataReceived = 0;
				currentSection = -1;
				
				for ( int i = 0 ; i < this.data.Length ; i++ ) {
					foreach ( var character in this.characters ) {
						data[i].playerHits[(int) character.pid] = Enumerable.Repeat ( false , 32 ).ToList ();
						data[i].playerErrors[(int) character.pid] = Enumerable.Repeat ( false , 32 ).ToList ();
					}
				}
			}
			else {
				// While active, each further call fills the next slot.
				lastDataReceived++;
			}
			
			StringBuilder s = new StringBuilder ();
			for ( int i = 0 ; i < hits.Count ; i++ ) {
				s.Append ( hits[i] ? " X" : " -" );
			}

			Debug.Log ( "Initialize ChorusRhythmGame time=" + Time.time + " data:" + s);
			
			data[lastDataReceived].hits = hits;
			data[lastDataReceived].totalPossibleHits = data[lastDataReceived].hits.Where ( b => b == true ).Count ();
			// Every call starts its own coroutine, and theCoroutine keeps only the latest, for
			// Finish to stop.
			theCoroutine = StartCoroutine ( PlayChorusSection ( hits ) );
		}

		private IEnumerator PlayLeadIn ( float leadInDuration ) {
			if ( doGraphicPlayhead ) {
				graphicPlayhead.gameObject.SetActive ( true );
			}

			float leadInStartTime = Time.time;
			// Over the lead-in the bars grow from 0.4 to full scale and the playheads slide from x
			// -886 to -440.
			while ( Time.time < leadInStartTime + leadInDuration ) {
				float t = ( Time.time - leadInStartTime ) / leadInDuration;
				chorusBars.localScale = Vector3.Lerp ( new Vector3 ( 0.4f , 0.4f , 0.4f ) , Vector3.one , t );
				if ( doIconPlayhead ) {
					topIcon.rectTransform.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 260f );
					bottomIcon.rectTransform.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 135f );
				}
				if ( doGraphicPlayhead ) {
					graphicPlayhead.parent.localScale = Vector3.Lerp ( new Vector3 ( 0.4f , 0.4f , 0.4f ) , Vector3.one , t );
					graphicPlayhead.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 195f );
				}

				// In the last half beat, startTime is set to the lead-in's end and taps are
				// accepted for section 0. An early tap gives a negative elapsed time, which
				// OnAcceptedInput clamps to segment 0; e.g. at 0.5 s per beat the 1 s lead-in
				// opens input after 0.75 s.
				if ( Time.time > leadInStartTime + leadInDuration - (GlobalSystem.Instance.metronome.TimePerBeat / 2f) ) {
					startTime = leadInStartTime + leadInDuration;
					currentSection = 0;
					allowInteraction = true;
				}

				yield return null;
			}

			chorusBars.localScale = Vector3.one;
			if ( doGraphicPlayhead ) {
				graphicPlayhead.gameObject.SetActive ( false );
			}
		}

		/// <summary>
		/// Same playhead slide as PlayLeadIn, without scaling the bars.
		/// </summary>
		private IEnumerator PlayheadLeadIn ( float leadInDuration ) {
			if ( doGraphicPlayhead ) {
				graphicPlayhead.gameObject.SetActive ( true );
			}

			float leadInStartTime = Time.time;
			while ( Time.time < leadInStartTime + leadInDuration ) {
				float t = ( Time.time - leadInStartTime ) / leadInDuration;
				if ( doIconPlayhead ) {
					topIcon.rectTransform.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 260f );
					bottomIcon.rectTransform.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 135f );
				}
				if ( doGraphicPlayhead ) {
					graphicPlayhead.anchoredPosition = new Vector2 ( Mathf.Lerp ( -886f , -440f , t ) , 195f );
				}

				yield return null;
			}

			if ( doGraphicPlayhead ) {
				graphicPlayhead.gameObject.SetActive ( false );
			}
		}

		private IEnumerator PlayChorusSection ( List<bool> hits ) {
			float leadInDuration = GlobalSystem.Instance.metronome.TimePerBeat * 2f;
			// Only the first section plays the full lead-in, which itself sets currentSection to
			// 0.
			if ( currentSection < 0 ) // lead in
			{
				if ( currentSection < 0 ) {
					allowInteraction = false;
				}

				ShowChorusBars ( currentSection + 1 , hits );
				ShowChorusTapMeters ( false );

				yield return StartCoroutine ( PlayLeadIn ( leadInDuration ) );
			}
			else if ( currentSection == 1 ) {
				yield return StartCoroutine ( PlayheadLeadIn ( leadInDuration ) );

				currentSection += 1;
				ShowChorusBars ( currentSection , hits );
				ShowChorusTapMeters ( true );
			}
			else {
				yield return new WaitForSeconds ( leadInDuration );

				currentSection += 1;
				ShowChorusBars ( currentSection , hits );
				ShowChorusTapMeters ( true );
			}

			// The sweep lasts two bars; e.g. with 0.125 s segments, 1.3 s in gives segment 10.
			startTime = Time.time;
			while ( Time.time < startTime + barDuration * 2f ) {
				int currentSegment = (int) ( ( Time.time - startTime ) / ( barDuration / 16f ) );
				// Acts only when the segment changes and is inside the list.
				if ( currentSegment != lastIndex && currentSegment >= 0 && currentSegment < beatSegments.Count ) {
					// move the highlight
					if ( currentSegment == 0 ) {
						beatSegments [ beatSegments.Count - 1 ].bgTop.color = normalColor;
						beatSegments [ beatSegments.Count - 1 ].bgBottom.color = normalColor;
						beatSegmentsNoTargets [ beatSegmentsNoTargets.Count - 1 ].color = normalColor;
					}

					// Even sections use the target bars; only halves still in the normal or
					// highlight colour are swapped, so hit and error tints stay.
					if ( currentSection % 2 == 0 ) {
						// reset color to normal
						if ( beatSegments [ lastIndex ].bgTop.color == hightlightColor ) {
							beatSegments [ lastIndex ].bgTop.color = normalColor;
						}
						if ( beatSegments [ lastIndex ].bgBottom.color == hightlightColor ) {
							beatSegments [ lastIndex ].bgBottom.color = normalColor;
						}

						// highlight new segment
						if ( beatSegments [ currentSegment ].bgTop.color == normalColor ) {
							beatSegments [ currentSegment ].bgTop.color = hightlightColor;
						}
						if ( beatSegments [ currentSegment ].bgBottom.color == normalColor ) {
							beatSegments [ currentSegment ].bgBottom.color = hightlightColor;
						}

						// the tap segment before the targets doesn't get this graphic--so have to do it manually
						if ( currentSegment == 0 ) {
							for ( int i = 0 ; i < characters.Length ; i++ ) {
								if ( data[currentSection].playerHits [ (int) characters [ i ].pid ][0] ) {
									ChorusSegmentFeedback ( 0 , true , i );
								}
								else if ( data[currentSection].playerErrors [ (int) characters [ i ].pid ][0] ) {
									ChorusSegmentFeedback ( 0 , false , i );
								}
							}
						}
					}
					else {
						// Odd sections use the plain bars with a simple highlight move.
						beatSegmentsNoTargets[lastIndex].color = normalColor;
						beatSegmentsNoTargets[currentSegment].color = hightlightColor;
					}
					
					lastIndex = currentSegment;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Stopping the running section ends its sweep before the results take over the coroutine
		/// slot.
		/// </summary>
		public void Finish () {
			if ( theCoroutine != null ) {
				this.StopCoroutine ( this.theCoroutine );
				theCoroutine = null;
			}
			theCoroutine = StartCoroutine ( ResultsCoroutine () );
		}

		private IEnumerator ResultsCoroutine () {
			chorusBars.gameObject.SetActive ( false );
			chorusBarsNoTargets.gameObject.SetActive ( false );
			instructionText.text = string.Empty;

			yield return new WaitForSeconds ( 0.5f * GlobalSystem.Instance.metronome.TimePerBeat );

			int[] hits = new int[characters.Length];
			int[] errors = new int[characters.Length];
			float[] percentages = new float[characters.Length];
			float[] grades = new float[characters.Length];
			string[] bonusText = new string[characters.Length];
			string[] detailText = new string[characters.Length];
			// The graded target total is the sum of sections 0 and 2.
			int totalHits = data[0].totalPossibleHits + data[2].totalPossibleHits;

			for ( int i = 0 ; i < characters.Length ; i++ ) {
				hits[i] = data[0].GetHitsForPlayer((int)characters[i].pid) + data[2].GetHitsForPlayer((int)characters[i].pid);
				errors[i] = data[0].GetErrorsForPlayer ( (int)characters[i].pid ) + data[2].GetErrorsForPlayer ( (int)characters[i].pid ); ;
				// e.g. 27 hits of 30 targets give 0.9, shown by "P0" as a whole percent.
				percentages[i] = (float) hits[i] / totalHits;
				// The second player's panel is right-aligned, so errors come first there.
				if ( i == 1 ) { // right aligned
					bonusText[i] = "<size=50%>" + errors[i] + " ERRORS /<size=80%> " + percentages[i].ToString ( "P0" ) + "\n<size=100%>";
				}
				else { // left aligned
					bonusText[i] = "<size=80%>" + percentages[i].ToString ( "P0" ) + " <size=50%>/ " + errors[i] + " ERRORS\n<size=100%>";
				}

				// Tiers are checked in order and the first match wins: 0.9 with 3 errors is
				// AMAZING (7.5), with 7 errors AWESOME (5), and full hits with 1 error AMAZING.
				if ( percentages[i] == 1 && errors[i] == 0 ) {
					bonusText[i] += "PERFECT!!!!";
					grades[i] = 10f;
				}
				else if ( percentages[i] >= 0.8f && errors[i] < 5 ) {
					bonusText[i] += "AMAZING!";
					grades[i] = 7.5f;
				}
				else if ( percentages[i] >= 0.8f && errors[i] < 10 ) {
					bonusText[i] += "AWESOME!";
					grades[i] = 5f;
				}
				else if ( percentages[i] >= 0.5f && errors[i] < 10 ) {
					bonusText[i] += "GREAT JOB!";
					grades[i] = 2.5f;
				}
				else if ( percentages[i] > 0 ) {
					bonusText[i] += "NICE";
					grades[i] = 0.5f;
				}
				else if ( percentages[i] == 0 ) {
					bonusText[i] += "TRY AGAIN";
					grades[i] = 0f;
				}
				detailText[i] = "HITS\t\t" + hits[i] + "\nERRORS\t\t" + errors[i] + "\nGRADE\t\t" + grades[i];

				// Each character gets the chorus number, grade and counts.
				characters [ i ].RaiseChorusFinished ( this.chorusNumber , grades [ i ] , hits[i] , errors[i] , totalHits );
			}

			if ( characters.Length == 2 ) {
				for ( int i = 0 ; i < characters.Length ; i++ ) {
					multiplayerResultsUI[i].icon.sprite = characters[i].config.portraitSprite;
					multiplayerResultsUI[i].bonusLabel.text = bonusText[i];
					multiplayerResultsUI[i].detailsLabel.text = detailText[i];
					if ( multiplayerResultsUI[i].burst != null ) {
						multiplayerResultsUI[i].burst.gameObject.SetActive ( false );
					}
				}

				multiplayerResultsObj.SetActive ( true );

				yield return new WaitForSeconds ( 4.5f * GlobalSystem.Instance.metronome.TimePerBeat );

				for ( int i = 0 ; i < characters.Length ; i++ ) {
					if ( multiplayerResultsUI[i].burst != null ) {
						multiplayerResultsUI[i].burst.gameObject.SetActive ( true );
					}
					// After 4.5 beats the label changes to the bonus, grade × chorusGradeBonus /
					// 10; e.g. grade 7.5 with a bonus of 100 shows +75.
					multiplayerResultsUI[i].bonusLabel.text = "+" + ( grades[i] * GameData.Get.chorusGradeBonus / 10f );
				}
			}
			else if ( characters.Length == 1 ) {
				singlePlayerResultsUI.bonusLabel.text = bonusText[0];
				singlePlayerResultsUI.detailsLabel.text = detailText[0];
				if ( singlePlayerResultsUI.burst != null ) {
					singlePlayerResultsUI.burst.gameObject.SetActive ( false );
				}
				singleplayerResultsObj.SetActive ( true );

				yield return new WaitForSeconds ( 4.5f * GlobalSystem.Instance.metronome.TimePerBeat );

				if ( singlePlayerResultsUI.burst != null ) {
					singlePlayerResultsUI.burst.gameObject.SetActive ( true );
				}
				singlePlayerResultsUI.bonusLabel.text = "+" + ( grades[0] * GameData.Get.chorusGradeBonus / 10f );
			}
			else {
				this.gameObject.SetActive ( false );
				yield break;
			}

			// Hiding after three more beats lets the next SetData start a new chorus.
			yield return new WaitForSeconds ( 3f * GlobalSystem.Instance.metronome.TimePerBeat );
			this.gameObject.SetActive ( false );
		}

		private void ShowChorusTapMeters ( bool b ) {
		}

		private void ShowChorusBars ( int sectionNum , List<bool> hits ) {
			int numTargets = 0;

			// The pattern must have exactly one flag per segment; otherwise a warning is logged
			// and nothing changes.
			if ( beatSegments.Count == hits.Count ) {
				// Even sections show the bars with targets, odd ones the plain bars.
				if ( sectionNum % 2 == 0 ) {
					chorusBars.gameObject.SetActive ( true );
					chorusBarsNoTargets.gameObject.SetActive ( false );
				}
				else {
					chorusBars.gameObject.SetActive ( false );
					chorusBarsNoTargets.gameObject.SetActive ( true );
				}

				for ( int i = 0 ; i < beatSegments.Count ; i++ ) {
					beatSegments[i].bgTop.color = normalColor;
					beatSegments[i].bgBottom.color = normalColor;
					beatSegments[i].border.gameObject.SetActive ( false );
					beatSegments[i].label.gameObject.SetActive ( hits[i] );
					beatSegments[i].isTarget = hits[i];

					if ( hits[i] ) {
						numTargets++;
					}
				}

				// A pattern that is all targets becomes fast tapping with no labels; any gap makes
				// it target tapping.
				if ( numTargets == hits.Count ) {
					currentScoreType = ChorusScoreType.FAST_TAP;
					instructionText.gameObject.SetActive ( true );
					instructionText.text = "TAP AS FAST AS YOU CAN!";

					for ( int i = 0 ; i < beatSegments.Count ; i++ ) {
						beatSegments[i].label.gameObject.SetActive ( false );
					}
				}
				else {
					currentScoreType = ChorusScoreType.TARGET_TAP;
					instructionText.gameObject.SetActive ( true );
					instructionText.text = "TAP ON TARGET!";
				}


			}
			else {
				Debug.LogWarning ( "ChorusData (" + hits.Count + ") doesn't match number of beat segments (" + beatSegments.Count + ")!" );
			}
		}

		private void OnAcceptedInput ( PressedButton button , int cid )
		{
			if ( !allowInteraction ) {
				return;
			}

			// Only button presses count, and only from a cid matching one character's pid.
			if ( ( button & InputBase.ANY_BUTTON ) == 0 ) {
				return;
			}
			
			Character character = null;
			for ( int i = 0 ; i < characters.Length ; i++ ) {
				if ( (int) characters [ i ].pid == cid ) {
					character = characters [ i ];
					break;
				}
			}
			if ( character == null ) {
				return;
			}

			// Elapsed time in segments. E.g. a tap 1.32 s in at 0.125 s per segment gives 10.56,
			// which rounds to 11 with neighbour 10. If 11 is not a target, 10 is, and 0.56 is
			// under ChorusAccuracyThreshold, the tap goes to 10.
			float elapsedBeat = ( Time.time - startTime ) / ( barDuration / 16 );
			int actualBeat = Mathf.RoundToInt ( elapsedBeat );
			actualBeat = Extensions.Clamp ( actualBeat , 0 , beatSegments.Count - 1 );
			int closestNeighbor = elapsedBeat < actualBeat ? actualBeat - 1 : actualBeat + 1;
			closestNeighbor = Extensions.Clamp ( closestNeighbor , 0 , beatSegments.Count - 1 );
			if ( !beatSegments [ actualBeat ].isTarget && beatSegments [ closestNeighbor ].isTarget
					&& Mathf.Abs ( elapsedBeat - closestNeighbor ) < GameData.Get.ChorusAccuracyThreshold ) {
				actualBeat = closestNeighbor;
			}

			// Each segment scores at most one hit and one error per player; repeat taps on it are
			// ignored.
			if ( beatSegments[actualBeat].isTarget ) {
				if ( !this.data[currentSection].playerHits [ cid ] [ actualBeat ] ) {
					ChorusSegmentFeedback ( actualBeat , true , cid );
					character.RaiseChorusHit ( currentScoreType );
					this.data[currentSection].playerHits [ cid ] [ actualBeat ] = true;
					AudioManager.Get.PlaySoundEffect ( "FK_SFX_A61_CHORUS_BELL_SPARKLE" , 0f );
				}
			}
			else {
				if ( !this.data[currentSection].playerErrors[cid][actualBeat]) {
					ChorusSegmentFeedback ( actualBeat , false , cid );
					this.data[currentSection].playerErrors [ cid ] [ actualBeat ] = true;
				}
			}

			// A tap within the threshold of the end also counts for segment 0 of the next section,
			// as a hit or an error by that section's pattern, so its SetData must already have
			// run.
			if ( elapsedBeat > 32f - GameData.Get.ChorusAccuracyThreshold && currentSection + 1 < this.data.Length ) {
				Debug.LogWarning ( "player tapped early for next section. hits[0]=" + this.data[currentSection + 1].hits[0] );
				if ( this.data[currentSection + 1].hits [ 0 ] ) {
					this.data[currentSection + 1].playerHits [ cid ] [ 0 ] = true;
					character.RaiseChorusHit ( currentScoreType );
					if ( !this.data[currentSection].playerHits[cid][actualBeat]) {
						AudioManager.Get.PlaySoundEffect ( "FK_SFX_A61_CHORUS_BELL_SPARKLE" , 0f );
					}
				}
				else {
					this.data[currentSection + 1].playerErrors[cid][0] = true;
				}
			}
		}

		/// <summary>
		/// Success shows a bonus popup and tints in the player's colour (p2Color for cid 2, else
		/// p1Color). An error rumbles and holds the error colour for one segment, then fades to
		/// normal over seven; e.g. 0.125 s held, then 0.875 s of fade.
		/// </summary>
		private void ChorusSegmentFeedback ( int segment , bool suceess , int cid ) {
			if ( suceess ) {
				ShowChorusBonus ( segment, cid );
				beatSegments [ segment ].Highlight ( cid == 2 ? GameData.Get.p2Color : GameData.Get.p1Color, cid );
			}
			else {
				RumbleManager.Get.Play ( cid, RumbleTrigger.ChorusError );
				beatSegments [ segment ].Highlight ( errorColor, cid );
				Waiters.Wait ( segmentDuration , beatSegments [ segment ].bgTop.gameObject ).ThenInterpolate ( segmentDuration * 7f , t => beatSegments [ segment ].Highlight ( Color.Lerp ( errorColor , normalColor , t ) , cid ) );
			}
		}

		private void NextCharacterPose () {
		}

		private void ShowChorusBonus ( int closestIndex , int cid ) {
			ScoreVisual bonus;
			// The bonus amount depends on the score type; any other type shows no popup.
			if ( currentScoreType == ChorusScoreType.TARGET_TAP ) {
				bonus = this.scoreVisualObjectPool.GetObject ();
				bonus.Initialize ( GameData.Get.ChorusTargetBonus );
			}
			else if ( currentScoreType == ChorusScoreType.FAST_TAP ) {
				bonus = this.scoreVisualObjectPool.GetObject ();
				bonus.Initialize ( GameData.Get.ChorusFastTapBonus );
			}
			else {
				return;
			}

			bonus.transform.position = beatSegments[closestIndex].bgTop.transform.position;

			FxMoveAndFadeUI moveAndFade = bonus.GetComponent<FxMoveAndFadeUI> ();
			moveAndFade.duration = bonus.duration;
			moveAndFade.velocity = bonus.velocity;
			// Players with cid above 1 get the popup moving the opposite way.
			if ( cid > 1 ) {
				moveAndFade.velocity *= -1f;
			}

			bonus.gameObject.SetActive ( true );
			// After one second the popup is hidden and returned to the pool.
			Waiters.Wait ( 1f , gameObject ).Then ( () => {
				bonus.gameObject.SetActive ( false );
				this.scoreVisualObjectPool.ReleaseObject ();
			} );
		}
	}
}
