// Stand-in for PlayMaker: Fsm (states, transitions by event name, FINISHED), FsmState and FsmEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmEvent
	{
		public const string FinishedName = "FINISHED";
		/// <summary>
		/// Each read makes a new event here, so comparing events by reference fails, and this stub
		/// matches events by Name instead; PlayMaker's FsmEvent.Finished returns one shared
		/// instance.
		/// </summary>
		public static FsmEvent Finished => new FsmEvent(FinishedName);
		public string Name { get; set; }
		public FsmEvent() {}
		public FsmEvent(string name) { Name = name; }
		public override string ToString() { return Name; }
	}

	public class FsmState
	{
		public string Name { get; }
		public Fsm Fsm { get; }
		public FsmStateAction[] Actions { get; internal set; }
		internal Dictionary<string, string> transitions = new Dictionary<string, string>();
		public FsmState(Fsm fsm, string name) { Fsm = fsm; Name = name; }
		public override string ToString() { return Name; }
	}

	public class Fsm
	{
		static readonly Dictionary<string, Type> actionTypes = new Dictionary<string, Type>();

		readonly Dictionary<string, FsmState> states = new Dictionary<string, FsmState>();
		readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
		readonly string startState;
		int entry;
		int entering = -1;

		public PlayMakerFSM Owner { get; }
		public GameObject GameObject => Owner.gameObject;
		public string Name { get; }
		public FsmVariables Variables { get; } = new FsmVariables();
		public FsmState ActiveState { get; private set; }
		public FsmState PreviousActiveState { get; private set; }
		public string ActiveStateName => ActiveState != null ? ActiveState.Name : string.Empty;
		public bool Started { get; private set; }

		public Fsm(PlayMakerFSM owner)
		{
			Owner = owner;
			Name = owner.fsmName;
			startState = owner.startState;
			foreach (var v in owner.variables ?? new List<PlayMakerFSM.VariableDef>())
				Variables.Add(v.name, v.type, v.value, v.objectType);
			foreach (var t in owner.globalTransitions ?? new List<PlayMakerFSM.TransitionDef>())
				globalTransitions[t.eventName] = t.toState;
			foreach (var sd in owner.states ?? new List<PlayMakerFSM.StateDef>())
			{
				var state = new FsmState(this, sd.name);
				foreach (var t in sd.transitions ?? new List<PlayMakerFSM.TransitionDef>())
					state.transitions[t.eventName] = t.toState;
				state.Actions = (sd.actions ?? new List<PlayMakerFSM.ActionDef>())
					.Select(a => BuildAction(state, a)).Where(a => a != null).ToArray();
				states[sd.name] = state;
			}
		}

		FsmStateAction BuildAction(FsmState state, PlayMakerFSM.ActionDef def)
		{
			var type = FindActionType(def.type);
			if (type == null)
			{
				Debug.LogError(string.Format("FSM {0}: action type '{1}' not found (state {2})", Name, def.type, state.Name));
				return null;
			}
			var action = (FsmStateAction)Activator.CreateInstance(type);
			action.Init(this, state);
			// Reset runs at load here, so any field the definition leaves out keeps Reset's
			// default; PlayMaker calls Reset only in the editor, when an action is added or reset,
			// and at runtime uses the saved field values.
			action.Reset();
			foreach (var f in def.fields ?? new List<PlayMakerFSM.FieldDef>())
			{
				var field = type.GetField(f.name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (field == null)
				{
					Debug.LogWarning(string.Format("FSM {0}: action {1} has no field '{2}'", Name, def.type, f.name));
					continue;
				}
				object value;
				try { value = string.IsNullOrEmpty(f.variable) ? FsmVariables.Convert(field.FieldType, f.value) : Variables.Find(f.variable); }
				catch (Exception e)
				{
					Debug.LogError(string.Format("FSM {0}: bad value '{1}' for {2}.{3}: {4}", Name, f.value, def.type, f.name, e.Message));
					continue;
				}
				if (value != null && !field.FieldType.IsInstanceOfType(value))
					Debug.LogWarning(string.Format("FSM {0}: '{1}' does not fit field {2}.{3}", Name, f.variable ?? f.value, def.type, f.name));
				else
					field.SetValue(action, value);
			}
			return action;
		}

		static Type FindActionType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (actionTypes)
			{
				if (actionTypes.TryGetValue(name, out var found)) return found;
				var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
				{
					try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
				}).Where(t => typeof(FsmStateAction).IsAssignableFrom(t) && !t.IsAbstract).ToList();
				found = all.FirstOrDefault(t => t.FullName == name)
					?? all.FirstOrDefault(t => t.FullName == "HutongGames.PlayMaker.Actions." + name)
					?? all.FirstOrDefault(t => t.Name == name);
				if (found != null) actionTypes[name] = found;
				return found;
			}
		}

		public void Start()
		{
			if (Started) return;
			Started = true;
			if (startState == null || !states.TryGetValue(startState, out var first))
			{
				Debug.LogError(string.Format("FSM {0}: start state '{1}' not found", Name, startState));
				return;
			}
			EnterState(first);
		}

		public void Update()
		{
			var state = ActiveState;
			if (state == null) return;
			int current = entry;
			foreach (var action in state.Actions)
			{
				if (action.Finished) continue;
				// Only OnUpdate runs each frame here; PlayMaker also calls OnFixedUpdate and
				// OnLateUpdate for actions that request them.
				action.OnUpdate();
				if (entry != current) return;
			}
		}

		public void Event(string eventName) { Event(new FsmEvent(eventName)); }

		public void Event(FsmEvent fsmEvent)
		{
			var name = fsmEvent != null ? fsmEvent.Name : null;
			if (ActiveState == null)
			{
				Debug.LogWarning(string.Format("FSM {0}: event '{1}' ignored, no active state", Name, name));
				return;
			}
			string target;
			if (name == null || !(globalTransitions.TryGetValue(name, out target) || ActiveState.transitions.TryGetValue(name, out target)))
			{
				if (name != FsmEvent.FinishedName)
					Debug.Log(string.Format("FSM {0}: event '{1}' has no transition from state {2}, ignored", Name, name, ActiveState.Name));
				return;
			}
			if (!states.TryGetValue(target, out var next))
			{
				Debug.LogError(string.Format("FSM {0}: event '{1}' leads to unknown state '{2}'", Name, name, target));
				return;
			}
			var previous = ActiveState;
			foreach (var action in previous.Actions)
			{
				action.Active = false;
				action.OnExit();
			}
			PreviousActiveState = previous;
			EnterState(next);
		}

		void EnterState(FsmState state)
		{
			int current = ++entry;
			ActiveState = state;
			foreach (var action in state.Actions)
			{
				action.Finished = false;
				action.Active = true;
			}
			entering = current;
			foreach (var action in state.Actions)
			{
				action.OnEnter();
				if (entry != current) return;
			}
			entering = -1;
			CheckFinished();
		}

		internal void ActionFinished(FsmStateAction action)
		{
			if (!action.Active || action.State != ActiveState) return;
			action.Finished = true;
			if (entering != entry) CheckFinished();
		}

		void CheckFinished()
		{
			if (ActiveState.Actions.All(a => a.Finished)) Event(FsmEvent.Finished);
		}
	}
}
