/*
 * Turns player button presses into animations for a background audience character. OnAcceptedInput
 * keeps only input meant for this character's player and then acts by mode: a random taunt
 * different from the last, pose and hold commands around the default top-rock sequence, or a
 * per-button toggle between a taunt and standing. Update sends the character back to standing
 * after about four beats without input. OnReady must run before input arrives, because it fills
 * possibleTaunts and currTaunt.
 */
using com.galrarex;
using UnityEngine;

namespace com.galrarex
{
// Responsible for sending input signals from the user when
// they're watching background audience characters.
public class SidelineController : CommandController
{
    public SidelineMode mode;
    float lastInputTime;
    Sequence currTaunt;
    Sequence[] possibleTaunts;

    public enum SidelineMode
    {
        BUTTON_TAUNTS,
        RANDOM_TAUNTS,
        BATTLE_ROCK
    }

    void OnEnable()
    {
        InputBase.OnAcceptedInput += OnAcceptedInput;
        // The idle timer is reset on enable so that Update doesn't send the character to standing
        // straight away.
        lastInputTime = Time.time;
    }

    void OnDisable()
    {
        InputBase.OnAcceptedInput -= OnAcceptedInput;
    }

    void Update()
    {
        if (CurrentSequence != controlMap.standing)
        {
            // If no input in this character for ~4 beats, then return to standing.
            if (Time.time - lastInputTime > Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 4.0F)
            {
                // At 0.5 s per beat the timeout is 2 s. The interrupt is sent every frame until
                // CurrentSequence becomes standing.
                SendInterruptCommand(controlMap.standing);
            }
        }
    }

    protected override void OnReady()
    {
        AddBaseInputComponents();

        currTaunt = controlMap.standing;

        // Four candidates for RANDOM_TAUNTS mode; standing is not among them.
        possibleTaunts = new Sequence[] { controlMap.taunt, controlMap.ready, controlMap.what, controlMap.stance };
    }

    void OnAcceptedInput(PressedButton button, int cid)
    {
        // Assuming the character's pid matches the cid, or it is the opponent, use the input.
        if ((int)character.pid != cid && !(character.pid == PlayerId.SINGLE && cid == 1)) return;

        // Input is used when cid equals the character's pid, or when the character is SINGLE and
        // cid is 1. Events with no bit in ANY_BUTTON are dropped before the idle timer is reset.
        if ((button & InputBase.ANY_BUTTON) == 0) return;
        
        lastInputTime = Time.time;


        if (mode == SidelineMode.RANDOM_TAUNTS)
        {
            Sequence prevTaunt = currTaunt;
            // Rerolls until the pick differs from the previous taunt, so the same taunt never
            // plays twice in a row. The first press starts from standing, which is not a
            // candidate, so one draw is enough.
            while (currTaunt == prevTaunt)
            {
                currTaunt = possibleTaunts[Random.Range(0, possibleTaunts.Length)];
            }
            character.PlaySidelineTaunt(currTaunt);
        }
        else if (mode == SidelineMode.BATTLE_ROCK)
        {
            // Default behavior : Return to the standard battle rock pose.
            if (CurrentSequence != controlMap.defaultTopRock)
            {
                // The first press only switches to defaultTopRock. Later presses act on that
                // sequence.
                SendInterruptCommand(controlMap.defaultTopRock);
            }
            else
			{
				if(CurrentSequence.isPosed)
				{	
					// When posed, the hold is released and pressed again 0.1 s later. When paused,
					// a pose is sent. Otherwise a hold is sent.
					SendHoldCommand(false);
					Waiters.Wait(0.1F).Then(() =>{
						SendHoldCommand(true);
					});
				}
				else if(CurrentSequence.isPaused)
				{
					SendPoseCommand(true);
				}
				else
				{
					SendHoldCommand(true);
				}
			}
        } else if (mode == SidelineMode.BUTTON_TAUNTS)
        {
            if (CurrentSequence.subCategory == SubCategory.IDLE)
            {
                // Button groups are checked in order: Up/X, Left/Y, Right/A, then any other button
                // for ready. Each toggles its taunt against standing, so pressing Up twice plays
                // stance, then standing.
                if ((button & PressedButton.Up) != 0 || (button & PressedButton.X) != 0)
                {
                    if (currTaunt == controlMap.stance)
                    {
                        currTaunt = controlMap.standing;
                    }
                    else
                    {
                        currTaunt = controlMap.stance;
                    }
                }
                else if ((button & PressedButton.Left) != 0 || (button & PressedButton.Y) != 0)
                {
                    if (currTaunt == controlMap.what)
                    {
                        currTaunt = controlMap.standing;
                    }
                    else
                    {
                        currTaunt = controlMap.what;
                    }
                }
                else if ((button & PressedButton.Right) != 0 || (button & PressedButton.A) != 0)
                {
                    if (currTaunt == controlMap.taunt)
                    {
                        currTaunt = controlMap.standing;
                    }
                    else
                    {
                        currTaunt = controlMap.taunt;
                    }
                }
                else
                {
                    if (currTaunt == controlMap.ready)
                    {
                        currTaunt = controlMap.standing;
                    }
                    else
                    {
                        currTaunt = controlMap.ready;
                    }
                }

                character.PlaySidelineTaunt(currTaunt);
            }
            else
            {
                // Outside idle, input resets the taunt to standing and replays it only if the
                // character isn't already standing.
                currTaunt = controlMap.standing;
                if (CurrentSequence != controlMap.standing)
                {
                    character.PlaySidelineTaunt(currTaunt);
                }
            }
        }
    }
}

}
