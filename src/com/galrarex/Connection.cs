/*
 * Pairs a key Sequence with a target Frame, with an enabled flag that starts true.
 */
using System;

namespace com.galrarex
{
	[Serializable]
	public class Connection
	{
		public Sequence key;
		public Frame value;
		public bool enabled = true;
	}
}
