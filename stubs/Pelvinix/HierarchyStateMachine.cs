// Stand-in for the com.pelvinix.Extensions library: HierarchyStateMachine, whose states are child objects shown one at a time.
using System.Collections.Generic;
using UnityEngine;

namespace com.pelvinix.Extensions
{
	public class HierarchyStateMachine : MonoBehaviour
	{
		public List<GameObject> states = new List<GameObject>();

		GameObject current;

		// Shows the state object of that name and hides the others; an unknown name hides them all.
		public void SetState(string stateName)
		{
			current = null;
			foreach (var state in states)
			{
				if (state == null) continue;
				bool active = state.name == stateName;
				state.SetActive(active);
				if (active) current = state;
			}
		}

		public GameObject GetCurrentState()
		{
			return current;
		}
	}
}
