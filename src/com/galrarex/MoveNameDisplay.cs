/*
 * Shows the name, category icon and running score of the move a character is performing, and fades
 * it all out between moves. Initialize binds the Character and chooses the text alignment.
 * OnEnable and OnDisable subscribe and unsubscribe the scoring events, whose handlers only touch
 * the display while isActive is true. StartNameDisplay cancels any fade, makes the canvas group
 * opaque and runs AnimateMoveName, which times its reveal to finish with the transition.
 * StopNameDisplay sends a clone of the score text flying toward the player's side, except before
 * the first move, then fades the display and stops the reveal.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	public class MoveNameDisplay : MonoBehaviour
	{
		public TextMeshProUGUI MoveName;
		public TextMeshProUGUI CategoryName;
		public Image CategoryIcon;
		public TextMeshProUGUI MoveScore;
		public RectTransform originalityBonusAttach;
		public ScoreVisual scoreVisualPrefab;
		public GameObject fireIcon;

		private Character character;

		public float moveNameAnimDuration = 0.4f;
		public float moveNameAnimScale = 1.25f;
		public float scoreFadeDuration = 1f;

		/// <summary>
		/// True while AnimateMoveName runs, from clearing the texts until the name has settled.
		/// </summary>
		public bool animationInProgress { get; set; }

		private TextEffectColor moveNameColor;
		private TextEffectColor moveScoreColor;
		private MoveCategory currentCategory;

		private float origScoreFontSize;
		private Vector2 origMoveNamePos;

		private ScoreVisualObjectPooler originalityBonusObjectPool;

		private ScoreVisual originalityBonusVisual;

		/// <summary>
		/// Set by StartNameDisplay and cleared by StopNameDisplay; the scoring handlers ignore
		/// events while it is false.
		/// </summary>
		private bool isActive;

		private Coroutine transitionCoroutine;
		private Coroutine fadeOutCoroutine;

		/// <summary>
		/// Holds the clone made by the latest ScoreFadeSequence; a newer call destroys it before
		/// making its own.
		/// </summary>
		private GameObject fadingScoreVisual;

		/// <summary>
		/// Stays true until the first StartNameDisplay, so a StopNameDisplay before any move has no
		/// score to fly off.
		/// </summary>
		private bool isFirstMove = true;

		void Awake()
	    {
			moveNameColor = MoveName.GetComponent<TextEffectColor>();
			moveScoreColor = MoveScore.GetComponent<TextEffectColor>();
			fireIcon.SetActive(false);

			// worldPositionStays is false, so the pool parent takes the attach point's local space
			// and pooled visuals appear there.
			var originalityPoolParent = new GameObject();
			originalityPoolParent.transform.SetParent(originalityBonusAttach, false);
			originalityPoolParent.name = "OriginalityPoolParent";

			originalityBonusObjectPool = new ScoreVisualObjectPooler(4, scoreVisualPrefab, originalityPoolParent.transform);

			// These are captured before any animation runs and serve as the rest values the
			// animations return to.
			origScoreFontSize = MoveScore.fontSize;
			origMoveNamePos = MoveName.rectTransform.anchoredPosition;
		}

	    void Start()
	    {
			// Both texts start in the TOPROCK color until a move sets a category.
			var nameColor = GameData.Get.GetColorForMoveCategory(MoveCategory.TOPROCK);
			moveNameColor.ChangeColor(nameColor);
			moveScoreColor.ChangeColor(nameColor);
		}

		void OnEnable()
		{
			Hide(true);

			// Initialize sets character before calling SetActive(true), so enabling from there
			// subscribes the handlers. Before Initialize there is nothing to subscribe to.
			if (character)
			{
				character.scoring.OnUpdatedCurrentMoveScore += OnUpdatedCurrentMoveScore;
				character.scoring.OnFlavorBonus += OnFlavorBonus;
				character.scoring.OnFire += OnFire;
			}
		}

		void OnDisable()
		{
			if (character)
			{
				character.scoring.OnUpdatedCurrentMoveScore -= OnUpdatedCurrentMoveScore;
				character.scoring.OnFlavorBonus -= OnFlavorBonus;
				character.scoring.OnFire -= OnFire;
			}
		}

		public void Initialize(Character c)
		{
			character = c;
			gameObject.SetActive(true);
			Hide(immediate:true);

			//if we're in practice, we want to align the text to the middle, because there's no score display
			if(GameState.Get.current.danceMode == DanceMode.PRACTICE)
			{
				MoveName.alignment = TextAlignmentOptions.MidlineLeft;
			}
			//else if we're in the tutorial and it hasn't been completed, we want to center the text because the score display is disabled
			else if((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0)
			{
				MoveName.alignment = TextAlignmentOptions.Midline;
			}
		}

		public void StopNameDisplay()
		{
			isActive = false;
			if (!isFirstMove)
			{
				// ScoreFadeSequence must run before Hide, because Hide clears MoveScore.text and
				// the clone copies whatever text is there.
				ScoreFadeSequence();
			}

			Hide();

			// Stopping the reveal keeps it from filling in the texts after the display has been
			// hidden.
			if (transitionCoroutine != null)
			{
				StopCoroutine(transitionCoroutine);
				transitionCoroutine = null;
			}
		}

		public void StartNameDisplay(Sequence seq, float duration)
		{
			// Cancelling a running fade keeps it from driving alpha back toward 0 after it is set
			// to 1 below.
			if(fadeOutCoroutine != null)
			{
				StopCoroutine(fadeOutCoroutine);
				fadeOutCoroutine = null;
			}

			gameObject.GetComponent<CanvasGroup>().alpha = 1f;
			isActive = true;
			transitionCoroutine = StartCoroutine(AnimateMoveName(seq, duration));

			isFirstMove = false;
		}

		/// <summary>
		/// With immediate, alpha drops to 0 at once. Otherwise a fade starts only from full
		/// opacity, so hiding an already fading or hidden display does not restart it.
		/// </summary>
		public void Hide(bool immediate = false)
		{
			MoveScore.text = string.Empty;

			if(fadeOutCoroutine != null)
			{
				StopCoroutine(fadeOutCoroutine);
				fadeOutCoroutine = null;
			}

			if (immediate)
			{
				gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			}
			else if (gameObject.GetComponent<CanvasGroup>().alpha == 1f)
			{
				fadeOutCoroutine = StartCoroutine(AnimateFadeOut());
			}

			DestroyScoreVisual(originalityBonusVisual, originalityBonusObjectPool);
		}

		IEnumerator AnimateMoveName(Sequence seq, float transitionDuration)
		{
			MoveName.text = string.Empty;
			CategoryName.text = string.Empty;
			MoveScore.text = string.Empty;
			CategoryIcon.gameObject.SetActive(false);

			animationInProgress = true;

			float animDuration = moveNameAnimDuration;
			// The wait makes the reveal end with the transition. For example, a 1.0 s transition
			// and a 0.4 s animation wait 0.6 s; transitions of 0.4 s or less start at once.
			if(transitionDuration > moveNameAnimDuration)
			{
				yield return new WaitForSeconds(transitionDuration - moveNameAnimDuration);
				animDuration = moveNameAnimDuration;
			}

			UpdateMoveName(seq);

			float t = 0f;
			// Together the two loops run t from 0 to 0.8 × animDuration (0.32 s with the default).
			// The name drops from 50 units above its rest position while fading in. The
			// assignments after the loops set the exact rest position and 0.85 alpha.
			while( t < animDuration * 0.2f ){
				MoveName.rectTransform.anchoredPosition = Vector2.Lerp(origMoveNamePos + new Vector2(0f, 50f), origMoveNamePos, Easing.EaseOut(t, EaseType.Bounce));
				MoveName.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.85f), t);
				t += Time.deltaTime;
				yield return null;
			}

			while ( t < animDuration * 0.8f ){

				MoveName.rectTransform.anchoredPosition = Vector2.Lerp(origMoveNamePos + new Vector2(0f, 50f), origMoveNamePos, Easing.EaseOut(t, EaseType.Bounce));
				MoveName.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.85f), t);
				t += Time.deltaTime;
				yield return null;
			}

			MoveName.rectTransform.anchoredPosition = origMoveNamePos;
			MoveName.color = new Color(1f, 1f, 1f, 0.85f);


			animationInProgress = false;
		}

		/// <summary>
		/// Alpha falls linearly over 2 s; for example, at t = 0.5 alpha is 0.75.
		/// </summary>
		IEnumerator AnimateFadeOut()
		{
			gameObject.GetComponent<CanvasGroup>().alpha = 1f;

			float t = 0f;
			float duration = 2f;

			while(t < duration)
			{
				gameObject.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1f, 0f, t/duration);
				t += Time.deltaTime;
				yield return null;
			}

			gameObject.GetComponent<CanvasGroup>().alpha = 0f;
		}

		private void UpdateMoveName(Sequence seq)
		{
			// The text colors change only when the category differs from the last move's.
			if (currentCategory != seq.category)
			{
				currentCategory = seq.category;
				var col = GameData.Get.GetColorForMoveCategory(currentCategory);
				moveNameColor.ChangeColor(col);
				moveScoreColor.ChangeColor(col);
			}
			CategoryIcon.sprite = GameData.Get.GetFramedIconForMoveCategory(currentCategory, true);
			CategoryIcon.gameObject.SetActive(true);

			MoveName.text = seq.displayName.ToUpper();
			CategoryName.text = seq.category.ToString();

			// The score's x is set to minus half the name's preferred width. For example, a
			// 300-unit name puts the score at x = −150.
			MoveScore.rectTransform.anchoredPosition = new Vector2(-LayoutUtility.GetPreferredWidth(MoveName.rectTransform) / 2f, MoveScore.rectTransform.anchoredPosition.y);

			// With MidlineLeft, as in practice, the icon keeps its position. Otherwise it sits 10
			// units past the name's left half-width, so a 300-unit name gives x = −160.
			if (MoveName.alignment != TextAlignmentOptions.MidlineLeft)
			{
				float stretchDistance = LayoutUtility.GetPreferredWidth(MoveName.rectTransform) / 2f;
				CategoryIcon.rectTransform.anchoredPosition = new Vector2(-stretchDistance - 10f, CategoryIcon.rectTransform.anchoredPosition.y);
			}
		}

		private void ScoreFadeSequence()
		{
			if(fadingScoreVisual != null)
			{
				Destroy(fadingScoreVisual);
			}

			//we will animate this fading in parallel to allow for multiple scores to fade at once, so we need to clone it
			fadingScoreVisual = GameObject.Instantiate(MoveScore.gameObject, MoveScore.transform.parent.parent, true);
			var textComp = fadingScoreVisual.GetComponent<TextMeshProUGUI>();
			// The clone is captured locally, so the last step destroys this clone even if a later
			// call has replaced fadingScoreVisual.
			var clone = fadingScoreVisual;
			var origPos = textComp.rectTransform.anchoredPosition;

			//p2 goes to the right, everyone else goes to the left
			Vector2 targetPos;
			if (character.pid == PlayerId.P2)
			{
				targetPos = new Vector2(375f, 375f);
			}
			else
			{
				targetPos = new Vector2(-375f, 375f);
			}

			// There are three phases: 20% grows the font to 1.25×, 30% wobbles it ±4 points
			// through one sine cycle, and 50% slides and fades the clone. With scoreFadeDuration 1
			// these take 0.2, 0.3 and 0.5 s. The null checks skip the work once the clone has been
			// destroyed.
			Waiters.Interpolate(scoreFadeDuration * 0.2f, t =>
			{
				if(fadingScoreVisual != null && textComp != null)
				{
					textComp.fontSize = Mathf.Lerp(origScoreFontSize, origScoreFontSize * 1.25f, Easing.EaseOut(t, EaseType.Quad));
				}
			}).ThenInterpolate(scoreFadeDuration * 0.3f, t =>
			{
				if (fadingScoreVisual != null && textComp != null)
				{
					textComp.fontSize = origScoreFontSize * 1.25f + 4f * Mathf.Sin(2 * Mathf.PI * t);
				}
			}).ThenInterpolate(scoreFadeDuration * 0.5f, t =>
			{
				if (fadingScoreVisual != null && textComp != null)
				{
					textComp.rectTransform.anchoredPosition = Vector2.Lerp(origPos, targetPos, t);
					textComp.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0f), t);
				}
			}).Then(() =>
			{
				if (clone != null)
				{
					Destroy(clone);
				}
				// The field is cleared only if it still points at this clone, so a newer clone is
				// not lost.
				if (fadingScoreVisual == clone)
				{
					fadingScoreVisual = null;
				}
			});
		}

		void OnUpdatedCurrentMoveScore(float currentMoveScore)
		{
			// if we're no longer critiquing this player, stop updating (this can happen if score is triggered by Boi with pending bonus points)
			if (!isActive || !character.scoring.keepingScore)
			{
				return;
			}

			string scoreStr = string.Empty;
			// A score of zero or less shows as empty. "N0" rounds to a whole number with group
			// separators, so 12345.6 becomes "12,346" in an English culture.
			if (currentMoveScore > 0f)
			{
				scoreStr = currentMoveScore.ToString("N0");
			}
			MoveScore.text = scoreStr;
		}

		void OnFlavorBonus(float value, int count)
		{
			if (!isActive)
			{
				return;
			}
		}

		void OnFire(bool on)
		{
			// The icon is only toggled when its state actually changes and the display is active.
			if (fireIcon.activeSelf == on || !isActive)
			{
				return;
			}
			fireIcon.gameObject.SetActive(on);
		}

		#region animations
		/// <summary>
		/// Hides a non-null visual and returns one slot to its pool.
		/// </summary>
		private void DestroyScoreVisual(ScoreVisual vis, ScoreVisualObjectPooler pool)
		{
			if (vis != null)
			{
				vis.gameObject.SetActive(false);
				vis = null;
				pool.ReleaseObject();
			}
		}

		/// <summary>
		/// Grows MoveScore's font along sin(t/duration), which reaches sin(1) ≈ 0.84, or about
		/// 1.42× size, then resets the size.
		/// </summary>
		IEnumerator ScoreBumpAnim(float duration)
		{
			float t = 0f;

			while (t < duration)
			{
				t += Time.deltaTime;
				MoveScore.fontSize = (int)Mathf.Lerp(origScoreFontSize, origScoreFontSize * 1.5f, (Mathf.Sin(t / duration)));
				yield return null;
			}

			MoveScore.fontSize = (int)origScoreFontSize;
		}
		#endregion
	}
}
