/*
 * Serializable routine data whose Koreography and KoreographyTrack are named by resource strings.
 * Each asset is loaded on first read and then cached in a private field. Dispose clears those
 * caches, so the next read loads again. The public setters always throw, so the assets can only
 * come from the resource names.
 */
using System;
using UnityEngine;
using com.galrarex;
using SonicBloom.Koreo;

namespace com.galrarex {

[Serializable]
public class RoutineConfig : IDisposable
{
        public RoutineId        id;
        public string           routineName;
        public Sprite           icon;
        public bool             enabled;
        public string           chorusData;
        public float            targetIntroDuration = 2; // in seconds
        public float            targetOutroDuration = 2;
        public RoutineDifficulty     difficulty;
        public RoutineStyle     style;

        [LazyLoadResource(typeof(Koreography))]
        public string                           koreographyResource;
        [LazyLoadResource(typeof(KoreographyTrack))]
        public string                           koreographyTrackResource;

        private Koreography _koreography;
        public Koreography koreography {
            set {
                throw new NotSupportedException ("Setting koreography at runtime is not supported");
            }
            get {
                // This uses Unity's object truth test, so a destroyed asset also counts as missing
                // and is loaded again.
                if (_koreography) {
                    return _koreography;
                }
                // The resource string is converted to a Resources path first. If the load returns
                // null, the field stays null and the next read tries again.
                _koreography = CachingResources.Load<Koreography> (LazyLoadResourceUtils.ToResourcePath (koreographyResource));
                return _koreography;
            }
        }
        private KoreographyTrack _track;
        public KoreographyTrack track {
            set {
                throw new NotSupportedException ("Setting koreography at runtime is not supported");
            }
            get {
                if (_track) {
                    return _track;
                }
                _track = CachingResources.Load<KoreographyTrack> (LazyLoadResourceUtils.ToResourcePath (koreographyTrackResource));
                return _track;
            }
        }

    /// <summary>
    /// Only drops the cached references; nothing is unloaded here.
    /// </summary>
    public void Dispose() {
        this._koreography = null;
        this._track = null;
    }

}

} // namespace com.galrarex
