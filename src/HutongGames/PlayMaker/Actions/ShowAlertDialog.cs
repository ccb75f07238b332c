/*
 * PlayMaker action that shows an alert dialog with the msg text and finishes at once.
 */
namespace HutongGames.PlayMaker.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;

    [Tooltip("Immediately switch to a state with the selected name.")]
    [ActionCategory("Galrarex")]
    public class ShowAlertDialog : FsmStateAction
    {
		public FsmString msg;

		public override void OnEnter()
		{
			// Finish is called right away rather than on close, so the state does not wait for the
			// dialog. The close callback only logs.
			GlobalSystem.ShowAlertDialog(msg.Value, delegate() {
				Debug.Log("Closed AlertDialog");
			});

			Finish();
		}
    }
}
