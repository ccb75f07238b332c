/*
 * Drives a debug overlay for one character. On start it puts the character in the spotlight with
 * stamina draining, places it at battle marker 2, and hooks metronome beats and move commands.
 * Each frame, Update writes the current sequence's name, category and frame rate, plus the
 * metronome BPM, into the text fields. Ticks pulse the BPM image, measures flash it red, and
 * move-position commands slide the character forward or backward between markers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using com.galrarex;

public class DebugUpdate : MonoBehaviour
{
    public Character character;
    public BattlePositions positions;
    public Text SequenceName;
    public Image BPMVisualizer;
    public Text BPMCount;
    public Text FrameRate;
    public Text Score;
    public Text Stamina;
    float prevScore, prevStamina;
    CommandController currentController;


    void Start()
    {
        // A character assigned in the inspector is kept; otherwise the current one is looked up.
        if (character == null)
        {
            character = Character.FindCurrentCharacter();
        }
        if (this.SequenceName != null)
        {
            this.SequenceName.text = "Waiting for input.";
        }
        if (Singleton<GlobalSystem>.Instance.metronome != null)
        {
            Singleton<GlobalSystem>.Instance.metronome.OnTick += UpdateTick;
            Singleton<GlobalSystem>.Instance.metronome.OnMeasure += UpdateMeasure;
        }
        if (character != null)
        {
            character.scoring.OnUpdatedTotalScore += HandleOnUpdatedScore;
            this.character.drainStamina = true;
            character.state = CharacterActivity.SPOTLIGHT;

            positions.RegisterPlayerPosition(character);
            // Marker 2's local position is stored as the starting position before
            // SetCharacterPosition places the character there, so positions needs at least three
            // markers.
            character.StartingPosition = positions.positionMarkers[2].transform.localPosition;
            positions.SetCharacterPosition(character, 2);
            character.animationController.OnMovePositionCommand += MoveCharacter;
        }
    }

    private void OnDisable()
    {
        this.character.scoring.OnUpdatedTotalScore -= HandleOnUpdatedScore;
    }

    void Update()
    {
        com.galrarex.Sequence seq = this.character.currentSequence;
        if (seq != null)
        {
            // An empty sequence name is shown as "in transition... " instead of a name and
            // category.
            this.SequenceName.text = string.IsNullOrEmpty(seq.name) ? "in transition... " : seq.name + " (" + seq.category + ")";
            if (FrameRate != null)
            {
                FrameRate.text = "Seq FR: " + seq.frameRate;
            }
        }
        if (BPMCount != null && Singleton<GlobalSystem>.Instance.metronome != null)
        {
            BPMCount.text = "BPM: " + Singleton<GlobalSystem>.Instance.metronome.BPM;
        }
    }

    private void HandleOnUpdatedScore(float totalScore)
    {
    }

    void UpdateTick(Metronome m)
    {
        if (this.BPMVisualizer != null)
        {
            // From() starts the tween at scale 0.4 and returns to the current scale over 0.15
            // seconds, so each tick reads as a quick pulse.
            this.BPMVisualizer.transform.DOScale(0.4f, 0.15f).From();
        }
    }

    void UpdateMeasure(Metronome m)
    {
        if (this.BPMVisualizer != null)
        {
            // Likewise, the image starts red and returns to its own colour over 0.15 seconds on
            // each measure.
            this.BPMVisualizer.DOColor(Color.red, 0.15f).From();
        }
    }

    void MoveCharacter(bool reverse)
    {
        Vector3 pos = Vector3.zero;
        if (reverse)
        {
            pos = positions.MoveCharacterBackward(this.character);
        }
        else
        {
            pos = positions.MoveCharacterForward(this.character);
        }

        // A zero vector from the positions object is taken to mean the character did not move, so
        // no animation starts.
        if (pos == Vector3.zero)
        {
            Debug.Log("<color=red>" + character.name + " position unchanged</color>");
            return;
        }
        StartCoroutine(MoveCharacterAnimation(character, pos));
    }

    IEnumerator MoveCharacterAnimation(Character c, Vector3 pos)
    {
        // The coroutine only waits for the half-second ease-out move to finish; nothing runs after
        // the wait.
        yield return c.transform.DOLocalMove(pos, 0.5f, false).SetEase(Ease.OutQuad).WaitForCompletion();
    }
}
