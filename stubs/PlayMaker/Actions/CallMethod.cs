// Stand-in for PlayMaker: its built-in CallMethod action (calls a behaviour's public method by name with the parameters given, then finishes).
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("ScriptControl")]
	public class CallMethod : FsmStateAction
	{
		public FsmObject behaviour;
		public FsmString methodName;
		public FsmVar[] parameters;

		public override void OnEnter()
		{
			var target = behaviour.Value as MonoBehaviour;
			var args = parameters ?? new FsmVar[0];
			var method = target == null ? null : target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == methodName.Value && m.GetParameters().Length == args.Length);
			if (method == null)
				LogError("CallMethod: no method " + methodName.Value + " with " + args.Length + " parameters on " + (target != null ? target.GetType().Name : "no behaviour"));
			else
				method.Invoke(target, method.GetParameters().Select((p, i) => args[i].GetValue(p.ParameterType)).ToArray());
			Finish();
		}
	}
}
