using System;

namespace com.galrarex
{
    // Marks a field that must be assigned in the inspector.
    [AttributeUsage(AttributeTargets.Field)]
    public class UnityNotNullAttribute : Attribute
    {
    }
}
