// Stand-in for PlayMaker: its built-in LoadLevel action (loads a scene by name, then finishes).
using UnityEngine.SceneManagement;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Level")]
	public class LoadLevel : FsmStateAction
	{
		public FsmString levelName;
		public bool additive;

		public override void Reset()
		{
			levelName = "";
			additive = false;
		}

		public override void OnEnter()
		{
			SceneManager.LoadScene(levelName.Value, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			Finish();
		}
	}
}
