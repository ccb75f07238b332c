/*
 * Holds one move card's data: the sequence and move it stands for, its face sprites, its movement
 * flags, and a sprite for the card's back loaded lazily from a resource path.
 */
using System;
using UnityEngine;

namespace com.galrarex {
    [Serializable]
    public class CharacterMoveCardConfig : IDisposable {
        public Int32 moveIndex;
        public String sequenceId;
        public String moveName;
        public MoveCategory moveCategory;
        public ControlType controlType;
        public Sprite moveFaceBackground;
        public Sprite moveFaceSilhouette;

        [LazyLoadResource(typeof(Sprite))]
        public String moveReverseFramesCircleResource;

        private Sprite _moveReverseFramesCircle;
        
        public Sprite moveReverseFramesCircle {
            get {
                // A null result from Load is not kept, so the next read tries the load again.
                if (_moveReverseFramesCircle != null) {
                    return _moveReverseFramesCircle;
                }
                
                _moveReverseFramesCircle = CachingResources.Load<Sprite>(moveReverseFramesCircleResource.ToResourcePath());
                return _moveReverseFramesCircle;
            }
        }

        public Boolean looping;
        public Int32 holds;
        public Boolean reversible;
        public Boolean dynamicSpeed;
        public Boolean hops;
        
        /// <summary>
        /// Clears the cached sprite so that the next read loads it again.
        /// </summary>
        public void Dispose() {
            this._moveReverseFramesCircle = null;
        }
    }
}
