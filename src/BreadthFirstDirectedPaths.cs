using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single-source breadth-first search, run completely in the constructor. All queries after that
/// are array lookups.
/// </summary>
public class BreadthFirstDirectedPaths
{
    private bool[] marked;  // marked[v] = is there an s->v path?
    private int[] edgeTo;   // edgeTo[v] = last edge on s->v path
    private int[] distTo;   // distTo[v] = number of edges shortest s->v path

    public BreadthFirstDirectedPaths(Digraph G, int s)
    {
        int V = G.V();
        marked = new bool[V];
        edgeTo = new int[V];
        distTo = new int[V];

        // Unreachable vertices keep V, which is more than any real shortest path, since those have
        // at most V-1 edges.
        for (int v = 0; v < G.V(); v++)
            distTo[v] = V;

        BFS(G, s);
    }

    // breadth-first search from a single source

    private void BFS(Digraph G, int s)
    {
        var queue = new Queue<int>();

        marked[s] = true;   // Mark the source
        distTo[s] = 0;      // and set dist to 0
        queue.Enqueue(s);   // and put it on the queue
                            // Do a breadth-first search
        while (queue.Count > 0)
        {
            var v = queue.Dequeue();    // remove next vertex from the queue
            foreach (int w in G.Adj(v)) // For every unmarked adjacent vertex,
                if (!marked[w])         // save last edge on a shortest path
                {
                    edgeTo[w] = v;      // add it to the shortest path
                    distTo[w] = distTo[v] + 1;
                    marked[w] = true;   // mark it because path is shortest
                    queue.Enqueue(w);   // and add it to the queue
                }
        }

    }

    // Is there a directed path from the source vertex to vertex v?
    public bool HasPathTo(int v)
    {
        return marked[v];
    }

    // Returns the number of edges in a shortest path between the source vertex and v
    public int DistTo(int v)
    {
        return distTo[v];
    }

    // Returns a shortest path from the source vertex and to v, or null if no such
    // path.
    public IEnumerable<int> PathTo(int v)
    {
        if (!HasPathTo(v))
            return null;
        
        var path = new Stack<int>();
        int x;

        // Follows edgeTo back to the source, the only vertex with distTo 0. Popping the stack
        // yields the path from the first step after the source up to v.
        for (x = v; distTo[x] != 0; x = edgeTo[x])
            path.Push(x);

        
        return path;
    }

}
