/*
 * PlayMaker action that loads the current location's story scene, replacing every open scene.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneUtils = com.galrarex.SceneUtils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Floor Kids")]
    public class GlobalSystemPlayLocationCutscene : FsmStateAction
    {
		public override void OnEnter()
		{
			try
			{
                
                string storyscene = com.galrarex.GameState.Get.current.locationConfig.locationStorySceneName;

				// An empty name and a name missing from the build both throw. They are then
				// handled by the same catch as any other error.
				if (string.IsNullOrEmpty(storyscene))
				{
					throw new Exception(string.Format("Cutscene name '{0}' not defined in GameData.", storyscene));
				}
				else if(!SceneUtils.ContainsScene(storyscene))
				{
					throw new Exception(string.Format("Cutscene {0} not found in build.", storyscene));
				}
				else
				{
					SceneManager.LoadScene(storyscene, LoadSceneMode.Single);
                }
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to load location cutscene, skipping. Original error:");
				Debug.LogException(e);
                // On failure the FSM gets "Next" so the flow moves past the cutscene. The finally
                // block calls Finish on both the success and failure paths.
                Fsm.Event("Next");
			}
			finally
			{
                Finish();
			}
		}
	}
}
