// Stand-in for I2 Localization: LocalizationParamsManager, named values put into {[NAME]} slots of the translations on its object.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour
	{
		readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			parameters[ParamName] = ParamValue;
			if (!localize) return;
			foreach (var l in GetComponents<Localize>()) l.OnLocalize(true);
		}

		internal string ApplyTo(string translation)
		{
			foreach (var p in parameters) translation = translation.Replace("{[" + p.Key + "]}", p.Value);
			return translation;
		}
	}
}
