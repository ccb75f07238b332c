/*
 * Runs a timed tap-along rhythm round over bars of 16 segments each, then scores and shows results
 * per player. Initialize or InitializeFromKoreography builds a flat segment list (segment index =
 * bar * 16 + position) and marks target segments from pattern strings, adding the scored ones to
 * totalHits. Begin resets per-player hit and error arrays and starts PlayChorusSection, which
 * plays a one-bar lead-in and then moves bars on screen, switches the score type and highlights
 * the segment under the current time. OnAcceptedInput maps each press to a segment using startTime
 * and latencyOffset while allowInteraction is set, and records a hit or an error. Finish stops the
 * timeline and runs ResultsCoroutine, which grades hits and errors and then deactivates the
 * object. The order needed is an initialize call, then Begin, then Finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.galrarex.fx;
using com.galrarex.rumble;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace com.galrarex
{
  /// <summary>
  /// MonoBehaviour that owns the chorus bars, the segment state and the results panels; input
  /// arrives through a static event subscribed in OnEnable.
  /// </summary>
  public class ChorusGame : MonoBehaviour
  {
    /// <summary>
    /// When false, ResultsCoroutine only hides the bars and stops, so no grading is done and
    /// RaiseChorusFinished is never called.
    /// </summary>
    [HideInInspector]
    public bool showResults = true;
    public RectTransform leadInBar;
    public RectTransform[] chorusBars;
    public Sprite targetSprite;
    public Sprite questionSprite;  //What interval does this take place on?
    public TextMeshProUGUI instructionText;
    public Image topIcon; //Icon that appears above the segment we're currently testing
    public Image bottomIcon; //Icon that appears below the segment we're currently testing
    /// <summary>
    /// The two on-screen slots for the visible pair of bars; bars slide in from 230 units below a
    /// slot and leave to 230 units above it.
    /// </summary>
    public Vector2 barPosA = new Vector2(5f, 50f);
    public Vector2 barPosB = new Vector2(5f, -65f);
    public ScoreVisual scoreVisualPrefab;
    public Color normalColor = Color.gray;
    public Color hightlightColor = Color.white;
    public Color errorColor = Color.red;

    [Header("1 player results")] public GameObject singleplayerResultsObj;
    public TextMeshProUGUI multiplayerResultsHeader;
    public ChorusResultsUI singlePlayerResultsUI;

    [Header("2 player results")] public GameObject multiplayerResultsObj;
    public ChorusResultsUI[] multiplayerResultsUI;

    //For the Koreography Instantiation
    [Header("For Koreographer Instantiation")]
    public RectTransform chorusBarPrefab;

    /// <summary>
    /// Indexed by the player id clamped to 0..2, so ids above 2 reuse the last entry.
    /// </summary>
    readonly string[] feedbackSfx = {
      "FK_SFX_A61_CHORUS_BELL_SPARKLE",
      "FK_SFX_A61_CHORUS_BELL_SPARKLE_LEFT",
      "FK_SFX_A61_CHORUS_BELL_SPARKLE_RIGHT"
    };

    Character[] characters;
    /// <summary>
    /// Keyed by player id cast to int, with one flag per segment; both dictionaries are rebuilt on
    /// every Begin.
    /// </summary>
    Dictionary<int, bool[]> playerHits = new Dictionary<int, bool[]>();
    Dictionary<int, bool[]> playerErrors = new Dictionary<int, bool[]>();
    List<ChorusSegment> beatSegments;
    Image[] leadInSegments;
    /// <summary>
    /// Time at which segment 0 of the first scored bar begins; input mapping and the highlight loop
    /// both measure from it.
    /// </summary>
    float startTime;
    /// <summary>
    /// Four beats per bar and a quarter beat per segment, so 16 segments per bar; at 0.5 s per beat
    /// a bar is 2 s and a segment is 0.125 s.
    /// </summary>
    float barDuration;
    float segmentDuration;
    /// <summary>
    /// Number of counted target segments, used as the denominator of each player's hit percentage.
    /// </summary>
    int totalHits;
    /// <summary>
    /// Increases only when Begin reactivates an inactive object, and is passed to
    /// RaiseChorusFinished.
    /// </summary>
    int chorusNumber;
    /// <summary>
    /// Stays -1 through the lead-in, then counts bars from 0 as the timeline advances.
    /// </summary>
    int currentBar;
    ChorusScoreType currentScoreType;
    Coroutine theCoroutine;
    bool allowInteraction;
    ScoreVisualObjectPooler scoreVisualObjectPool;
    /// <summary>
    /// Error-fade waiters are tied to this object; Begin and Finish destroy it.
    /// </summary>
    GameObject waiterObject;
    /// <summary>
    /// Subtracted from elapsed time before it is turned into a segment index, which delays the
    /// mapping by that many seconds.
    /// </summary>
    float latencyOffset;

    void Awake()
    {
      // Durations are computed once here from the metronome's TimePerBeat.
      barDuration = GlobalSystem.Instance.metronome.TimePerBeat * 4;
      segmentDuration = GlobalSystem.Instance.metronome.TimePerBeat / 4;

      // Bars stay hidden until PlayChorusSection shows them.
      leadInBar.gameObject.SetActive(false);
      for (var i = 0; i < chorusBars.Length; i++)
      {
        chorusBars[i].gameObject.SetActive(false);
      }

      //build object pool
      var parent = new GameObject();
      parent.name = "PoolParent";
      parent.transform.SetParent(transform, false);

      // Pool of 128 score visuals parented under a "PoolParent" child of this object.
      scoreVisualObjectPool = new ScoreVisualObjectPooler(128, scoreVisualPrefab, parent.transform);
    }

    void OnEnable()
    {
      InputBase.OnAcceptedInput += OnAcceptedInput;
    }

    void OnDisable()
    {
      InputBase.OnAcceptedInput -= OnAcceptedInput;
      // Clears any score visuals still shown when the object is hidden, including at the end of
      // ResultsCoroutine.
      scoreVisualObjectPool.DeactivateAll();
    }

    public void Initialize(Character[] c, string chorusData)
    {
      // On empty data the method returns before any state is set.
      if (string.IsNullOrEmpty(chorusData))
      {
        Debug.LogWarning("Chorus data for location is empty! Cannot initialize chorus.");
        return;
      }

      characters = c;
      beatSegments = new List<ChorusSegment>(chorusBars.Length * chorusBars[0].childCount);
      for (var i = 0; i < chorusBars.Length; i++)
      {
        // Child 1 of each bar holds the segment objects; each segment's children 0, 1 and 2 are
        // the bottom background, the top background and the label.
        for (var j = 0; j < chorusBars[i].GetChild(1).childCount; j++)
        {
          var s = new ChorusSegment();
          s.bgBottom = chorusBars[i].GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>();
          s.bgTop = chorusBars[i].GetChild(1).GetChild(j).GetChild(1).GetComponent<Image>();
          s.label = chorusBars[i].GetChild(1).GetChild(j).GetChild(2).GetComponent<Image>();

          // Assumes 16 segments per bar: segment 3 of bar 2 gets index 35.
          s.index = i * 16 + j;
          beatSegments.Add(s);
          // Bars 2, 3, 6 and 7 (indexes 32–63 and 96–127) show the question sprite; the rest show
          // the target sprite.
          if ((s.index >= 16 * 2 && s.index < 16 * 4) || (s.index >= 16 * 6 && s.index < 16 * 8))
          {
            s.label.sprite = questionSprite;
          }
          else
          {
            s.label.sprite = targetSprite;
          }
        }
      }

      leadInSegments = leadInBar.GetChild(1).GetComponentsInChildren<Image>(true);
      totalHits = 0;
      // Bars are numbered from 1 here. The first 16 characters drive bars 1 and 5 and the rest
      // drive bars 2 and 6, so the data needs at least 32 characters and at least 8 bars must
      // exist. Bars 3, 4, 7 and 8 get "*", which marks every segment as a target without adding to
      // totalHits.
      SetChorusHits(1, chorusData.Substring(0, 16));
      SetChorusHits(2, chorusData.Substring(16));
      SetChorusHits(3, "*");
      SetChorusHits(4, "*");
      SetChorusHits(5, chorusData.Substring(0, 16));
      SetChorusHits(6, chorusData.Substring(16));
      SetChorusHits(7, "*");
      SetChorusHits(8, "*");
      Debug.Log($"Chorus initialized with {chorusBars.Length} bars = {beatSegments.Count} beatSegments, totalHits={totalHits}, data: {chorusData}");
    }

    public void InitializeFromKoreography(Character[] c, List <string> chorusData)
    {
      if (chorusData == null || chorusData.Count == 0)
      {
        Debug.LogWarning("Chorus data for location is empty! Cannot initialize chorus.");
        return;
      }

      // Each data entry builds two bars with the same pattern, so the bar count is always twice
      // the entry count.
      characters = c;
      totalHits = 0;

      ///HACK - always create even number of bar prefabs so that we can instantiate them in pairs
      //per the chorus game logic
      chorusBars = new RectTransform[chorusData.Count * 2];
      beatSegments = new List<ChorusSegment>(chorusData.Count * 32); //16 beats per bar * 2 bars per dataset
      // Includes inactive Images under the lead-in bar's child 1.
      leadInSegments = leadInBar.GetChild(1).GetComponentsInChildren<Image>(true);

      var index = 0;
      for (var i = 0; i < chorusData.Count; i++)
      {
        chorusBars[index] = CreateChorusBar(index, chorusData[i]);
        chorusBars[index + 1] = CreateChorusBar(index + 1, chorusData[i]);
        index += 2;
      }
      Debug.LogFormat("Chorus initialized with {0} bars, {1} beatSegments, {2} totalHits", chorusBars.Length, beatSegments.Count, totalHits);
    }

    RectTransform CreateChorusBar(int i, string data)
    {
      // Each bar is parented to this transform with worldPositionStays false, so it keeps the
      // prefab's local layout.
      var bar = Instantiate(chorusBarPrefab);
      bar.name = "Bar " + i;
      bar.SetParent(transform, false);
      for (var j = 0; j < bar.GetChild(1).childCount; j++)
      {
        var s = new ChorusSegment();
        s.bgBottom = bar.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>();
        s.bgTop = bar.GetChild(1).GetChild(j).GetChild(1).GetComponent<Image>();
        s.label = bar.GetChild(1).GetChild(j).GetChild(2).GetComponent<Image>();

        s.index = i * 16 + j;
        beatSegments.Add(s);

        // A "*" entry makes every segment a target with the question sprite and adds nothing to
        // totalHits. Otherwise a '1' at position j marks a target and counts it, so the string
        // must be at least as long as the bar's segment count.
        if (data.Equals("*"))
        {
          s.isTarget = true;
          s.label.sprite = questionSprite;
        }
        else
        {
          s.isTarget = data[j] == '1';
          if (s.isTarget)
          {
            totalHits += 1;
          }
          s.label.sprite = targetSprite;
        }
      }
      return bar;
    }

    void SetChorusHits(int barNumber, string dataString)
    {
      // A "*" string expands to sixteen '1's, but those targets are not counted in totalHits.
      var playTargets = false;
      if (dataString == "*")
      {
        playTargets = true;
        dataString = "1111111111111111";
      }

      for (var i = 0; i < 16; i++)
      {
        // barNumber is 1-based: bar 3 covers indexes 32–47.
        var s = beatSegments[(barNumber - 1) * 16 + i];
        s.isTarget = dataString[i] == '1';
        if (s.isTarget && !playTargets)
        {
          totalHits += 1;
        }
      }
    }



    // -------------------------------------------------------
    //  CHORUS GAMEPLAY
    // -------------------------------------------------------

    //Function with coroutine to handle starting and sequencing the rhythm game
    public void Begin()
    {
      // -1 keeps the highlight and input code from treating any bar as current until the lead-in
      // ends.
      currentBar = -1;
      if (waiterObject)
      {
        Destroy(waiterObject);
      }
      // A fresh waiter owner is created, and error-fade waiters tied to the destroyed one are not
      // reused.
      waiterObject = new GameObject("waiterObject");
      // Only a start from the inactive state counts as a new chorus and hides the previous results
      // panels.
      if (!this.gameObject.activeSelf)
      {
        chorusNumber += 1;
        singleplayerResultsObj.SetActive(false);
        multiplayerResultsObj.SetActive(false);
        this.gameObject.SetActive(true);
      }

      for (var i = 0; i < characters.Length; i++)
      {
        // One flag per segment for each character, keyed by the same pid that OnAcceptedInput
        // receives.
        playerHits[(int)characters[i].pid] = Enumerable.Repeat(false, beatSegments.Count).ToArray();
        playerErrors[(int)characters[i].pid] = Enumerable.Repeat(false, beatSegments.Count).ToArray();
      }

      for (var i = 0; i < beatSegments.Count; i++)
      {
        // Restores normal colors and shows labels only on target segments.
        beatSegments[i].Reset(normalColor);
      }

      for (var i = 0; i < leadInSegments.Length; i++)
      {
        leadInSegments[i].color = normalColor;
      }

      for (var i = 0; i < chorusBars.Length; i++)
      {
        chorusBars[i].GetComponent<CanvasGroup>().alpha = 1f;
      }

      leadInBar.GetComponent<CanvasGroup>().alpha = 1f;
      instructionText.text = string.Empty;
      // Stops any running timeline or results coroutine so that only one runs at a time.
      if (theCoroutine != null)
      {
        StopCoroutine(theCoroutine);
      }
      theCoroutine = StartCoroutine(PlayChorusSection());
    }

    //The temporal stuff happens here
    IEnumerator PlayChorusSection()
    {
      // Half a bar (two beats) of waiting, then half a bar of sliding the first pair into place.
      var leadInDuration = barDuration / 2;
      allowInteraction = false;

      // Off-screen start and end points for slide-ins and slide-outs.
      var startA = new Vector2(barPosA.x, barPosA.y - 230f);
      var startB = new Vector2(barPosB.x, barPosB.y - 230f);
      var endA = new Vector2(barPosA.x, barPosA.y + 230f);
      var endB = new Vector2(barPosB.x, barPosB.y + 230f);

      var chorusBarA = chorusBars[0];
      var chorusBarB = chorusBars[1];

      //Lead in - leight 2 beats
      leadInBar.gameObject.SetActive(true);
      leadInBar.anchoredPosition = barPosA;
      // This chain runs on its own, alongside the loop below. After two beats, bar A appears in
      // slot B and bar B appears below slot A. Over the next two beats A rises to slot A and B to
      // slot B, while the lead-in bar moves up and fades out.
      Waiters.Wait(leadInDuration)
             .Then(() =>
             {
               SetScoreType(ChorusScoreType.TARGET_TAP);
               chorusBarA.gameObject.SetActive(true);
               chorusBarA.anchoredPosition = barPosB;
               chorusBarB.gameObject.SetActive(true);
               chorusBarB.anchoredPosition = startA;
             })
             .ThenInterpolate(leadInDuration, (t) =>
             {
               chorusBarA.anchoredPosition = Vector2.Lerp(barPosB, barPosA, t);
               chorusBarB.anchoredPosition = Vector2.Lerp(startA, barPosB, t);

               leadInBar.anchoredPosition = Vector2.Lerp(barPosA, endB, t);
               leadInBar.GetComponent<CanvasGroup>().alpha = 1 - t;
             }).Then(() =>
             {
               chorusBarA.anchoredPosition = barPosA;
               chorusBarB.anchoredPosition = barPosB;
               leadInBar.gameObject.SetActive(false);
             });

      //Play the lead-in rhythm (both players)
      var leadInStartTime = Time.time;
      var lastIndex = -1;
      // For one full bar, lights one of the lead-in segments for each sixteenth of the bar.
      while (Time.time < leadInStartTime + barDuration)
      {
        var currentSegment = (int)((Time.time - leadInStartTime) / (barDuration / 16));
        if (currentSegment != lastIndex)
        {
          if (lastIndex >= 0)
          {
            leadInSegments[lastIndex].color = normalColor;
          }

          if (currentSegment < leadInSegments.Length)
          {
            leadInSegments[currentSegment].color = hightlightColor;
          }

          lastIndex = currentSegment;
        }

        //time to start the actual game
        if (Time.time > leadInStartTime + barDuration - GlobalSystem.Instance.metronome.TimePerBeat / 2f)
        {
          startTime = leadInStartTime + barDuration;
          currentBar = 0;
          allowInteraction = true;
        }

        yield return null;
      }

      // Re-anchors to the first frame after the lead-in, which can be slightly later than the
      // value set above, so highlighting and input use this later start from here on.
      startTime = Time.time;
      lastIndex = -1;
      while (Time.time < startTime + barDuration * chorusBars.Length)
      {
        // The index runs across bar boundaries: 2.3 s into 2 s bars gives segment 18, which is in
        // bar 1.
        var currentSegment = (int)((Time.time - startTime - latencyOffset) / (barDuration / 16));
        //Check current bar - update if we need to
        if (currentSegment / 16f >= currentBar + 1)
        {
          currentBar += 1;
          // The score type changes on even bars: bars 2–3 and 6–7 use fast tap, bars 4–5 use
          // target tap, and the lead-in chain sets target tap for bars 0–1.
          if (currentBar % 2 == 0)
          {
            //Even bar
            if ((currentBar / 2) % 2 == 0)
            {
              SetScoreType(ChorusScoreType.TARGET_TAP);
            }
            else
            {
              SetScoreType(ChorusScoreType.FAST_TAP);
            }
          }

          // At bars 2 and 6 (even bars with an odd half), the previous pair is hidden at once and
          // the next pair appears in the slots with a one-beat bounce from an enlarged scale.
          if (currentBar % 2 == 0 && (currentBar / 2) % 2 != 0)
          {
            //Even bars
            RectTransform prevBarA = chorusBars[currentBar - 2];
            RectTransform prevBarB = chorusBars[currentBar - 1];

            RectTransform nextBarA = chorusBars[currentBar];
            RectTransform nextBarB = chorusBars[currentBar + 1];

            prevBarA.gameObject.SetActive(false);
            prevBarB.gameObject.SetActive(false);

            nextBarA.gameObject.SetActive(true);
            nextBarB.gameObject.SetActive(true);

            nextBarA.anchoredPosition = barPosA;
            nextBarB.anchoredPosition = barPosB;

            var startScale = new Vector3(1.1f, 1.2f, 1.2f);
            Waiters.Interpolate(segmentDuration * 4, t =>
            {
              nextBarA.localScale = Vector3.Lerp(startScale, Vector3.one, Easing.EaseOut(t, EaseType.Bounce));
              nextBarB.localScale = Vector3.Lerp(startScale, Vector3.one, Easing.EaseOut(t, EaseType.Bounce));
            });
          }
          else if (currentBar % 2 != 0 && (currentBar / 2) % 2 != 0 && currentBar < chorusBars.Length - 2)
          {
            //odd bars
            RectTransform prevBarA = chorusBars[currentBar - 1];
            RectTransform prevBarB = chorusBars[currentBar];

            RectTransform nextBarA = chorusBars[currentBar + 1];
            RectTransform nextBarB = chorusBars[currentBar + 2];

            Waiters.Wait(barDuration / 2)
                   .Then(() =>
                   {
                     nextBarA.gameObject.SetActive(true);
                     nextBarA.anchoredPosition = startA;

                     nextBarB.gameObject.SetActive(true);
                     nextBarB.anchoredPosition = startB;
                   })
                   .ThenInterpolate(barDuration / 2, (t) =>
                   {
                     prevBarA.anchoredPosition = Vector2.Lerp(barPosA, endA, t);
                     prevBarB.anchoredPosition = Vector2.Lerp(barPosB, endB, t);

                     nextBarA.anchoredPosition = Vector2.Lerp(startA, barPosA, t);
                     nextBarB.anchoredPosition = Vector2.Lerp(startB, barPosB, t);

                     prevBarA.GetComponent<CanvasGroup>().alpha = 1 - t;
                     prevBarB.GetComponent<CanvasGroup>().alpha = 1 - t;
                   }).Then(() =>
                   {
                     prevBarA.gameObject.SetActive(false);
                     prevBarB.gameObject.SetActive(false);
                     nextBarA.anchoredPosition = barPosA;
                     nextBarB.anchoredPosition = barPosB;
                   });
          }
        }
        //Check if we've passed onto a new segment
        if (currentSegment != lastIndex)
        {
          //Reset lastIndex
          if (lastIndex >= 0 && lastIndex < beatSegments.Count)
          {
            if (beatSegments[lastIndex].bgTop.color == hightlightColor)
            {
              beatSegments[lastIndex].bgTop.color = normalColor;
            }
            if (beatSegments[lastIndex].bgBottom.color == hightlightColor)
            {
              beatSegments[lastIndex].bgBottom.color = normalColor;
            }
          }

          //Highlight this segment
          if (currentSegment < beatSegments.Count)
          {
            if (beatSegments[currentSegment].bgTop.color == normalColor)
            {
              beatSegments[currentSegment].bgTop.color = hightlightColor;
            }
            if (beatSegments[currentSegment].bgBottom.color == normalColor)
            {
              beatSegments[currentSegment].bgBottom.color = hightlightColor;
            }
          }
          lastIndex = currentSegment;
        }

        yield return null;
      }

      // After the last bar, presses are ignored until the next Begin.
      allowInteraction = false;
      yield break;
    }

    public void SetScoreType(ChorusScoreType s)
    {
      currentScoreType = s;
      // Any type other than TARGET_TAP shows the fast-tap instruction.
      if (currentScoreType == ChorusScoreType.TARGET_TAP)
      {
        instructionText.text = LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_TAP");
      }
      else
      {
        instructionText.text = LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_TAP_FAST");
      }
    }

    public void AddLatencyOffset(float offset)
    {
      // Replaces the previous offset rather than adding to it. With an offset of 0.05 s and 0.125
      // s segments, a press 0.175 s after start maps to segment 1.0.
      latencyOffset = offset;
    }

    public void Finish()
    {
      //This function will be called by the metronome turn off the chorus game when we're finished
      if (waiterObject)
      {
        Destroy(waiterObject);
      }
      if (theCoroutine != null)
      {
        StopCoroutine(theCoroutine);
        theCoroutine = null;
      }

      allowInteraction = false;
      theCoroutine = StartCoroutine(ResultsCoroutine());
    }

    //Coroutine that shows results of rhythm game and hides it after a certain amount of time
    IEnumerator ResultsCoroutine()
    {
      // Bars are hidden even when showResults is false.
      for (var i = 0; i < chorusBars.Length; i++)
      {
        chorusBars[i].gameObject.SetActive(false);
      }
      instructionText.text = string.Empty;

      if (!showResults)
      {
        yield break;
      }

      yield return new WaitForSeconds(0.5f * GlobalSystem.Instance.metronome.TimePerBeat);
      var hits = new int[characters.Length];
      var errors = new int[characters.Length];
      var percentages = new float[characters.Length];
      var grades = new float[characters.Length];
      var bonusText = new string[characters.Length];
      var detailText = new string[characters.Length];

      for (var cid = 0; cid < characters.Length; cid++)
      {
        hits[cid] = 0;
        errors[cid] = 0;
        for (var i = 0; i < beatSegments.Count; i++)
        {
          // Only bars 0, 1, 4 and 5 are scored, which matches the bars that Initialize counts in
          // totalHits.
          var bar = (int)(i / 16f);
          switch (bar)
          {
            case 0:
            case 1:
            case 4:
            case 5:
              if (playerHits[(int)characters[cid].pid][i])
              {
                hits[cid]++;
              }
              if (playerErrors[(int)characters[cid].pid][i])
              {
                errors[cid]++;
              }
              break;
            default:
              break;
          }
        }

        // If totalHits is 0 and there are no hits, this is NaN, no branch below matches, and the
        // grade stays 0 with an empty bonus line.
        percentages[cid] = (float)hits[cid] / totalHits;
        bonusText[cid] = string.Empty;
        // Worked grades: 24 of 30 targets (0.8) with 3 errors gives 7.5, with 7 errors gives 5,
        // and with 12 errors falls to 0.5. 18 of 30 (0.6) with 9 errors gives 2.5. Full hits with
        // 1 error gives 7.5.
        if (percentages[cid] == 1 && errors[cid] == 0)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_5");
          grades[cid] = 10f;
        }
        else if (percentages[cid] >= .8 && errors[cid] < 5)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_4");
          grades[cid] = 7.5f;
        }
        else if (percentages[cid] >= .8 && errors[cid] < 10)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_3");
          grades[cid] = 5f;
        }
        else if (percentages[cid] >= .5 && errors[cid] < 10)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_2");
          grades[cid] = 2.5f;
        }
        else if (percentages[cid] > 0)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_1");
          grades[cid] = 0.5f;
        }
        else if (percentages[cid] == 0)
        {
          bonusText[cid] += LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_RESULTS_0");
          grades[cid] = 0f;
        }

        // Adds a smaller second line with the percentage rounded to a whole number and the error
        // count, using the singular word for exactly one error.
        bonusText[cid] += string.Format("\n<size=50%>{0:P0} <size=50%>/ {1} {2}", percentages[cid], errors[cid],
                                        errors[cid] == 1 ? LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_MISS")
                                        : LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_MISSES"));

        // Three rows of label, tabs and value: hits, errors and grade.
        detailText[cid] = string.Format("{0}\t\t{3}\n{1}\t\t{4}\n{2}\t\t{5}",
                                        LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_HITS"),
                                        LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_ERRORS"),
                                        LocalizationManager.GetTranslation("DanceUI/DANCEUI_CHORUS_GRADE"),
                                        hits[cid], errors[cid], grades[cid]);

        characters[cid].RaiseChorusFinished(chorusNumber, grades[cid], hits[cid], errors[cid], totalHits);
        Debug.LogFormat("P[{0}] name={1} hits={2}/{3} errors={4} percent={5:P0} grade={6}/10",
                  cid, characters[cid].config.name, hits[cid], totalHits, errors[cid], percentages[cid], grades[cid]);
      }

      //Show results
      if (characters.Length == 2)
      {
        for (var i = 0; i < characters.Length; i++)
        {
          multiplayerResultsUI[i].icon.sprite = characters[i].config.portraitSprite;
          multiplayerResultsUI[i].bonusLabel.text = bonusText[i];
          multiplayerResultsUI[i].detailsLabel.text = detailText[i];

          if (multiplayerResultsUI[i].burst != null) { multiplayerResultsUI[i].burst.gameObject.SetActive(false); }
        }

        multiplayerResultsObj.SetActive(true);
        // Shows the text for 4.5 beats, then triggers the burst and swaps the label to bonus
        // points equal to grade × chorusGradeBonus / 10. For example, a grade of 7.5 with a bonus
        // of 200 shows "+150".
        yield return new WaitForSeconds(4.5f * GlobalSystem.Instance.metronome.TimePerBeat);

        for (var i = 0; i < characters.Length; i++)
        {
          if (multiplayerResultsUI[i].burst != null) { multiplayerResultsUI[i].burst.gameObject.SetActive(true); }
          multiplayerResultsUI[i].bonusLabel.text = "+" + grades[i] * GameData.Get.chorusGradeBonus / 10f;
        }
      }
      else if (characters.Length == 1)
      {
        singlePlayerResultsUI.bonusLabel.text = bonusText[0];
        singlePlayerResultsUI.detailsLabel.text = detailText[0];

        if (singlePlayerResultsUI.burst != null) { singlePlayerResultsUI.burst.gameObject.SetActive(false); }

        singleplayerResultsObj.SetActive(true);
        yield return new WaitForSeconds(4.5f * GlobalSystem.Instance.metronome.TimePerBeat);

        if (singlePlayerResultsUI.burst != null) { singlePlayerResultsUI.burst.gameObject.SetActive(true); }
        singlePlayerResultsUI.bonusLabel.text = "+" + grades[0] * GameData.Get.chorusGradeBonus / 10f;
      }
      else
      {
        gameObject.SetActive(false);
        yield break;
      }

      // Deactivating the object also runs OnDisable, which unsubscribes input and clears pooled
      // visuals.
      yield return new WaitForSeconds(3f * GlobalSystem.Instance.metronome.TimePerBeat);
      gameObject.SetActive(false);
    }


    // -------------------------------------------------------
    //  INPUT
    // -------------------------------------------------------

    void OnAcceptedInput(PressedButton button, int cid)
    {
      // Presses are ignored outside the play window, while any dialog is open, or when no bit of
      // the ANY_BUTTON mask is set.
      if (!allowInteraction || BaseDialog.anyDialoguesOpen)
        return;
      if ((button & InputBase.ANY_BUTTON) == 0)
        return;

      // Ids that do not belong to a playing character are ignored; cid is also the key into
      // playerHits and playerErrors.
      Character c = null;
      for (var i = 0; i < characters.Length; i++)
      {
        if ((int)characters[i].pid == cid)
        {
          c = characters[i];
          break;
        }
      }
      if (c == null)
        return;

      //What segment did we just press?
      float exactSegment = (Time.time - startTime - latencyOffset) / (barDuration / 16);
      int closestIndex = Mathf.RoundToInt(exactSegment);
      closestIndex = closestIndex.Clamp(0, beatSegments.Count - 1);
      int otherIndex = (closestIndex < exactSegment) ? (closestIndex + 1) : (closestIndex - 1);
      otherIndex = otherIndex.Clamp(0, beatSegments.Count - 1);

      //If we've missed the mark on this segment, check if the next one is better and swap to that
      if (!beatSegments[closestIndex].isTarget &&
          beatSegments[otherIndex].isTarget &&
          Mathf.Abs(exactSegment - otherIndex) < GameData.Get.ChorusAccuracyThreshold)
      {
        closestIndex = otherIndex;
      }

      // A target counts once per player: repeated presses on an already hit target do nothing. A
      // hit also clears any error flag on that segment.
      if (beatSegments[closestIndex].isTarget)
      {
        if (!playerHits[cid][closestIndex])
        {
          //give player Feedback and play feedback sound
          ChorusSegmentFeedback(closestIndex, true, cid);
          c.RaiseChorusHit(currentScoreType);
          playerHits[cid][closestIndex] = true;
          playerErrors[cid][closestIndex] = false;
          var index = Mathf.Clamp(cid, 0, feedbackSfx.Length - 1);
          AudioManager.Get.PlaySoundEffect(feedbackSfx[index]);
        }
      }
      else
      {
        // Each non-target segment can add at most one error per player.
        if (!playerErrors[cid][closestIndex] && !playerHits[cid][closestIndex])
        {
          ChorusSegmentFeedback(closestIndex, false, cid);
          playerErrors[cid][closestIndex] = true;
        }
      }
    }

    void ChorusSegmentFeedback(int segment, bool success, int cid)
    {
      // The P2 id colors with p2Color and every other id with p1Color; Highlight then decides
      // which half of the segment changes.
      if (success)
      {
        ShowChorusBonus(segment, cid);

        beatSegments[segment].Highlight(
          cid == (int)PlayerId.P2 ? GameData.Get.p2Color : GameData.Get.p1Color, cid);
      }
      else
      {
        //error visual + rumble
        RumbleManager.Get.Play(cid, RumbleTrigger.ChorusError);

        beatSegments[segment].Highlight(errorColor, cid);
        Waiters.Wait(segmentDuration, waiterObject)
               .ThenInterpolate(segmentDuration * 7, (t) =>
               {
                 beatSegments[segment].Highlight(Color.Lerp(errorColor, normalColor, t), cid);
               });
      }
    }

    void ShowChorusBonus(int closestIndex, int cid)
    {
      //Spawn Bonus Visual
      ScoreVisual vis;
      // The amount shown depends on the current score type; any other type spawns nothing.
      if (currentScoreType == ChorusScoreType.TARGET_TAP)
      {
        vis = scoreVisualObjectPool.GetObject();
        vis.Initialize(GameData.Get.ChorusTargetBonus);
      }
      else if (currentScoreType == ChorusScoreType.FAST_TAP)
      {
        vis = scoreVisualObjectPool.GetObject();
        vis.Initialize(GameData.Get.ChorusFastTapBonus);
      }
      else
      {
        return;
      }

      vis.transform.position = beatSegments[closestIndex].bgTop.transform.position;
      FxMoveAndFadeUI fx = vis.GetComponent<FxMoveAndFadeUI>();
      fx.duration = vis.duration;
      fx.velocity = vis.velocity;
      // Ids above 1 send the visual in the opposite direction.
      if (cid > 1)
      {
        fx.velocity *= -1;
      }
      vis.gameObject.SetActive(true); // Activate Fx
      // After one second the visual is hidden and returned to the pool; this waiter is tied to
      // this object rather than to waiterObject.
      Waiters.Wait(1f, gameObject)
             .Then(() =>
             {
               vis.gameObject.SetActive(false);
               scoreVisualObjectPool.ReleaseObject();
             });
    }

    /// <summary>
    /// Holds the images and target flag for one segment; all fields are filled at initialization.
    /// </summary>
    public class ChorusSegment
    {
      [Header("Note: all below is filled procedurally")]
      public Image bgTop;
      public Image bgBottom;
      public Image label;
      public int index;
      public bool isTarget;

      public void Reset(Color c)
      {
        bgTop.color = c;
        bgBottom.color = c;
        // Only target segments show their label.
        label.gameObject.SetActive(isTarget);
      }

      public void Highlight(Color c, int pid)
      {
        // The UI id colors both halves, P1 the top, P2 the bottom; any other id changes nothing.
        switch (pid)
        {
          case (int)PlayerId.UI:
            //both
            bgTop.color = c;
            bgBottom.color = c;
            break;
          case (int)PlayerId.P1:
            bgTop.color = c;
            break;
          case (int)PlayerId.P2:
            bgBottom.color = c;
            break;
        }
      }
    }

    /// <summary>
    /// Serializable so the panel references can be assigned in the inspector; burst may be left
    /// empty, and every use checks it for null.
    /// </summary>
    [System.Serializable]
    public class ChorusResultsUI
    {
      public Image icon;
      public TextMeshProUGUI bonusLabel;
      public TextMeshProUGUI detailsLabel;
      public ParticleSystem burst;
    }
  }
}
