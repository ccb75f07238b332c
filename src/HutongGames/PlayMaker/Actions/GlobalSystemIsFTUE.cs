/*
 * PlayMaker action that branches the global FSM on whether the BASICS tutorial flag is set.
 */
namespace HutongGames.PlayMaker.Actions
{
	using com.galrarex;
	using HutongGames.PlayMaker;
	using UnityEngine;

	[ActionCategory("Floor Kids")]
	[Tooltip("Is FTUE")]
	public class GlobalSystemIsFTUE : FsmStateAction
	{
		public override void OnEnter()
		{
			// The flag being unset means the basics tutorial has not been done. The action then
			// loads a tutorial dance config with an empty crowd before sending "Yes".
			if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0)
			{
				var tutorialConfig = DanceConfigUtil.CreateTutorialDanceConfig(TutorialFlag.BASICS);
				GameState.Get.currentLevelPlayConfig = tutorialConfig;
				GameState.Get.current.crowdSize = 0;
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Yes");
			}
			else
			{
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("No");
			}

			Finish();
		}
	}
}
