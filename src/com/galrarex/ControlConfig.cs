/*
 * Holds a ControlMap on a ScriptableObject asset; the map names one Sequence per move slot and
 * builds two lookup tables from those fields on first access. ControlsToMoves maps each listed
 * ControlType to a list of Sequences, often a toprock and a downrock variant, while MoveToControl
 * maps a Sequence back to one ControlType. Both tables are cached after their first read, so
 * reassigning a Sequence field afterwards does not change either table. GetMove hands the search
 * to MoveListUtil.FindMoveFromControlType, passing this map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
	[Serializable]
	public class ControlConfig : ScriptableObject
	{
		public ControlMap controlMap;
	}
    
    
    [System.Serializable]
    public class ControlMap
    {
        /* --- BASE --- */
        [Header("Base")]
        public Sequence standing;
        public Sequence jumpin;

        public Sequence fall;
        public Sequence fallDown;
        
        public Sequence headBob;
        public Sequence cheer;

        /* --- TAUNTS --- */
        [Header("Taunts")]
        public Sequence ready;

        public Sequence taunt;
        
        public Sequence what;
        public Sequence stance;

        /* --- DEFAULT --- */
        [Header("Defaults")]
        public Sequence defaultTopRock;
        public Sequence defaultDownRock;
        public Sequence defaultPower;

        /* -- TOP ROCK --- */
        [Header("Toprock")]
        public Sequence ToprockSlowTap;
        public Sequence ToprockFastTap;
        
        public Sequence ToprockAltTap;
        public Sequence ToprockFastAltTap;

        public Sequence ToprockUp;

        /* -- DOWN ROCK --*/
        [Header("Downrock")]
        public Sequence DownrockSlowTap;
        public Sequence DownrockFastTap;

        public Sequence DownrockAltTap;
        public Sequence DownrockFastAltTap;

        /* -- FREEZE -- */
        [Header("Freeze")]
        public Sequence FreezeUp;
        public Sequence FreezeDown;
        
        public Sequence FreezeLeft;
        public Sequence FreezeRight;

        /* -- POWER -- */
        [Header("Power")]
        public Sequence PowerClockwise;
        public Sequence PowerCounterclockwise;

        public Sequence PowerPinch;
        public Sequence PowerExpand;

        /// <summary>
        /// Cache behind ControlsToMoves; stays null until the first read, then holds the table
        /// built by ToDictionary for the life of this map.
        /// </summary>
        private Dictionary<ControlType, List<Sequence>> controlsToMoves = null;
        public Dictionary<ControlType, List<Sequence>> ControlsToMoves
        {
            get
            {
                // Lazy build: the first read fills the table and every later read returns that
                // same instance.
                if (controlsToMoves == null)
                {
                    ToDictionary();
                }

                return controlsToMoves;
            }
        }

        /// <summary>
        /// Creates a new table from the current Sequence fields, replacing any earlier one. Each
        /// key gets its own new list, so changing one list does not change another key's list even
        /// when both hold the same Sequences. Any ControlType not assigned below has no entry, and
        /// indexing the table with it throws KeyNotFoundException.
        /// </summary>
        private void ToDictionary()
        {
            controlsToMoves = new Dictionary<ControlType, List<Sequence>>();

            // IDLE and FLIP each resolve to a one-element list.
            controlsToMoves[ControlType.IDLE] = new List<Sequence>() { standing };
            controlsToMoves[ControlType.FLIP] = new List<Sequence>() { ToprockUp };
            
            
            // Generic tap controls hold two entries: the toprock Sequence at index 0 and the
            // downrock Sequence at index 1.
            controlsToMoves[ControlType.SLOW_TAP] = new List<Sequence>(){ ToprockSlowTap, DownrockSlowTap };
            controlsToMoves[ControlType.FAST_TAP] = new List<Sequence>(){ ToprockFastTap, DownrockFastTap };

            controlsToMoves[ControlType.ALT_TAP] = new List<Sequence>(){ ToprockAltTap, DownrockAltTap };
            controlsToMoves[ControlType.FAST_ALT_TAP] = new List<Sequence>(){ ToprockFastAltTap, DownrockFastAltTap };

            // Face buttons reuse the tap pairs: A is slow, B is alt, X is fast and Y is fast-alt,
            // the same pairing MoveToControl uses in reverse.
            controlsToMoves[ControlType.A] = new List<Sequence>(){ ToprockSlowTap, DownrockSlowTap };
            controlsToMoves[ControlType.B] = new List<Sequence>(){ ToprockAltTap, DownrockAltTap };
            controlsToMoves[ControlType.X] = new List<Sequence>(){ ToprockFastTap, DownrockFastTap };
            controlsToMoves[ControlType.Y] = new List<Sequence>(){ ToprockFastAltTap, DownrockFastAltTap };

            // Doubled buttons get the same pairs as their single counterparts, so AA and A yield
            // lists with identical contents.
            controlsToMoves[ControlType.AA] = new List<Sequence>(){ ToprockSlowTap, DownrockSlowTap };
            controlsToMoves[ControlType.BB] = new List<Sequence>(){ ToprockAltTap, DownrockAltTap };
            controlsToMoves[ControlType.XX] = new List<Sequence>(){ ToprockFastTap, DownrockFastTap };
            controlsToMoves[ControlType.YY] = new List<Sequence>(){ ToprockFastAltTap, DownrockFastAltTap };

            // Each freeze direction maps to a single Sequence.
            controlsToMoves[ControlType.UP2] = new List<Sequence>() { FreezeUp };
            controlsToMoves[ControlType.DOWN2] = new List<Sequence>() { FreezeDown };
            controlsToMoves[ControlType.LEFT2] = new List<Sequence>() { FreezeLeft };
            controlsToMoves[ControlType.RIGHT2] = new List<Sequence>() { FreezeRight };

            controlsToMoves[ControlType.CLOCKWISE] = new List<Sequence>(){ PowerClockwise };
            controlsToMoves[ControlType.COUNTERCLOCKWISE] = new List<Sequence>(){ PowerCounterclockwise };

            controlsToMoves[ControlType.PINCH] = new List<Sequence>(){ PowerPinch };
            controlsToMoves[ControlType.EXPAND] = new List<Sequence>() { PowerExpand };

            // Category-specific controls name one Sequence each, so the toprock and downrock
            // variants can be picked without a second list entry.
            controlsToMoves[ControlType.TOPROCK_SLOW] = new List<Sequence>(){ ToprockSlowTap };
            controlsToMoves[ControlType.TOPROCK_FAST] = new List<Sequence>(){ ToprockFastTap };
            controlsToMoves[ControlType.TOPROCK_ALT] = new List<Sequence>(){ ToprockAltTap };
            controlsToMoves[ControlType.TOPROCK_FAST_ALT] = new List<Sequence>(){ ToprockFastAltTap };

            controlsToMoves[ControlType.DOWNROCK_SLOW] = new List<Sequence>(){ DownrockSlowTap };
            controlsToMoves[ControlType.DOWNROCK_FAST] = new List<Sequence>(){ DownrockFastTap };
            controlsToMoves[ControlType.DOWNROCK_ALT] = new List<Sequence>(){ DownrockAltTap };
            controlsToMoves[ControlType.DOWNROCK_FAST_ALT] = new List<Sequence>(){ DownrockFastAltTap };
            
            // Taunt controls map to the taunt-group fields; standing is reachable only through
            // IDLE, and the default* fields appear in neither table.
            controlsToMoves[ControlType.TAUNT] = new List<Sequence>(){ taunt };
            controlsToMoves[ControlType.READY] = new List<Sequence>(){ ready };
            controlsToMoves[ControlType.WHAT] = new List<Sequence>(){ what };
            controlsToMoves[ControlType.STANCE] = new List<Sequence>(){ stance };
        }
        
        /// <summary>
        /// Reverse-lookup cache, built on the first read of MoveToControl and kept afterwards. Only
        /// the tap, power, freeze and ToprockUp sequences become keys.
        /// </summary>
        private Dictionary<Sequence, ControlType> moveToControl = null;
        public Dictionary<Sequence, ControlType> MoveToControl
        {
            get
            {
                if (moveToControl == null)
                {
                    moveToControl = new Dictionary<Sequence, ControlType>();
                    
                    // Toprock and downrock variants of a tap share one face button, so
                    // ToprockSlowTap and DownrockSlowTap both map to A. Keys are assigned in
                    // order, so if one Sequence is held by two fields the later line wins; for
                    // example, a Sequence in both ToprockSlowTap and FreezeUp ends up mapped to
                    // UP2.
                    moveToControl[ToprockSlowTap] = ControlType.A;
                    moveToControl[ToprockAltTap] = ControlType.B;
                    moveToControl[ToprockFastTap] = ControlType.X;
                    moveToControl[ToprockFastAltTap] = ControlType.Y;
                    
                    moveToControl[DownrockSlowTap] = ControlType.A;
                    moveToControl[DownrockAltTap] = ControlType.B;
                    moveToControl[DownrockFastTap] = ControlType.X;
                    moveToControl[DownrockFastAltTap] = ControlType.Y;

                    moveToControl[PowerClockwise] = ControlType.CLOCKWISE;
                    moveToControl[PowerCounterclockwise] = ControlType.COUNTERCLOCKWISE;
                    moveToControl[PowerPinch] = ControlType.PINCH;
                    moveToControl[PowerExpand] = ControlType.EXPAND;

                    moveToControl[FreezeUp] = ControlType.UP2;
                    moveToControl[FreezeDown] = ControlType.DOWN2;
                    moveToControl[FreezeLeft] = ControlType.LEFT2;
                    moveToControl[FreezeRight] = ControlType.RIGHT2;

                    moveToControl[ToprockUp] = ControlType.FLIP;
                }
                
                return moveToControl;
            }
        }

        /// <summary>
        /// The call passes the control type before the category, the reverse of this method's
        /// parameter order, and adds a fixed true as the last argument.
        /// </summary>
        public Sequence GetMove(MoveCategory cat, ControlType type)
        {
            return MoveListUtil.FindMoveFromControlType(this, type, cat, true);
        }
    }
}
