/*
 * Runs a tabbed options dialog built from its OptionsTab children. Only tabs whose ShouldDisplay
 * is true get a visible button and a click handler, and the first such tab is selected on start.
 * Selecting a tab recolours every tab label, shows only that tab's content and moves focus to its
 * first control. Gamepad L or ZL and R or ZR step to the previous or next displayable tab,
 * skipping hidden ones, and Plus or Minus close the dialog.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.EventSystems;
using IL = I2.Loc.LocalizationManager;
using TMPro;
using Rewired.Demos;
using Object = UnityEngine.Object;
using com.galrarex.OutOfBounds;
using com.galrarex.rumble;

using UINavigation = UnityEngine.UI.Navigation;


namespace com.galrarex {
    public class OptionsScreen : BaseDialog {
        OptionsTab[] tabs;
        /// <summary>
        /// -1 means no tab has been chosen yet, and UpdateFirstSelected does nothing while it stays
        /// that way.
        /// </summary>
        int currentTab = -1;

        protected override void Start()
        {
            base.Start();
            name = "Options Screen";
            // The attached focus helper can later restore focus within this dialog's controls,
            // including those in inactive tabs, when gamepad navigation loses it.
            GamepadFocusHelper.AddTo(this);
            tabs = GetComponentsInChildren<OptionsTab>(true);

            for ( int i = 0; i < tabs.Length; i++)
            {
                tabs[i].TabButton.gameObject.SetActive(tabs[i].ShouldDisplay());
                if (tabs[i].ShouldDisplay())
                {
                    // The loop index is copied so that each listener captures its own tab number
                    // rather than the final value of i.
                    int delegateIndex = i;

                    tabs[i].TabButton.onClick.AddListener(() => SelectTab(delegateIndex));
                    if( currentTab < 0 && tabs[i].ShouldDisplay()) 
                        SelectTab(i);
                }
            }
        }

        protected override void UpdateFirstSelected () {
            if ( currentTab >= 0 && tabs[currentTab].firstSelected != null ) {
                eventSystem.SetSelectedGameObject( tabs[currentTab].firstSelected );
            }
        }

        public void SelectTab(int tabNum)
        {
            currentTab = tabNum;
            for(int i = 0; i < tabs.Length; ++i)
            {
                // A tab label may be a legacy Text or a TextMeshPro label. The legacy one is
                // checked first.
                if (tabs[i].TabButton.GetComponentInChildren<Text>())
                {
                    tabs[i].TabButton.GetComponentInChildren<Text>().color = ( i == tabNum ) ? GameData.Get.HighlightColor : Color.grey;
                }
                else
                {
                    tabs[i].TabButton.GetComponentInChildren<TextMeshProUGUI>().color = (i == tabNum) ? GameData.Get.HighlightColor : Color.grey;
                }
                tabs[i].TabButton.GetComponent<ProceduralImage>().color = Color.black;
                tabs[i].gameObject.SetActive(i == tabNum);				
            }
            UpdateFirstSelected( );
        }

        public void NextTab()
        {
            // There is no wrap-around. On the last tab, or when no later tab is displayable, the
            // current tab stays.
            if (tabs == null || tabs.Length == 0 || currentTab + 1 >= tabs.Length) { return; }
            for(int i = currentTab + 1; i < tabs.Length; i++)
            {
                if (tabs[i].ShouldDisplay())
                {
                    AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A");
                    SelectTab(i);
                    break;
                }
            }
        }

        public void PreviousTab()
        {
            // Starting from -1 the loop never runs, so PreviousTab does nothing before a tab is
            // selected.
            for (int i = currentTab - 1; i >= 0; i--)
            {
                if (tabs[i].ShouldDisplay())
                {
                    AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A");
                    SelectTab(i);
                    break;
                }
            }
        }

        protected override void OnGamepadButtonPressed(PressedButton button, int cid)
        {
            if (button == PressedButton.L || button == PressedButton.ZL)
            {
                PreviousTab();
            }
            if (button == PressedButton.R || button == PressedButton.ZR)
            {
                NextTab();
            }
            if(button == PressedButton.Plus || button == PressedButton.Minus)
            {
                Close();
            }
            // The base handler still receives every button after the tab and close handling here.
            base.OnGamepadButtonPressed(button, cid);
        }
    }
}
