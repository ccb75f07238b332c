// Stand-in for PlayMaker: its built-in GetComponent action (stores a game object's component of its Object variable's type, then finishes).
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("UnityObject")]
	public class GetComponent : FsmStateAction
	{
		public FsmGameObject gameObject;
		public FsmObject storeComponent;

		public override void OnEnter()
		{
			var target = gameObject != null && gameObject.Value != null ? gameObject.Value : Owner;
			storeComponent.Value = target.GetComponent(storeComponent.ObjectType);
			Finish();
		}
	}
}
