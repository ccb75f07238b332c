/*
 * Marks a string field as holding a resource path and records which asset type that path loads.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class LazyLoadResourceAttribute : PropertyAttribute {
	public readonly Type ResourceType;

	public LazyLoadResourceAttribute(Type resourceType) {
		ResourceType = resourceType;
	}
}
