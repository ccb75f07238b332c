/*
 * Serializable pairing of a LocationId with the GameObject that holds it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace com.galrarex {
	[Serializable] 
	public class MapLocationContainer {
		public LocationId id;
		public GameObject container;
	}
}
