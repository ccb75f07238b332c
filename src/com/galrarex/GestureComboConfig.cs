/*
 * Serializable list of gesture combos, each pairing a gesture name with a move category. The
 * constructor fills a fixed default set of twelve entries: five TOPROCK, two DOWNROCK and five
 * POWER.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using com.galrarex;

namespace com.galrarex {
    [Serializable]
    public class GestureComboConfig
    {
        public List<GestureCombo> combos;
        public GestureComboConfig() {
            combos = new List<GestureCombo>();
            combos.Add(new GestureCombo("sixstep", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo("indiestep", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo("shuffle", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo("battlerock", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo("flip", MoveCategory.TOPROCK));

            // A name can appear under more than one category, as indiestep, sixstep and swipes do.
            // In this default list only the name and category together identify an entry.
            combos.Add(new GestureCombo("indiestep", MoveCategory.DOWNROCK));
            combos.Add(new GestureCombo("swipes", MoveCategory.DOWNROCK));
            
            combos.Add(new GestureCombo("sixstep", MoveCategory.POWER));
            combos.Add(new GestureCombo("swipes", MoveCategory.POWER));
            combos.Add(new GestureCombo("windmill", MoveCategory.POWER));
            combos.Add(new GestureCombo("backspin", MoveCategory.POWER));
            combos.Add(new GestureCombo("backspinjump", MoveCategory.POWER));
        }
    }
}
