/*
 * Shows one map location as a selectable button drawn over its container's artwork. Initialize
 * takes over the container Image's layout, hides that Image, fills in the name, rank total and
 * unlock requirement texts, and starts in the locked look. MapView then calls SetUnlocked or
 * AnimateUnlock. When the button is selected, an HSL effect animates, and either the rank summary
 * (unlocked) or the locked label (locked) is shown. Click raises OnClick, which MapView handles as
 * a location choice.
 */
using System;
using System.Linq;
using DG.Tweening;
using com.galrarex.rumble;
using com.galrarex.utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace com.galrarex
{
    /// <summary>
    /// An Image is required because Initialize fetches this object's Image and uses it as the
    /// selectable's target graphic.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class MapViewLocationButton : Selectable
    {
        /// <summary>
        /// Starts as a no-op delegate so Click can invoke it with no null check; subscribers add to
        /// it with +=.
        /// </summary>
        public Action<MapViewLocationButton> OnClick = b => { };
        public GameObject lockedLabelGroup;
        public GameObject lockedIcon;
        public Text label;
        public GameObject rankSummaryGroup;
        public Color disabledColor;
        public Color normalColor;
        public RhythmicSpriteAnimator unlockEffect;

        [HideInInspector] public LocationId id;
        [HideInInspector] public int index;
        /// <summary>
        /// Assigned by MapView; it stays null when no playable level matches this location.
        /// </summary>
        [HideInInspector] public LevelPlayConfig levelPlayConfig;

        LocationConfig _config;
        Image locationImage;
        Image labelImage;
        Image sourceLocationArt;
        /// <summary>
        /// Read by the select listeners to decide which group to show; AnimateUnlock sets it true
        /// before the visuals finish.
        /// </summary>
        bool isUnlocked;
        HueSaturationLightness hslEffect;

        protected override void Start()
        {
            base.Start();
            // The unlock effect stays hidden until AnimateUnlock turns it on.
            if (unlockEffect) unlockEffect.gameObject.SetActive(false);
        }

        public void Initialize(GameObject container, int i, LocationId lid)
        {
            id = lid;
            index = i;

            _config = GameData.Get.GetLocationConfig(id);
            sourceLocationArt = container.GetComponent<Image>();
            // The first child's Image is the label background that SetUnlocked tints.
            labelImage = transform.GetChild(0) ? transform.GetChild(0).GetComponent<Image>() : null;

            // The localization key is "Location/" followed by the config id, and the result is
            // uppercased.
            label.text = LocalizationManager.GetTranslation(string.Format("Location/{0}", _config.id)).ToUpper();

            // Copies the container art's pivot, anchors and size and zeroes the position, then
            // makes this image the transition target. The container's own Image is disabled so
            // only this copy draws.
            if (sourceLocationArt)
            {
                locationImage = gameObject.GetComponent<Image>();
                locationImage.sprite = _config.unlockedSprite;
                var t = locationImage.rectTransform;
                t.anchoredPosition = Vector2.zero;
                t.pivot = sourceLocationArt.rectTransform.pivot;
                t.anchorMin = sourceLocationArt.rectTransform.anchorMin;
                t.anchorMax = sourceLocationArt.rectTransform.anchorMax;
                t.sizeDelta = sourceLocationArt.rectTransform.sizeDelta;
                targetGraphic = locationImage;
                sourceLocationArt.enabled = false;
            }

            if (rankSummaryGroup)
            {
                var text = rankSummaryGroup.GetComponent<Text>();
                // Sums the routine ranks against 5 per routine; for example, 3 routines ranked 5,
                // 3 and 0 show "8/15".
                var sum = _config.routines.Sum(r => GameState.Get.GetRoutineRank(r.id).ToInt());
                var max = _config.routines.Count * 5;
                text.text = string.Format("{0}/{1}", sum, max);
                // The summary appears on select only while unlocked, and it starts hidden.
                UIUtils.AddSelectEventListenerGroup(this, (value, _, __) =>
                {
                    if (isUnlocked) rankSummaryGroup.SetActive(value);
                });
                rankSummaryGroup.SetActive(false);
            }

            if (lockedLabelGroup)
            {
                var text = lockedLabelGroup.GetComponent<Text>();
                text.text = string.Format("{0} {1}", _config.unlockLevel, LocalizationManager.GetTranslation("REQUIRED"));
                // Only this location adds a second requirement to the locked text.
                if (id == LocationId.UN)
                    text.text += string.Format(" & {0}", LocalizationManager.GetTranslation("ALL CHARACTERS"));
                UIUtils.AddSelectEventListenerGroup(
                    this, (value, _, __) => { if (!isUnlocked) lockedLabelGroup.SetActive(value); });
                lockedLabelGroup.SetActive(false);
            }

            hslEffect = GetComponent<HueSaturationLightness>();
            // Every button starts locked; MapView unlocks those that have a playable level.
            SetUnlocked(false);
        }

        /// <summary>
        /// Swaps the locked/unlocked sprite on both the container art and this image, and sets the
        /// label tint and lock icon. The select-driven groups change only on the next select.
        /// </summary>
        public void SetUnlocked(bool value)
        {
            isUnlocked = value;
            if (isUnlocked)
            {
                sourceLocationArt.sprite = _config.unlockedSprite;
                if (locationImage)
                {
                    locationImage.sprite = _config.unlockedSprite;
                }
                if (labelImage)
                {
                    labelImage.color = normalColor;
                }
                if (lockedIcon)
                {
                    lockedIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                sourceLocationArt.sprite = _config.lockedSprite;
                if (locationImage)
                {
                    locationImage.sprite = _config.lockedSprite;
                }
                if (labelImage)
                {
                    labelImage.color = disabledColor;
                }
                if (lockedIcon)
                {
                    lockedIcon.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Resets the visuals to locked so the unlock plays from the locked look, but sets
        /// isUnlocked at once so selecting already shows the rank summary. After the delay, the
        /// lock icon scales to 2x and fades over 0.75s starting 0.15s in, and the label tint runs
        /// for 0.5s from 0.75s in, so SetUnlocked(true) lands about 1.25s after the delay (1.75s
        /// for the default 0.5).
        /// </summary>
        public void AnimateUnlock(float delay = 0.5f)
        {
            if (isUnlocked) SetUnlocked(false);
            isUnlocked = true;
            Waiters.Wait(delay).Then(() =>
            {
                AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_AWESOME_15");
                if (unlockEffect) unlockEffect.gameObject.SetActive(true);
                lockedIcon.GetComponent<RectTransform>().DOScale(2f, 0.75f).SetDelay(0.15f).SetEase(Ease.InCirc);
                lockedIcon.GetComponent<Image>().DOFade(0f, 0.75f).SetDelay(0.15f);
                labelImage.DOColor(normalColor, 0.5f).SetDelay(0.75f).OnComplete(() => SetUnlocked(true));
            });
        }

        /// <summary>
        /// The only path from MapView's submit handling into OnLocationSelected.
        /// </summary>
        public void Click()
        {
            OnClick(this);
        }

        /// <summary>
        /// Selection animates the HSL effect toward (0, 0.45, 0), and deselection animates it back
        /// to zero.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (hslEffect) hslEffect.AnimateTo(new Vector3(0, 0.45f, 0), 0.75f, 0.5f);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            if (hslEffect) hslEffect.AnimateTo(Vector3.zero, 0.5f, 0.0f);
        }
    }
}
