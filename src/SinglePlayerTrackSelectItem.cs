/*
 * One entry in the single-player routine list. Bind fills it from a routine configuration.
 * Selecting it stores that routine as the current one, shows its title and animates its rank
 * stars. Deselecting hides the title and stars and stops the animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SinglePlayerTrackSelectItem : MonoBehaviour
{
    [UnityNotNull]
    public Image routineIcon;
    [UnityNotNull]
    public Button button;
    [UnityNotNull]
    public TextMeshProUGUI titleText;
    [UnityNotNull]
    public AbstractGraphicRankView stars;

    public Image recordInner;
    public List<Sprite> recordAlternateImages;

    private RoutineConfig routine;
    bool highlighted;

    private void OnEnable()
    {
        if (highlighted)
        {
        }
    }

    protected void Start()
    {
        button.AddSelectEventListenerGroup(OnSelectChanged);
        // Title and stars stay hidden until the item is selected.
        titleText.gameObject.SetActive(false);
        stars.gameObject.SetActive(false);
    }


    void OnSelectChanged(bool selected, UIBehaviour target, BaseEventData evt)
    {
        highlighted = selected;

        titleText.gameObject.SetActive(selected);
        stars.gameObject.SetActive(selected);

        if (selected)
        {
            // The most recently selected item decides the current routine; this needs Bind to have
            // supplied a non-null routine.
            GameState.Get.current.routine = routine;
            // Stars animate up to the saved rank for this routine.
            stars.AnimateRankUpTo(GameState.Get.GetRoutineRank(routine.id).ToInt(), 0.08f);
            AudioManager.Get.PlayNextMenuSequenceClip();

            com.galrarex.rumble.RumbleManager.Get.PlayDefaultForEvent(evt);
        }
        else
        {
            stars.StopAnimation();
        }
    }

    public void Bind(RoutineConfig value)
    {
        routine = value;
        // A null routine is stored but leaves the visuals as they were.
        if (routine == null)
            return;

        // The record image is picked by routine id modulo the image count; for example, id 7 with
        // three images picks index 1.
        if (recordInner != null && recordAlternateImages != null && recordAlternateImages.Count > 0)
            recordInner.sprite = recordAlternateImages.ElementAt((int)routine.id % recordAlternateImages.Count);

        // Renames the GameObject after the routine.
        name = routine.routineName;

        routineIcon.sprite = routine.icon;

        titleText.text = routine.routineName.ToUpper();
    }
}
