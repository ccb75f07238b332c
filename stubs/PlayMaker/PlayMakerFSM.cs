// Stand-in for PlayMaker: the PlayMakerFSM component, its FSM defined by plain serialised fields of its prefab.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	[Serializable]
	public class FieldDef { public string name; public string value; public string variable; }

	[Serializable]
	public class ActionDef { public string type; public List<FieldDef> fields = new List<FieldDef>(); }

	[Serializable]
	public class TransitionDef { public string eventName; public string toState; }

	[Serializable]
	public class StateDef
	{
		public string name;
		public List<ActionDef> actions = new List<ActionDef>();
		public List<TransitionDef> transitions = new List<TransitionDef>();
	}

	[Serializable]
	public class VariableDef { public string name; public string type = "String"; public string value; public string objectType; }

	public string fsmName = "FSM";
	public string startState;
	public List<StateDef> states = new List<StateDef>();
	public List<TransitionDef> globalTransitions = new List<TransitionDef>();
	public List<VariableDef> variables = new List<VariableDef>();

	[NonSerialized] Fsm fsm;
	[NonSerialized] PlayMakerFSM fsmOwner;

	public Fsm Fsm
	{
		get
		{
			// A clone may carry the template's runtime object: each component builds its own.
			if (fsm == null || fsmOwner != this)
			{
				fsmOwner = this;
				fsm = new Fsm(this);
			}
			return fsm;
		}
	}

	public string FsmName => fsmName;
	public FsmVariables FsmVariables => Fsm.Variables;
	public string ActiveStateName => Fsm.ActiveStateName;

	public void SendEvent(string eventName) { Fsm.Event(eventName); }

	void Start() { Fsm.Start(); }

	void Update() { Fsm.Update(); }
}
