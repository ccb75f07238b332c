/*
 * Shows each player's portrait and running total score. PlayerScoreDisplay binds to one Character:
 * Initialize sets the portrait, tints the outlines by PlayerId and subscribes to the total-score
 * event. OnEnable and OnDisable keep that subscription in step with the object's active state.
 * ScoreDisplay, when enabled, shows only the panels that have been initialized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	public class PlayerScoreDisplay : MonoBehaviour
	{
		public Image Icon;
		public Text Value;
		public Image outline;
		public Image iconOutline;

		/// <summary>
		/// Set by Initialize; it gates the subscription changes in OnEnable and OnDisable, and
		/// ScoreDisplay uses it to choose which panels to show.
		/// </summary>
		public bool Initialized;

		Character player;

		public void Initialize(Character p)
	    {
			Debug.Log("Initializing Score Display for " + gameObject.name + " with character: " + p.config.name);
			if(Initialized)
	        {
				// The handler is removed from the previously bound player before player is
				// replaced.
				player.scoring.OnUpdatedTotalScore -= OnUpdatedTotalScore;
			}
			player = p;
			Icon.sprite = player.config.portraitSprite;
			// SINGLE and P1 share the P1 color; any id other than these and P2 gets black.
			switch (p.pid)
			{
				case PlayerId.SINGLE:
				case PlayerId.P1:
					SetPlayerColor(GameData.Get.p1Color);
					break;

				case PlayerId.P2:
					SetPlayerColor(GameData.Get.p2Color);
					break;

				default:
					SetPlayerColor(Color.black);
					break;
			}
			// The total shows "0" until the first score event arrives.
			Value.text = "0";

			// The handler on any previous character is removed above, so the total-score handler
			// is added once when Initialize is called again.
			player.scoring.OnUpdatedTotalScore += OnUpdatedTotalScore;

			Initialized = true;
		}

		void SetPlayerColor(Color c)
	    {
			outline.color = c;
			iconOutline.color = c;
	    }

	    void OnEnable()
	    {
			if(Initialized)
	        {
				// Removing a delegate that is not attached does nothing, so remove-then-add leaves
				// exactly one handler attached.
				player.scoring.OnUpdatedTotalScore -= OnUpdatedTotalScore;
				player.scoring.OnUpdatedTotalScore += OnUpdatedTotalScore;
			}
	    }

	    private void OnDisable()
	    {
			if(Initialized)
	        {
				player.scoring.OnUpdatedTotalScore -= OnUpdatedTotalScore;
			}
		}

	    void OnUpdatedTotalScore(float totalScore)
	    {
			// "N0" shows a whole number with group separators.
			Value.text = totalScore.ToString("N0");
		}
	}

	public class ScoreDisplay : MonoBehaviour
	{
		public PlayerScoreDisplay PlayerOneScore;
		public PlayerScoreDisplay PlayerTwoScore;
		public PlayerScoreDisplay PlayerThreeScore;
		public PlayerScoreDisplay PlayerFourScore;

		#region Lifecycle callbacks
		/// <summary>
		/// A panel with no reference assigned is skipped; the others are shown only if their
		/// Initialize has run.
		/// </summary>
		void OnEnable()
	    {
	        if (PlayerOneScore)
	        {
				PlayerOneScore.gameObject.SetActive(PlayerOneScore.Initialized);
	        }
	        if (PlayerTwoScore)
	        {
				PlayerTwoScore.gameObject.SetActive(PlayerTwoScore.Initialized);
	        }
	        if (PlayerThreeScore)
	        {
				PlayerThreeScore.gameObject.SetActive(PlayerThreeScore.Initialized);
			}

	        if (PlayerFourScore)
	        {
				PlayerFourScore.gameObject.SetActive(PlayerFourScore.Initialized);
			}
		}
		#endregion
	}
}
