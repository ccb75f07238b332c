// Stand-in for Rewired: the InputManager component; its Awake makes ReInput ready with the players and actions it lists.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class InputManager : MonoBehaviour
	{
		// Names of the players (ids are the indices) and of the actions (ids are the indices).
		// With no actions listed, any action name is accepted.
		public List<string> players = new List<string> { "Player0" };
		public List<string> actions = new List<string>();

		void Awake()
		{
			if (ReInput.isReady && ReInput.manager != this)
			{
				Debug.LogWarning("Rewired: an InputManager is already running, this one is destroyed.");
				Destroy(gameObject);
				return;
			}
			ReInput.Setup(this);
		}

		void OnDestroy()
		{
			if (ReInput.manager == this) ReInput.Shutdown();
		}
	}
}
