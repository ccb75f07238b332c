/*
 * Drives an AI opponent in a dance battle. When ready, it gathers every non-null sequence in the
 * control map, except those under the UNKNOWN and NONE keys, and starts a coroutine. Every 1 to 5
 * seconds the coroutine picks a random move, avoiding the previous one where possible. It sends
 * the move as an interrupt if the character is idle, or as a move command otherwise.
 * OpponentSidelineController only hooks the sequence-change event of a dancer registered with it
 * and unhooks it on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    // This class handles commands to synchronize dance battles.
    public class OpponentController : CommandController
    {
        /// <summary>
        /// The enumerator is kept so that OnDisable stops the same coroutine instance that OnReady
        /// started.
        /// </summary>
        IEnumerator coref = null;
        List<Sequence> movePool;

        Sequence previousMove = null;

        protected override void OnReady()
        {
            movePool = new List<Sequence>();
            foreach (KeyValuePair<ControlType, List<Sequence>> kvp in controlMap.ControlsToMoves)
            {
                if (kvp.Key == ControlType.UNKNOWN || kvp.Key == ControlType.NONE) continue;
                foreach (Sequence seq in kvp.Value)
                {
                    if (seq != null) movePool.Add(seq);
                }
            }

            character.animationController.OnSequenceChanged += OnSequenceChanged;
            
            coref = DanceRoutine();
            StartCoroutine(coref);
        }

        void OnDisable()
        {
            if (coref != null)
            {
                StopCoroutine(coref);
            }
        }

        public void RegisterSidelineCharacter(Character c)
        {

        }

        private void OnSequenceChanged(Sequence s)
        {

        }

        IEnumerator DanceRoutine()
        {
            while (true)
            {
                Sequence seq = SelectRandomMove();

                if (character.currentSequence.subCategory == SubCategory.IDLE)
                {
                    SendInterruptCommand(seq);
                }
                else
                {
                    SendMoveCommand(seq, ControlType.UNKNOWN);
                }

                // Random.Range with floats gives a delay anywhere from 1 to 5 seconds inclusive.
                yield return new WaitForSeconds(Random.Range(1.0f, 5.0f));
            }
        }

        Sequence SelectRandomMove()
        {
            Sequence nextMove = null;

            int debugCounter = 0;
            // Rerolls while the pick equals previousMove. On the eleventh draw the counter has
            // reached 10, and that pick is kept even if it repeats. movePool must not be empty,
            // since Random.Range(0, 0) returns 0 and indexing an empty list throws.
            while (nextMove == null)
            {
                nextMove = movePool[Random.Range(0, movePool.Count)];
                if (debugCounter >= 10)
                {
                    break;
                }
                debugCounter++;
                if (nextMove == previousMove)
                {
                    nextMove = null;
                }
            }

            previousMove = nextMove;

            return nextMove;
        }
    }

    public class OpponentSidelineController : CommandController
    {
        Character dancer;

        protected override void OnReady()
        {
        }

        void OnDisable()
        {
            // dancer is null until RegisterDancingCharacter is called, so there may be nothing to
            // unhook.
            if (dancer)
            {
                dancer.animationController.OnSequenceChanged -= OnDancerSequenceChange;
            }
        }

        public void RegisterDancingCharacter(Character c)
        {
            dancer = c;
            dancer.animationController.OnSequenceChanged += OnDancerSequenceChange;
        }

        private void OnDancerSequenceChange(Sequence s)
        {

        }
    }
}
