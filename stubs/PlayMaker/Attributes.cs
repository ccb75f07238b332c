// Stand-in for PlayMaker: the attributes the game's actions carry.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public string Category { get; }
		public ActionCategoryAttribute(string category) { Category = category; }
	}
}

namespace HutongGames.PlayMaker.Actions
{
	// Declared beside the actions, not in HutongGames.PlayMaker: two action files import both
	// HutongGames.PlayMaker and UnityEngine inside this namespace, where that would make [Tooltip] ambiguous.
	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public string Text { get; }
		public TooltipAttribute(string text) { Text = text; }
	}
}
