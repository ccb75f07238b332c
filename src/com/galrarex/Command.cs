/*
 * Holds one request sent to a character to evaluate. CompareTo orders by type, then sequence,
 * category, subcategory and finally enabled. controlType and immediate are ignored, so commands
 * that differ only in those compare equal.
 */
using System;

namespace com.galrarex
{
    public class Command : IComparable<Command>
    {
        public CommandType type;
        public Sequence sequence;
        public MoveCategory category;
        public SubCategory subCategory;
        public ControlType controlType = ControlType.UNKNOWN;
        public bool enabled;
        public bool immediate;

        public int CompareTo(Command other) {
            if (type != other.type) {
                return type.CompareTo(other.type);
            }
            if (sequence != other.sequence) {
                return sequence.CompareTo(other.sequence);
            }
            if (category != other.category) {
                return category.CompareTo(other.category);
            }
            if (subCategory != other.subCategory) {
                return subCategory.CompareTo(other.subCategory);
            }
            return enabled.CompareTo(other.enabled);
        }
    }
}
