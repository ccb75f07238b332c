/*
 * Tracks which marker slot the player and the opponent occupy along a row of position markers, by
 * storing each character's instance ID in a slot array parallel to positionMarkers. The player
 * registers at the first slot and the opponent at the last. Moves step one slot at a time and
 * return the new marker's local position, or a zero vector when the move is blocked. Forward moves
 * never let the two characters share or pass a slot.
 */
using UnityEngine;

namespace com.galrarex
{
    public class BattlePositions : MonoBehaviour
    {
        /// <summary>
        /// Has to be assigned before Awake, which sizes the slot array from its length.
        /// </summary>
        public GameObject[] positionMarkers;

        /// <summary>
        /// With one marker, the player and opponent markers are the same object. With no markers,
        /// both are null.
        /// </summary>
        public GameObject PlayerMarker { get { return positionMarkers.Length > 0 ? positionMarkers[0] : null; } }
        public GameObject OpponentMarker { get { return positionMarkers.Length > 0 ? positionMarkers[positionMarkers.Length - 1] : null; } }

        Character player;
        Character opponent;
        /// <summary>
        /// Instance IDs by slot. Slots never written hold 0, and vacated slots hold int.MaxValue.
        /// </summary>
        int[] positions;

        void Awake()
        {
            positions = new int[positionMarkers.Length];
        }

        public void RegisterPlayerPosition(Character c)
        {
            player = c;
            positions[0] = c.GetInstanceID();
        }
        public void RegisterOpponentPosition(Character c)
        {
            opponent = c;
            positions[positionMarkers.Length - 1] = c.GetInstanceID();
        }

        /// <summary>
        /// Returns the slot holding c's instance ID, or -1 if no slot holds it. A null character
        /// returns positions.Length, which places an absent opponent past every slot, so the
        /// player's forward check compares against the end of the array.
        /// </summary>
        public int GetCharacterPositionIndex(Character c)
        {
            if(c != null)
                return System.Array.IndexOf(positions, c.GetInstanceID());
            return positions.Length;
        }

        public void SetCharacterPosition(Character c, int index)
        {            
            var guid = c.GetInstanceID();
            var old = GetCharacterPositionIndex(c);
            positions[old] = int.MaxValue; //clear the old position before assigning the new
            positions[index] = guid;       //write the GUID in the new position
            c.positionIndex = index;
        }

        public Vector3 MoveCharacterForward(Character c)
        {
            Vector3 newpos = new Vector3();
            int position = GetCharacterPositionIndex(c);
            if (c == player)
            {
                int oppositionindex = GetCharacterPositionIndex(opponent);
                // The player advances only while the next slot is still short of the opponent:
                // with the player at 1 and the opponent at 3, the player moves to 2; with the
                // player at 2 and the opponent at 3, it stays.
                if (position + 1 < oppositionindex)
                {
                    SetCharacterPosition(player, ++position);
                    newpos = positionMarkers[position].transform.localPosition;
                }
            }
            else if (c == opponent)
            {
                int playerpositionindex = GetCharacterPositionIndex(player);
                // Mirrors the player's check: the opponent advances only while the slot before it
                // is still beyond the player.
                if (position - 1 > playerpositionindex)
                {
                    SetCharacterPosition(opponent, --position);
                    newpos = positionMarkers[position].transform.localPosition;
                }
            }
            else {
                Debug.LogError("ID ERROR: character not found");
            }
            return newpos;
        }

        public Vector3 MoveCharacterBackward(Character c)
        {
            Vector3 newpos = new Vector3();
            int position = GetCharacterPositionIndex(c);
            if (c == player)
            {
                if (position - 1 >= 0)
                {
                    SetCharacterPosition(player, --position);
                    newpos = positionMarkers[position].transform.localPosition;
                }
            }
            else if (c == opponent)
            {
                // Backward moves check only the array bounds, never the other character.
                if (position + 1 < positions.Length)
                {
                    SetCharacterPosition(opponent, ++position);
                    newpos = positionMarkers[position].transform.localPosition;
                }
            }            
            return newpos;
        }

        public bool AreCharactersAdjacent()
        {
            bool b = false;
            int playerPosition = GetCharacterPositionIndex(player);
            int opponentPosition = GetCharacterPositionIndex(opponent);
            // Adjacent means the slot indices differ by exactly one: slots 2 and 3 are adjacent,
            // while 2 and 4 are not.
            if (Mathf.Abs(playerPosition - opponentPosition) == 1)
            {
                b = true;
            }
            return b;
        }
    }
}
