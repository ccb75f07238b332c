/*
 * Shows the coin count and crew XP progress within the current level. Level n spans XP from
 * (n-1)^2 * 1000 to n^2 * 1000.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening;

namespace com.galrarex
{
    public class PlayerInfo : MonoBehaviour
    {
        public Text coin;
        public Text xp;
        public Text level;
        public Text packs;
        public Slider xpSlider;

        public void UpdateXP(int level, float crewXP, bool animate = false)
        {
            // For level 3 with 6500 crew XP: min 4000, max 9000, distance 5000, amount 2500. The
            // slider gets 0.5 and the text reads "2500/5000".
            float xpmax = (Mathf.Pow(level, 2) * 1000);
            float xpmin = (Mathf.Pow(level - 1, 2) * 1000);
            float distance = xpmax - xpmin;
            float amount = crewXP - xpmin;

            if (xpSlider)
            {
                // Kills any running tween first, so an earlier animation cannot overwrite the new
                // value.
                xpSlider.DOKill();
                float value = amount / distance;

                if (animate)
                    xpSlider.DOValue(value, 1f, false);
                else
                    xpSlider.value = value;
            }

            if (xp)
            {
                xp.text = amount.ToString() + "/" + distance.ToString();
            }
        }

        public void UpdateCoin(int coins)
        {
            if (coin)
            {
                coin.text = coins.ToString();
            }
        }
    }
}
