/*
 * Unity asset that holds input option flags and a list of pattern-to-control mappings, which it
 * turns into a lookup on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex {
	
	[Serializable]
	public class ButtonPatternMapping {
		public ButtonPattern pattern;
		public ControlType controlType;
	}

	
	[CreateAssetMenu(fileName="ButtonPattern.asset", menuName = "Floor Kids/ButtonPatternConfig")]
	public class ButtonPatternConfig : ScriptableObject {

		public bool holdFreezes = false;
		public bool clutchPower = false;
		public bool directionClutch = false;
		public bool explicitDirections = false;
		public bool XYHolds = false;

		public int beatRange = 2;

		public List<ButtonPatternMapping> patterns;
		Dictionary<ButtonPattern,ControlType> _dict;

		/// <summary>
		/// Builds the lookup on the first call only, so later changes to patterns are not seen. A
		/// repeated pattern makes Add throw.
		/// </summary>
		public Dictionary<ButtonPattern,ControlType> GetDictionary(){
			if (_dict == null){
				_dict = new Dictionary<ButtonPattern,ControlType>();
				for (int i = 0; i < patterns.Count; i++){
					var map = patterns[i];
					_dict.Add(map.pattern,map.controlType);
				}
			}
			return _dict;
		}
	}
}
