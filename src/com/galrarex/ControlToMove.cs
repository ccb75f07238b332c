/*
 * Serializable pair linking one ControlType to one Sequence.
 */
using System;
using UnityEngine;

namespace com.galrarex
{
	[Serializable]
	public class ControlToMove
	{
		public ControlType control;
		public Sequence move;
	}
}
