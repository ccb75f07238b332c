/*
 * StatisticsConfig holds a character's Statistic entries and a lazily built dictionary from
 * StatisticType to entry, and every lookup goes through that dictionary. Init fills the list with
 * one entry per enum value and builds the dictionary. Get, UpdateValue and AddValue then read and
 * write through it, and configs compare by their TOTAL_SCORE values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.galrarex;

namespace com.galrarex {

[CreateAssetMenu(fileName = "Statistics.asset", menuName = "Floor Kids/StatisticsConfig")]
public class StatisticsConfig : ScriptableObject, System.Runtime.Serialization.IDeserializationCallback, IComparable {

    public Character character {
        get;
        set;
    }

    public List<Statistic> statistics;

    /// <summary>
    /// Not serialized, so it starts null after loading and is rebuilt on first use. It holds the
    /// same Statistic objects as the list.
    /// </summary>
    [NonSerialized]
    private Dictionary<Statistic.StatisticType, Statistic> _dict;

    public void OnDeserialization(object sender) {
        MakeInternalDictRepresentation();
    }

    public void Init(Character c) {
        this.character = c;
        statistics = new List<Statistic>();
        // Also renames the character's object to its config name.
        c.name = c.config.name;

        // Adds one entry per StatisticType, NONE included. NONE stays in the list but is left out
        // of the dictionary.
        foreach(Statistic.StatisticType statType in System.Enum.GetValues(typeof(Statistic.StatisticType))) {
            statistics.Add(new Statistic { type = statType });
        }
        MakeInternalDictRepresentation();
        Debug.LogWarning("Created statistics with " + statistics.Count + " entries");
    }

    /// <summary>
    /// The dictionary shares these objects, so lookups see the zeros too.
    /// </summary>
    public void Reset() {
        foreach(Statistic stat in statistics) {
            stat.value = 0;
        }
    }

    public Statistic Get(Statistic.StatisticType type) {
        if (type == Statistic.StatisticType.NONE) {
            return null;
        }
        MakeInternalDictRepresentation();
        if (_dict.ContainsKey(type)) {
            return _dict[type];
        } else {
            Debug.LogWarningFormat("Stats doesn't contain {0}", type);
            return null;
        }
    }

    public void UpdateValue(Statistic.StatisticType type, float value) {
        MakeInternalDictRepresentation();
        if (_dict.ContainsKey(type)) {
            _dict[type].value = value;
        } else {
            Debug.LogWarningFormat("Stats doesn't contain {0}", type);
        }
    }

    /// <summary>
    /// Adds to the stored value and returns the new total, with a default step of 1; an entry at 2
    /// returns 3. When Get returns null, NONE included, a new entry holding value is put in the
    /// dictionary only, not in statistics.
    /// </summary>
    public float AddValue(Statistic.StatisticType type, float value=1f) {
        MakeInternalDictRepresentation();
        Statistic s = Get(type);
        if (s == null) {
            _dict[type] = new Statistic { type=type, value=value };
            return value;
        } else {
            return (_dict[type].value += value);
        }
    }


    private void MakeInternalDictRepresentation() {
        if (_dict != null) {
            return;
        }
        // ToDictionary throws ArgumentException if two entries share a type, so the list must hold
        // each type at most once.
        _dict = statistics.Where((Statistic stat) => stat.type != Statistic.StatisticType.NONE)
                          .ToDictionary((Statistic stat) => stat.type,
                                        (Statistic stat) => stat);

        Debug.Log("StatisticsConfig: Deserializing", this);
    }

    public int CompareTo(object obj) {
        StatisticsConfig other = (StatisticsConfig)obj;

        // Both configs need a TOTAL_SCORE entry. Without one, Get returns null and reading value
        // throws NullReferenceException.
        float myScore = this.Get(Statistic.StatisticType.TOTAL_SCORE).value;
        float otherScore = other.Get(Statistic.StatisticType.TOTAL_SCORE).value;

        return (myScore.CompareTo(otherScore));
    }

    /// <summary>
    /// Both operators delegate to CompareTo, so a counts as greater when its TOTAL_SCORE is higher.
    /// </summary>
    public static bool operator > (StatisticsConfig a, StatisticsConfig b) {
        return (a.CompareTo(b) > 0);
    }

    public static bool operator < (StatisticsConfig a, StatisticsConfig b) {
        return (a.CompareTo(b) < 0);
    }
}

} // namespace com.galrarex
