// Stand-in for PlayMaker: its built-in FindChild action (stores a game object's child found by name or path, then finishes).
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("GameObject")]
	public class FindChild : FsmStateAction
	{
		public FsmGameObject gameObject;
		public FsmString childName;
		public FsmGameObject storeResult;

		public override void OnEnter()
		{
			var target = gameObject != null && gameObject.Value != null ? gameObject.Value : Owner;
			var child = target.transform.Find(childName.Value);
			storeResult.Value = child != null ? child.gameObject : null;
			Finish();
		}
	}
}
