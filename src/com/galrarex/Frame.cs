/*
 * Serializable data for one animation frame: a primary sprite, alternate sprites, a holdable flag,
 * and contact-shadow positions with shadow scales.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    /// <summary>
    /// A single animation frame.
    /// </summary>
    [Serializable]
    public class Frame
    {
        public int id;
        public Sprite sprite;
        public List<Sprite> alternate;
        public bool holdable;

        public List<Shadows> contactShadows;
    }

    [Serializable]
    public class Shadows
    {
        public Vector2 contactPos;
        public Vector3 shadowScale;
    }
}
