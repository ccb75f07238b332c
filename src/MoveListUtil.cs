/*
 * Looks up move Sequences in lists and in a control map. It finds a sequence by name, filters
 * looping MOVE sequences by category or subcategory, and steps between move categories along a
 * linked list of states. It also picks the sequence bound to a control type, falling back to
 * per-category defaults, and decides which sequences count for scoring.
 */
using System.Collections.Generic;
using UnityEngine;
using com.galrarex;

public static class MoveListUtil {

    /// <summary>
    /// Returns the first sequence whose name matches. A null list returns null silently, and a name
    /// that isn't found logs a warning.
    /// </summary>
    public static Sequence GetSequenceByName (List<Sequence> list, string name) {
        if (list == null) return null;
        foreach (var m in list) {
            if (m.name == name) return m;
        }
        Debug.LogWarning("Couldn't GetSequenceByName: "+name);
        return null;
    }

    public static List<Sequence> GetAllMovesInCategory(List<Sequence> list, MoveCategory cat) {
        List<Sequence> all = new List<Sequence>();
        foreach (var m in list) {
            // Only looping MOVE sequences are kept, and list must not be null.
            if (m.category == cat&&m.type==SequenceType.MOVE && m.loop) {
                all.Add(m);
            }
        }
        return all;
    }

    public static List<Sequence> GetAllMovesInSubCategory(List<Sequence> list, SubCategory sub) {
        List<Sequence> all = new List<Sequence>();
        foreach (var m in list) {
            if (m.subCategory == sub&&m.type==SequenceType.MOVE && m.loop) {
                all.Add(m);
            }
        }
        return all;
    }

    /// <summary>
    /// Moves one node forward or back from cat in categoryStates. With TOPROCK, DOWNROCK, POWER,
    /// going forward from DOWNROCK gives POWER and going backward gives TOPROCK. Going forward from
    /// POWER gives NONE, as does a cat missing from the list. FREEZE ignores the list.
    /// </summary>
    public static MoveCategory DetermineNextCategoryFromState (bool forward, LinkedList<MoveCategory> categoryStates, MoveCategory cat) {
        MoveCategory next = MoveCategory.NONE;
        if (cat == MoveCategory.FREEZE) {
            // We have no states to follow, have to go into the correct one by default.
            next = (forward) ? MoveCategory.DOWNROCK : MoveCategory.TOPROCK;
        } else {
            LinkedListNode<MoveCategory> currNode = categoryStates.Find(cat);
            if (forward) {
                if (currNode != null && currNode.Next!=null) {
                    next = currNode.Next.Value;
                }
            } else {
                if (currNode != null && currNode.Previous!=null) {
                    next = currNode.Previous.Value;
                }
            }
        }
        return next;
    }

    /// <summary>
    /// With no bound moves, useDefault picks the category default. Otherwise a given category takes
    /// the first bound move in it: [A(TOPROCK), B(POWER)] with POWER gives B, and no match gives
    /// null with no fallback. NONE takes the first bound move.
    /// </summary>
    public static Sequence FindMoveFromControlType (ControlMap map, ControlType type, MoveCategory cat = MoveCategory.NONE, bool useDefault = true) {
        Sequence retMove = null;        
        List<Sequence> possibleMoves = null;
        if (map.ControlsToMoves.ContainsKey(type)) {
            possibleMoves = map.ControlsToMoves[type];
        }
        if (possibleMoves == null || possibleMoves.Count == 0) {
            if (useDefault) { 
                Debug.Log("No move found for control type, "+type.ToString()+" returning default for cat, "+cat.ToString());
                return FindDefaultMoveInCategory(map, cat);
            } else {
                Debug.Log("No move found for control type, "+type.ToString()+" return null");
                return null;
            }
        } else {
            if (cat != MoveCategory.NONE) {
                if (possibleMoves.Count > 1) {
                    for (int i=0;i<possibleMoves.Count;i++) {
                        Sequence s = possibleMoves[i];
                        if (s != null && s.category == cat) {
                            retMove = s;
                            break;
                        }
                    }
                }
                else if (possibleMoves.Count == 1 && possibleMoves[0].category == cat) {
                    retMove = possibleMoves[0];
                }
            } else {
                retMove = possibleMoves[0];
            }
        } 
        return retMove;
    }

    /// <summary>
    /// Only TOPROCK, DOWNROCK and POWER have defaults, and any other category returns null.
    /// </summary>
    public static Sequence FindDefaultMoveInCategory (ControlMap map, MoveCategory cat) {
        Sequence retMove = null;
        if (cat == MoveCategory.TOPROCK) {
            retMove = map.defaultTopRock;
        }
        else if (cat == MoveCategory.DOWNROCK) {
            retMove = map.defaultDownRock;
        }
        else if (cat == MoveCategory.POWER) {
            retMove = map.defaultPower;
        }
        return retMove;
    }

    /// <summary>
    /// Scorable means a MOVE with a display name that either ends its chain or is marked special.
    /// </summary>
    public static bool IsScorableSequence (Sequence seq) {
        return seq != null && seq.type==SequenceType.MOVE && !string.IsNullOrEmpty(seq.displayName) && (seq.next == null || (seq.next != null && seq.special == true));
    }


}
