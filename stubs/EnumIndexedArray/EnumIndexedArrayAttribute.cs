// Stand-in for the EnumIndexedArray inspector attribute: marks an array whose elements are indexed by an enum's values.
using System;
using UnityEngine;

namespace EnumArray
{
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumIndexedArrayAttribute : PropertyAttribute
	{
		public readonly Type enumType;

		public EnumIndexedArrayAttribute(Type enumType)
		{
			this.enumType = enumType;
		}
	}
}
