/*
 * Keeps a beat clock from BPM and raises measure, tick and half-tick events from Update.
 * StartMetronome sets the signature and starts the clock. Each frame, Update compares the public
 * steps, note and BPM with cached copies and restarts timing if any of them changed. Beats are
 * found by dividing the time since startTime by the beat length and comparing the result with
 * counters.
 */
using UnityEngine;

public class Metronome : MonoBehaviour {
    public delegate void MetronomeEvent(Metronome source);

    public int currentStep = 1;   // 1 - 4: Step in measure
    public int steps; // Top number
    public int note; // Bottom number
    public float BPM;

    /// <summary>
    /// Seconds per beat: at 120 BPM, 60 / 120 = 0.5 s.
    /// </summary>
    public float TimePerBeat {
        get {
            return 60 / BPM;
        }
    }
    public float LastTick;
    public int currentMeasure;

    public event MetronomeEvent OnHalfTick;
    public event MetronomeEvent OnTick;
    public event MetronomeEvent OnMeasure;

    int cNote;
    int cSteps;
    float cBPM;

    float startTime;

    int numTicks = 0;
    int numHalfTicks = 0;

    public void StartMetronome(int steps, int note, float BPM) {
        Debug.Log("Starting Metronome");
        this.steps = steps;
        this.note = note;
        this.BPM = BPM;
        StartMetronome();
    }

    bool isRunning = false;

    float runningAvg = 0;

    void Update() {
        // Editing steps, note or BPM restarts counting from now, with currentStep back at 1. The
        // note value only takes part in this check, never in the timing.
        if (cNote != note || cSteps != steps || cBPM != BPM) {
            ChangeSignature(note, steps, BPM);
            numTicks = 0;
            numHalfTicks = 0;
            startTime = Time.time;
        }

        if (isRunning) {
            float ticks = (Time.time - startTime) / TimePerBeat;
            float halfTicks = (Time.time - startTime) / (TimePerBeat / 2);

            // Tick
            if ((int)ticks > numTicks) {
                // At 120 BPM, 1.2 s after start, ticks is 2.4. If numTicks is 1, one tick fires
                // and numTicks becomes 2, so a late frame catches up by at most one tick per
                // frame.
                currentStep++;

                // With 4 steps the step runs 2, 3, 4, 1, so OnMeasure fires on the wrap, before
                // that beat's OnTick.
                if (currentStep > cSteps) {
                    currentStep = 1;
                    currentMeasure++;
                }

                if (currentStep == 1 && OnMeasure != null) {
                    OnMeasure(this);
                }

                if (OnTick != null) {
                    OnTick(this);
                }
                LastTick = Time.time;

                numTicks++;
            }

            // Half Tick
            if ((int)halfTicks > numHalfTicks) {
                numHalfTicks++;
                if (OnHalfTick != null) {
                    OnHalfTick(this);
                }
            }
        }
    }

    public void StartMetronome() {
        numTicks = 0;
        numHalfTicks = 0;
        startTime = Time.time;
        LastTick = Time.time;
        ChangeSignature(note, steps, BPM);
        isRunning = true;
    }

    void ChangeSignature(int b, int s, float bpm) {
        cNote = b;
        cSteps = s;
        cBPM = bpm;
        currentStep = 1;
    }

    void DebugTicks() {
        if (LastTick == startTime) {
            return;
        }

        float thisTick = Time.time - LastTick;

        // Incremental mean: with an average of 0.5 and a new gap of 0.6 at numTicks 4, the result
        // is 0.5 × 3 / 4 + 0.6 / 4 = 0.525.
        runningAvg = runningAvg * (numTicks -1) / numTicks + thisTick/numTicks;
        Debug.LogWarning("===== " + Time.time + ": OnTick. dt=" + thisTick + ". runningAvg=" + runningAvg);
    }
}
