/*
 * Fills four stat sliders from a character config, colouring each fill image with its move
 * category's colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
public class CharacterStats : MonoBehaviour {
    public Slider topRockStat;
    public Slider downRockStat;
    public Slider powerStat;
    public Slider freezeStat;

    public void SetStats(com.galrarex.CharacterConfig cd)
    {

        topRockStat.fillRect.GetComponent<Image>().color = GameData.Get.GetColorForMoveCategory(MoveCategory.TOPROCK);
        downRockStat.fillRect.GetComponent<Image>().color = GameData.Get.GetColorForMoveCategory(MoveCategory.DOWNROCK);
        powerStat.fillRect.GetComponent<Image>().color = GameData.Get.GetColorForMoveCategory(MoveCategory.POWER);
        freezeStat.fillRect.GetComponent<Image>().color = GameData.Get.GetColorForMoveCategory(MoveCategory.FREEZE);

        // wholeNumbers is turned off so fractional config values are not rounded. The values are
        // still clamped to each slider's own min and max.
        topRockStat.wholeNumbers = false;
        downRockStat.wholeNumbers = false;
        powerStat.wholeNumbers = false;
        freezeStat.wholeNumbers = false;

        topRockStat.value = cd.topRockStat;
        downRockStat.value = cd.downRockStat;
        powerStat.value = cd.powerStat;
        freezeStat.value = cd.freezeStat;
    }
}
}
