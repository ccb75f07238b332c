/*
 * Shows a rank as a row of star images, one per direct child of this object: the first `rank`
 * stars use the achieved sprite and colour, and the rest use the pending ones. Start collects the
 * children into StarView entries and draws the stored rank. SetRank, SetPercentage and
 * StopAnimation change the rank and redraw through UpdateView. AnimateRankUpTo reveals stars one
 * at a time in a coroutine, and StopAnimation uses the kept handle to cancel it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AbstractGraphicRankView : MonoBehaviour
{
        public Sprite achievedIcon;
        public Sprite pendingIcon;
        public Color achievedColor = Color.white;
        public Color pendingColor = new Color(0, 0, 0, 0.25f);

        public int rank;

        /// <summary>
        /// DiscoverChildren fills this in Start and it is empty until then, so a rank set earlier
        /// is only stored and gets drawn when Start calls UpdateView.
        /// </summary>
        private List<StarView> stars = new List<StarView>();

        private IEnumerator coroutineHandle;

        void Start()
        {
                DiscoverChildren();
                UpdateView();
        }

        void DiscoverChildren()
        {
                // Takes direct children only, in hierarchy order; each child is expected to carry
                // an Image, while the Text is optional.
                stars = transform.Cast<Transform>().Select(t => {
                        var view = new StarView();
                        view.image = t.GetComponent<Image>();
                        view.label = t.GetComponent<Text>();
                        return view;
                }).ToList();
        }

        public void SetLabels(string[] labels)
        {
                // Labels match stars by index, and a star without a Text component keeps its text
                // unchanged.
                for (int i = 0; i < labels.Length; ++i)
                        if (stars[i].label)
                                stars[i].label.text = labels[i];
        }

        public void SetRank(com.galrarex.RoutineRank rr)
        {
                SetRank(com.galrarex.RoutineExtensions.ToInt(rr));
        }

        public void SetRank(int r)
        {
                rank = r;
                UpdateView();
        }

        public void AnimateRankUpTo(int r, float delayBetweenStars)
        {
  
                if (stars == null)
                        return;
                // The enumerator is kept so that StopAnimation can pass the same instance to
                // StopCoroutine.
                StartCoroutine(coroutineHandle = AnimateRankUpToCoroutine(r, delayBetweenStars));
        }

        IEnumerator AnimateRankUpToCoroutine(int r, float delayBetweenStars)
        {
                /*
                 Set all stars to pending
                 */
                foreach (var v in stars)
                {
                        v.image.sprite = pendingIcon;
                        v.image.color = pendingColor;
                }

                // Each punch lasts 1.4 times the delay: a 0.5 s gap between stars gives 0.7 s
                // tweens, so one star's tween is still running when the next star starts.
                float punchDur = delayBetweenStars * 1.4f;

                /*
                 Start handing out stars
                 */
                for (int i = 0; i < r; ++i)
                {
                        // The wait comes before each star, so the first star is delayed too. The
                        // rank field is not changed here, so a later UpdateView redraws from the
                        // stored rank.
                        yield return new WaitForSeconds(delayBetweenStars);
                        stars[i].image.sprite = achievedIcon;
                        stars[i].image.transform.DOPunchScale(Vector3.one * 1.05f, punchDur, 10, 1.0f);
                        stars[i].image.DOColor(achievedColor, punchDur);
                }
        }

        public void StopAnimation()
        {
                if (coroutineHandle != null)
                {
                        StopCoroutine(coroutineHandle);
                        coroutineHandle = null;
                }

                // Kills the tweens started on each Image; SetRank(0) then redraws every star as
                // pending.
                stars.Select(star => star.image).Each(img => img.DOKill());
                SetRank(0);
        }

        public void SetPercentage(float n)
        {
                // Turns the fraction into a star count: 0.6 of 5 stars gives 3, and
                // Mathf.RoundToInt sends a halfway value such as 2.5 to the even 2.
                rank = Mathf.RoundToInt(n * stars.Count);
                UpdateView();
        }

        public void UpdateView()
        {
                if (stars == null)
                        return;

                for (int i = 0; i < stars.Count; ++i)
                {
                        // Star i counts as achieved when rank > i, so rank 3 lights indices 0 to 2
                        // and rank 0 lights none.
                        stars[i].image.sprite = rank > i ? achievedIcon : pendingIcon;
                        stars[i].image.color = rank > i ? achievedColor : pendingColor;

                        // An optional ShadowRenderer is enabled only on achieved stars.
                        ShadowRenderer shadow = stars[i].image.GetComponent<ShadowRenderer>();
                        if (shadow)
                        {
                                shadow.enabled = rank > i;
                        }
                }
        }

        struct StarView
        {
                public Image image;
                public Text label;
        }
}
