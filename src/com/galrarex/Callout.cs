/*
 * Ties a control type and move category to an icon; seq is a property, so Unity does not serialize
 * it with the fields.
 */
using System;

namespace com.galrarex {
    [Serializable]
    public class Callout {
        public ControlType control;
        public MoveCategory category;
        public UnityEngine.Sprite icon;
        public Sequence seq {
            get;
            set;
        }
    }
}
