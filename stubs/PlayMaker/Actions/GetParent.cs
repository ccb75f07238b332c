// Stand-in for PlayMaker: its built-in GetParent action (stores the parent of the FSM's object, then finishes).
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("GameObject")]
	public class GetParent : FsmStateAction
	{
		public FsmGameObject storeResult;

		public override void OnEnter()
		{
			var parent = Owner.transform.parent;
			storeResult.Value = parent != null ? parent.gameObject : null;
			Finish();
		}
	}
}
