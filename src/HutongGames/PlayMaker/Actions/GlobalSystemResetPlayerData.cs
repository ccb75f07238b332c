/*
 * PlayMaker action that resets the game state to a new game, then finishes immediately.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Floor Kids")]
    [Tooltip("Reset Player Data")]
    public class GlobalSystemResetPlayerData : FsmStateAction
    {
        public override void OnEnter()
        {
            com.galrarex.GameState.Get.InitializeToNewGame();
            Finish();
        }                
    }
}
