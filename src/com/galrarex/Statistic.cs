/*
 * Statistic is one stat value tagged by a StatisticType, with label, icon and display settings.
 * GenerateStatisticString expands a text template in three passes. Bracketed stat references take
 * values from a StatisticsConfig, angle-bracketed terms take I2 translations, and braced names
 * take bonus values from GameData. Each pass rescans from the start after every replacement until
 * no opening marker is left.
 */
using System;
using UnityEngine;
using com.galrarex;

namespace com.galrarex {

[Serializable]
public class Statistic {

    public enum RowType {
        SUMMARY_ROW,
        DETAIL_ITEM,
        DETAIL_TOTAL,
        SPACER
    }

    /// <summary>
    /// Members are numbered in groups with gaps, and values are not always in declaration order:
    /// FIRE_GRADE is 905, placed before 901 to 904. StatisticsConfig.Init creates one entry per
    /// member, and templates name members as text through Enum.Parse. Renaming a member therefore
    /// breaks every template that uses the old name.
    /// </summary>
    public enum StatisticType {
        /// <summary>
        /// StatisticsConfig leaves NONE out of its dictionary, so Get returns null for it and a
        /// template naming it prints 0.
        /// </summary>
        NONE                            = 0,

        STAT_CROWD_SIZE                 = 2,

        RANK                            = 5,
        BASE_SCORE                      = 6,
        TOTAL_SCORE                     = 7,
        TOTAL_MOVES_SCORE               = 8,

        BUSKING_RANK                    = 10,
        BUSKING_ACCURACY                = 11,

        BUSKING_SCORE                 = 40,
        BUSKING_SCORE_TOPROCK         = 41,
        BUSKING_SCORE_DOWNROCK        = 42,
        BUSKING_SCORE_POWER           = 43,
        BUSKING_SCORE_FREEZE          = 44,

        BUSKING_PERFECT_COUNT         = 50,
        BUSKING_EARLY_COUNT           = 51,
        BUSKING_LATE_COUNT            = 52,

        BUSKING_TAP_SUCCESS           = 100,
        BUSKING_TAP_TOTAL             = 101,
        BUSKING_FASTTAP_SUCCESS       = 110,
        BUSKING_FASTTAP_TOTAL         = 111,
        BUSKING_ALTTAP_SUCCESS        = 120,
        BUSKING_ALTTAP_TOTAL          = 121,
        BUSKING_FASTALTTAP_SUCCESS    = 130,
        BUSKING_FASTALTTAP_TOTAL      = 131,
        BUSKING_HOLD_SUCCESS          = 140,
        BUSKING_HOLD_TOTAL            = 141,
        BUSKING_POSE_SUCCESS          = 150,
        BUSKING_POSE_TOTAL            = 151,
        BUSKING_FLICK_SUCCESS         = 160,
        BUSKING_FLICK_TOTAL           = 161,
        BUSKING_CLOCKWISE_SUCCESS     = 170,
        BUSKING_CLOCKWISE_TOTAL       = 171,
        BUSKING_COUNTERCLOCKWISE_SUCCESS = 180,
        BUSKING_COUNTERCLOCKWISE_TOTAL = 181,
        BUSKING_FREEZE_SUCCESS        = 190,
        BUSKING_FREEZE_TOTAL          = 191,
        BUSKING_PINCH_SUCCESS         = 200,
        BUSKING_PINCH_TOTAL           = 201,
        BUSKING_EXPAND_SUCCESS        = 210,
        BUSKING_EXPAND_TOTAL          = 211,

        // Different stats for each Category so we can graph them correctly
        TOPROCK_SCORE                 = 500,
        DOWNROCK_SCORE                = 501,
        POWER_SCORE                   = 502,
        FREEZE_SCORE                  = 503,

        TOPROCK_MULTIPLIER            = 510,
        DOWNROCK_MULTIPLIER           = 511,
        POWER_MULTIPLIER              = 512,
        FREEZE_MULTIPLIER             = 513,

        BATTLE_BURNS_SUCCEEDED        = 570,
        BATTLE_BURNS_FAILED           = 571,

        BATTLE_BURN_SCORE             = 575,
        BATTLE_BURN_SCORE_LOST        = 576,

        BATTLE_BURNS_AVOIDED          = 580,
        BATTLE_BURNS_BLOCKED          = 581,
        BATTLE_BURNS_HIT              = 582,

        FLAVOR_SCORE                  = 650,
        FLAVOR_GRADE                  = 651,

        TOTAL_MOVE_COUNT              = 660,
        UNIQUE_MOVE_COUNT             = 661,
        TOTAL_COMBOS_PERFORMED        = 662,
        UNIQUE_COMBOS_PERFORMED       = 663,
        COMBO_SCORE                   = 664,

        FLAVOR_DID_HOLD               = 665,
        FLAVOR_DID_POSE               = 666,
        FLAVOR_DID_HOP                = 667,
        FLAVOR_DID_REVERSAL           = 668,
        FLAVOR_DID_TAUNT              = 669,
        FLAVOR_DID_POWER_SPEED             = 670,
        FLAVOR_DID_FLIP               = 671,
        FLAVOR_DID_STROBE             = 672,        

        FLYNESS_SCORE                 = 675,
        FLYNESS_GRADE                 = 676,

        HOLD_COUNT                    = 680,
        POSE_COUNT                    = 681,
        HOP_COUNT                     = 682,
        REVERSAL_COUNT                = 683,
        TAUNT_COUNT                   = 684,
        POWER_SPEED_BONUS_COUNT            = 685,
        FLIP_COUNT                    = 686,
        STROBE_COUNT                  = 687,

        HOLD_SCORE                    = 690,
        POSE_SCORE                    = 691,
        HOP_SCORE                     = 692,
        REVERSAL_SCORE                = 693,
        TAUNT_SCORE                   = 694,
        POWER_SPEED_BONUS_SCORE            = 695,
        FLIP_SCORE                    = 696,
        STROBE_SCORE                  = 697,

        FLOW_SCORE                    = 700,
        FLOW_GRADE                    = 701,

        UPKEEP_FAILURE_COUNT          = 710,
        FALL_COUNT                    = 711,

        FLOW_BONUS_COUNT              = 715,
        FLOW_BONUS_OPPORTUNITIES      = 716,
        FLOW_BONUS_SCORE              = 717,

        MOVE_BONUS_COUNT_POWER        = 722,
        MOVE_BONUS_COUNT_FREEZE       = 723,
        MOVE_BONUS_SCORE_POWER        = 724,
        MOVE_BONUS_SCORE_FREEZE       = 725,

        FUNK_SCORE                    = 800,
        FUNK_GRADE                    = 801,

        FUNK_TOTAL_INPUTS             = 810,
        FUNK_ONBEAT_INPUTS            = 811,
        FUNK_PERCENT_ONBEAT           = 812,

        FUNK_CHORUS_FAST_HIT_COUNT    = 815,

        FUNK_CHORUS_1_SCORE           = 830,
        FUNK_CHORUS_1_HITS            = 831,
        FUNK_CHORUS_1_TOTAL           = 832,
        FUNK_CHORUS_1_PERCENT         = 833,
        FUNK_CHORUS_1_ERRORS          = 834,
        FUNK_CHORUS_1_GRADE           = 835,

        FUNK_CHORUS_2_SCORE           = 840,
        FUNK_CHORUS_2_HITS            = 841,
        FUNK_CHORUS_2_TOTAL           = 842,
        FUNK_CHORUS_2_PERCENT         = 843,
        FUNK_CHORUS_2_ERRORS          = 844,
        FUNK_CHORUS_2_GRADE           = 845,

        FIRE_SCORE                    = 900,
        FIRE_GRADE                    = 905,

        TOTAL_CROWD_REQUEST_COUNT     = 901,
        ACHIEVED_CROWD_REQUEST_COUNT  = 902,

        TOTAL_CROWD_REQUEST_DURATION     = 903,
        ACHIEVED_CROWD_REQUEST_DURATION  = 904,

        ACTIONS_TOTAL_USED            = 1000,
        ACTIONS_BURNS_USED            = 1001,
        ACTIONS_BOOSTS_USED           = 1002,
        ACTIONS_BLOCKS_USED           = 1003,

        ACTIONS_HIT                   = 1050,
        ACTIONS_BLOCKED               = 1051
    }

    public string name;
    public string description;

    [Header("Stat Type")]
    public StatisticType type;
    public string secondaryLabel;

    public Sprite icon;

    public bool showInSummary = true;
    public bool showInDetails = true;

    public string prefix = string.Empty;
    public string postfix = string.Empty;
    /// <summary>
    /// N0 is the .NET numeric format with group separators and no decimals; 12345.6 shows as 12,346
    /// under an English culture.
    /// </summary>
    public string displayFormat = "N0";

    /// <summary>
    /// A property rather than a field, so Unity's serializer does not save it with the asset.
    /// </summary>
    public float value {
        get;
        set;
    }

    /// <summary>
    /// [TYPE:fmt] inserts a stat formatted with a numeric format string, and [TYPE] inserts it with
    /// default formatting. &lt;term&gt; inserts a translation, and {Name} inserts a GameData bonus
    /// value.
    /// </summary>
    public static string GenerateStatisticString(string format, StatisticsConfig stats) {
        int index = format.IndexOf('[');
        while (index >= 0) {
            int splitIndex = format.IndexOf(':', index);
            int closeIndex = format.IndexOf(']', index);
            // A colon counts only if it comes before the closing bracket. A colon found further on
            // belongs to later text, so the reference is handled as plain [TYPE].
            if (splitIndex > 0 && splitIndex < closeIndex) {
                // Example: in "Score [TOTAL_SCORE:N0]", index is 6, the colon is at 18 and the
                // bracket at 21. That gives key "[TOTAL_SCORE:N0]", format "N0" and stat name
                // "TOTAL_SCORE".
                string key = format.Substring(index, (closeIndex-index)+1);
                string statSubstring = format.Substring(splitIndex+1, (closeIndex-1)-splitIndex);
                string stat = format.Substring(index+1, (splitIndex-1)-index);
                // With no stats object, the reference becomes 0 in the requested format.
                if (stats == null) {
                    format = format.Replace(key, (0).ToString(statSubstring));
                }
                else {
                    // Enum.Parse needs an exact member name and throws ArgumentException for any
                    // other text. When Get returns null, for NONE or a type the config lacks, the
                    // value is written as 0.
                    var found = stats.Get((StatisticType)Enum.Parse(typeof(StatisticType), stat));
                    // Replace swaps every copy of the key, so repeated references to one stat are
                    // all filled in one step.
                    format = format.Replace(key, (found != null ? found.value : 0f).ToString(statSubstring));
                }
            }
            else {
                // Plain references use float's default ToString, so 12.5 stays 12.5 with no
                // grouping.
                string key = format.Substring(index, (closeIndex-index)+1);
                string stat = format.Substring(index+1, (closeIndex-1)-index);
                if (stats == null) {
                    format = format.Replace(key, "0");
                }
                else {
                    var found = stats.Get((StatisticType)Enum.Parse(typeof(StatisticType), stat));
                    format = format.Replace(key, (found != null ? found.value : 0f).ToString());
                }
            }
            // The scan restarts from the start of the string. A '[' with no later ']' makes
            // closeIndex -1, and Substring then throws ArgumentOutOfRangeException.
            index = format.IndexOf('[');
        }

        // This pass runs after the stat pass, so a translation containing [TYPE] is left as
        // written. A translation containing {Name} is still expanded by the pass below.
        index = format.IndexOf('<');
        while (index >= 0) {
            // The term ends at the first '>' in the whole string, so no '>' may come before a '<'.
            // Any <...>, rich-text tags included, is treated as a term.
            string term = format.Substring(index+1, format.IndexOf('>')-1-index);
            string val = string.Empty;
            // A term containing '/' is used as a full term path; otherwise it is looked up under
            // Results, so <Moves> becomes Results/Moves.
            if (term.IndexOf('/') >= 0) {
                val = I2.Loc.LocalizationManager.GetTranslation(term);
            } else {
                val = I2.Loc.LocalizationManager.GetTranslation("Results/" + term);
            }
            // Either way the <term> is removed, which lets the loop move on. A translation that
            // itself contains '<' is expanded in turn.
            if (!string.IsNullOrEmpty(val)) {
                format = format.Replace("<"+term+">", val);
            }
            else {
                format = format.Replace("<"+term+">", string.Empty);
            }
            index = format.IndexOf('<');
        }

        index = format.IndexOf('{');
        while (index >= 0) {
            string term = format.Substring(index+1, format.IndexOf('}')-1-index);
            // Names are matched exactly and case-sensitively, so a template must spell each one as
            // written here, for example flipBaseScore.
            if (term == "HoldBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.HoldBonus.ToString());
            }
            else if (term == "PoseBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.PoseBonus.ToString());
            }
            else if (term == "ReversalBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.ReversalBonus.ToString());
            }
            else if (term == "PowerSpeedBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.PowerSpeedBonus.ToString());
            }
            else if (term == "NewMoveBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.NewMoveBonus.ToString());
            }
            else if (term == "HopBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.HopBonus.ToString());
            }
            else if (term == "TauntBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.TauntBonus.ToString());
            }
            else if (term == "flipBaseScore") {
                format = format.Replace("{"+term+"}", GameData.Get.flipBaseScore.ToString());
            }
            else if (term == "PowerStrobeBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.PowerStrobeBonus.ToString());
            }
            else if (term == "FlowBonusScore") {
                format = format.Replace("{"+term+"}", GameData.Get.FlowBonusScore.ToString());
            }
            else if (term == "BurnBonus") {
                format = format.Replace("{"+term+"}", GameData.Get.BurnBonus.ToString());
            }
            else {
                // An unknown name logs an error and returns the text expanded so far. Going on
                // would find the same '{' again and never end.
                Debug.LogError("Couldn't find format converter for " + term + " of GameData");
                return format;
            }
            index = format.IndexOf('{');
        }

        return format;
    }
}

} // namespace com.galrarex
