/*
 * Serializable settings for one tutorial step: its type and lesson, input and VFX switches, audio
 * layer count, a dismissal delay of 2 by default and a timer of -1 by default.
 */
using System;
using UnityEngine;
using com.galrarex;
using DG.Tweening;
using I2.Loc;

namespace com.galrarex 
{
	[Serializable]
	public class TutorialStep {
		public TutorialType type;
		public Lesson       lessonObject;

        [Header("Parameters")]
        public bool         disableInput;
        public bool         enableVFX;

        [Header("Audio")]
        public int audioLayers = 1;

        public float dismisalDelay = 2f;
        public float timer = -1f;

        public bool showWarnings = true;
	}

}
