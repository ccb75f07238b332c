/*
 * Maps progress t to eased progress. EaseIn and EaseOut pick a curve by EaseType, and EaseInOut
 * joins them at the halfway point. The bounce curves come from BounceOut, a run of parabolic arcs;
 * EaseIn flips it.
 */
using UnityEngine;

namespace com.galrarex
{
    public enum EaseType
    {
        Quad,
        Cubic,
        Bounce
    }

    /// <summary>
    /// Easing curves over t from 0 to 1 (clamped), each giving 0 at 0 and 1 at 1.
    /// </summary>
    public static class Easing
    {
        public static float EaseIn(float t, EaseType type)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseType.Quad: return t * t;
                case EaseType.Cubic: return t * t * t;
                // Any type other than Quad or Cubic falls through to the bounce, mirrored in time
                // and value.
                default: return 1f - BounceOut(1f - t);
            }
        }

        public static float EaseOut(float t, EaseType type)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseType.Quad: return 1f - (1f - t) * (1f - t);
                case EaseType.Cubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return BounceOut(t);
            }
        }

        public static float EaseInOut(float t, EaseType type)
        {
            t = Mathf.Clamp01(t);
            // Each half runs its curve at double speed and is scaled to half height. For example,
            // Quad at t = 0.25 gives EaseIn(0.5) = 0.25, times 0.5 = 0.125.
            return t < 0.5f ? EaseIn(t * 2f, type) * 0.5f : 0.5f + EaseOut(t * 2f - 1f, type) * 0.5f;
        }

        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            // The last arc ends exactly at 1: at t = 1 the shifted t is 0.125/2.75, so 7.5625 ×
            // that squared = 0.015625, plus 0.984375.
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
