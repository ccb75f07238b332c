/*
 * Debug cheats that end the current round. They raise a static event carrying a win strength, or
 * -1 for a loss, and then close the top dialog. They only act while the global state machine is in
 * one of the named dance or tutorial states.
 */
using System;
using UnityEngine;

public class GlobalDebugging : MonoBehaviour
{
    /// <summary>
    /// The empty default delegate lets the event be raised without a null check even when nothing
    /// is subscribed.
    /// </summary>
    public static event Action<int> OnCheatEndRound = delegate {};

    #region DEBUGGING

    #region WIN / LOSE
    public static void Cheat_WinLevel(int winStrength = 0)
    {
        // Win also accepts the TutorialBasics state, which the lose cheat does not.
        if (Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName == "Dance" || 
            Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName == "Multiplayer Dance" ||
            Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName == "TutorialBasics")
        {
            Debug.Log("Cheat Win");
            OnCheatEndRound(winStrength);
            
            // Only the last entry of the active dialog list is closed; any other open dialogs stay
            // open.
            if (BaseDialog.activeDialogues.Count > 0)
            {
                BaseDialog.activeDialogues[BaseDialog.activeDialogues.Count - 1].Close();
            }
        }
    }
    public static void Cheat_LoseLevel()
    {
        if (Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName == "Dance" ||
            Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName == "Multiplayer Dance")
        {
            Debug.Log("Cheat Lose");
            OnCheatEndRound(-1);

            if (BaseDialog.activeDialogues.Count > 0)
            {
                BaseDialog.activeDialogues[BaseDialog.activeDialogues.Count - 1].Close();
            }
        }
    }
    #endregion
    #endregion
}
