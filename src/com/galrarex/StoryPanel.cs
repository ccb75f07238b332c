/*
 * Base for cutscene panels. PlayOnEnable arms the panel so that its next OnEnable calls Play,
 * which raises onPlay.
 */
using UnityEngine;

namespace com.galrarex
{
	[RequireComponent(typeof(UnityEngine.UI.Image))]
	public class StoryPanel : MonoBehaviour
	{
		bool isWaitingForEnable;

		public event System.Action<StoryPanel> onPlay = _ => { };

		public virtual void PlayOnEnable()
		{
			isWaitingForEnable = true;
		}
		protected virtual void OnEnable()
		{
			if (isWaitingForEnable)
				Play();
		}
		public virtual void Play()
		{
			onPlay(this);
		}
		public virtual void CompleteAnimation()
		{
			gameObject.SetActive(true);
		}
	}
}
