// Stand-in for PlayMaker: FsmStateAction, the base of the actions a state runs.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; private set; }
		public FsmState State { get; private set; }
		public GameObject Owner => Fsm != null ? Fsm.GameObject : null;
		public bool Finished { get; internal set; }
		public bool Active { get; internal set; }

		internal void Init(Fsm fsm, FsmState state) { Fsm = fsm; State = state; }

		public virtual void Reset() {}
		public virtual void OnEnter() {}
		public virtual void OnUpdate() {}
		public virtual void OnExit() {}

		public void Finish()
		{
			if (Fsm != null) Fsm.ActionFinished(this);
			else Finished = true;
		}

		public void Log(string text) { Debug.Log(Prefix() + text); }
		public void LogWarning(string text) { Debug.LogWarning(Prefix() + text); }
		public void LogError(string text) { Debug.LogError(Prefix() + text); }

		string Prefix() { return string.Format("{0} : {1} : {2} : ", Fsm != null ? Fsm.Name : "", State != null ? State.Name : "", GetType().Name); }
	}
}
