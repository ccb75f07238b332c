/*
 * Holds inspector settings for dance mode, characters, location, FSM start state, busking routine
 * and tutorial. On Awake it initializes the GlobalSystem singleton; no code here reads these
 * fields.
 */
using com.galrarex;
using UnityEngine;

public class FloorKidsInitializer : MonoBehaviour {

    public DanceMode DanceMode;

    public CharacterId characterOverride;

    public string FsmStartState = string.Empty;

    //locationOverride
    public LocationId Location = LocationId.NONE;
    
    public CharacterId opponentOverride = CharacterId.SCRIBBLES;

    //debug routinename
    public string buskingRoutine = string.Empty;

    public TutorialFlag tutorialId = TutorialFlag.NEW;

    void Awake()
    {
		Singleton<GlobalSystem>.Instance.Init();
    }
}
