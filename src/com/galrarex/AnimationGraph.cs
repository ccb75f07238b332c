/*
 * Builds a directed graph with one vertex per Sequence in a MoveList and runs a breadth-first
 * search from every vertex up front. Shortest-path queries between sequences are then answered
 * from those stored results. Edges come only from enabled sequences, through enabled connections,
 * to enabled targets. When a current frame is given, FindPath also swaps each transition on the
 * path for the one reachable soonest from that frame, using FindOptimalTransition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    public class AnimationGraph
    {
        private MoveList list;
        private Digraph graph;
        private BreadthFirstDirectedPaths[] paths;

        /// <summary>
        /// The graph must exist before the searches run, and vertex i stands for list.nodes[i] in
        /// both, which FindPath relies on when it maps sequences to indexes.
        /// </summary>
        public AnimationGraph(MoveList l)
        {
            list = l;
            ConstructGraphFromArray(list.nodes.ToArray());
            ConstructPathsFromEverySource(graph);
        }


        private void ConstructGraphFromArray(Sequence[] nodes)
        {
            try
            {
                graph = new Digraph(nodes.Length);

                for (int i = 0; i < nodes.Length; i++)
                {
                    Sequence seq = nodes[i];
                    // A disabled sequence keeps its vertex and can still be reached, but it gets
                    // no outgoing edges.
                    if (!seq.enabled)
                        continue;
                    
                    List<Connection> connections = seq.connections;
                    List<int> edges = new List<int>();

                    for (int j = 0; j < connections.Count; j++)
                    {
                        Connection conn = connections[j];
                        if (conn == null || conn.key == null)
                        {
                            Debug.LogWarning("Broken connection in " + seq.name + " - CLEAN THIS!");
                            continue;
                        }

                        if (!conn.enabled || !conn.key.enabled)
                            continue;
                        
                        int index = Array.IndexOf<Sequence>(nodes, conn.key);
                        edges.Add(index);
                    }

                    graph.AddEdges(i, edges.ToArray());
                }
            }
            catch (UnityException ex)
            {
                // A UnityException is logged rather than thrown, leaving the graph with whatever
                // edges were added before it.
                Debug.LogWarning(ex.Message);
            }

        }

        private void ConstructPathsFromEverySource(Digraph g)
        {
            // One search per vertex at construction makes each later query an array lookup plus a
            // walk back along the stored edges.
            paths = new BreadthFirstDirectedPaths[g.V()];

            for (int i = 0; i < g.V(); i++)
            {
                var bp = new BreadthFirstDirectedPaths(g, i);
                paths[i] = bp;
            }
        }

        public List<Sequence> FindPath(Sequence source, Sequence vertex, int currentFrame=-1)
        {
            if (source == null)
                throw new UnityException("Path not found because start node input is null");
            if (vertex == null)
                throw new UnityException("Path not found because end node input is null");

            var nodes = list.nodes;
            var path = new List<Sequence>();
            
            int start = nodes.IndexOf(source);
            int end = nodes.IndexOf(vertex);

            // PathTo yields the vertices after start through end in forward order, so source is
            // added separately. When source equals vertex it yields nothing and the path is just
            // the source.
            var shortestPath = paths[start].PathTo(end);

            if (shortestPath == null)
                throw new UnityException("No path found between <color=red>" + source.name + " and " + vertex.name + "</color>");

            path.Add(source);

            // create the path
            foreach (int item in shortestPath)
            {
                path.Add(nodes[item]);
            }
            
            // Without a frame the plain shortest path is returned, with nodes of every type.
            if (currentFrame < 0)
            {
                return path;
            }
            
            // analyse connections and chose optimal path
            int currentFrameId = currentFrame;
            Sequence currentMove = source;
            List<Sequence> optimalPath = new List<Sequence>();
            
            // Only MOVE nodes and TRANSITION nodes that have a following node are kept, so other
            // types and a trailing transition drop out of the result.
            for (int p = 0; p < path.Count; p++)
            {
                Sequence node = path[p];
                if (node.type == SequenceType.TRANSITION && p+1 < path.Count)
                {
                    // get the optimal transition given current frame
                    Sequence nextMove = path[p + 1];
                    Sequence t = FindOptimalTransition(currentMove, nextMove, currentFrameId);
                    if (t != null && node != t)
                    {
                        node = t;
                    }
                    
                    optimalPath.Add(node);
                    
                    // update current frame
                    if (node.connections.Count > 0 && node.connections[0] != null)
                    {
                        // The frame id of the chosen transition's first connection becomes the
                        // start frame for the next transition choice.
                        currentFrameId = node.connections[0].value.id;
                    }
                }
                else if (node.type == SequenceType.MOVE)
                {
                    currentMove = node;
                    optimalPath.Add(node);
                }
            }
            
            return optimalPath;
        }


        /// <summary>
        /// Among transitions leaving currentMove that lead to nextMove, picks the one whose
        /// starting frame comes soonest after currentFrameId, wrapping around the move's frame
        /// count. Ties keep the first one found. Null means none matched, and the caller then keeps
        /// the searched node.
        /// </summary>
        private Sequence FindOptimalTransition(Sequence currentMove, Sequence nextMove, int currentFrameId)
        {
            Sequence optimal = null;
            
            int count = currentMove.frames.Count;
            int startFrame = currentFrameId;
            int distance = int.MaxValue;
            
            foreach (var conn in currentMove.connections)
            {
                if (conn == null || conn.key == null || !conn.enabled || !conn.key.enabled)
                    continue;

                // this is a transition
                if (conn.key.connections.Count > 0)
                {
                    foreach (var tran in conn.key.connections)
                    {
                        if (tran != null && tran.enabled && tran.key == nextMove)
                        {
                            int d = conn.value.id - startFrame;
                            // For example, with 30 frames, start frame 25 and a connection at
                            // frame 5, d goes from -20 to 30 - 25 + 5 = 10, while a connection at
                            // frame 27 gives 2 and wins.
                            if (d < 0)
                            {
                                // d = remaining_frames_on_sequence + frame_connected_to_transition_start 
                                d = count - startFrame + conn.value.id;
                            }

                            if (d < distance)
                            {
                                distance = d;
                                optimal = conn.key;
                            }
                        }
                    }
                }
            }

            return optimal;
        }
    }

}
