/*
 * PlayMaker action that clears the CachingResources cache and finishes at once.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Floor Kids")]
	public class ClearResourceCache : FsmStateAction
	{
		public override void OnEnter()
		{
			CachingResources.ClearCache();
			Finish();
		}
	}
}
