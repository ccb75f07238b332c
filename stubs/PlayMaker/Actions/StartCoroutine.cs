// Stand-in for PlayMaker: its built-in StartCoroutine action (starts a behaviour's coroutine by name, then finishes).
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("ScriptControl")]
	public class StartCoroutine : FsmStateAction
	{
		public FsmGameObject gameObject;
		public FsmString behaviour;
		public FsmString functionName;

		public override void OnEnter()
		{
			var target = gameObject != null && gameObject.Value != null ? gameObject.Value : Owner;
			var component = target.GetComponent(behaviour.Value) as MonoBehaviour;
			if (component == null)
				LogError("StartCoroutine: no behaviour " + behaviour.Value + " on " + target.name);
			else
				component.StartCoroutine(functionName.Value);
			Finish();
		}
	}
}
