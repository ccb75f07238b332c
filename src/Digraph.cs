using System;
using UnityEngine;

[System.Serializable]
public class Digraph {
    
    private int v;              // number of vertices in this digraph
    private int e;              // number of edges in this digraph
    private int[][] adj;    // adj[v] = adjacency list for vertex v
    
    public Digraph(int V) {
        if (V < 0) throw new UnityException("Number of vertices in Digraph must be nonnegative");
        this.v = V;
        this.e = 0;
        // Entries stay null until an edge is added, and Adj returns an empty array for them.
        adj = new int[V][];
    }

    // Return the number of vertices in this graph
    public int V()
    {
        return v;
    }

    // Return the number of edges in this graph
    public int E()
    {
        return e;
    }

    public int AddVertex()
    {
        Array.Resize(ref adj, v + 1);
        return ++v;
    }

    // Add the edge from V to W to this graph
    public void AddEdge(int v, int w)
    {
        if (v < 0 || v >= this.v) throw new UnityException("Vertex v " + v + " is not between 0 and " + (this.v - 1));
        if (w < 0 || w >= this.v) throw new UnityException("Vertex w " + w + " is not between 0 and " + (this.v - 1));
        int[] list = adj[v] ?? new int[0];
        Array.Resize(ref list, list.Length + 1);
        list[list.Length - 1] = w;
        adj[v] = list;
        e++;
    }

    public void AddEdges(int i, int[] edges)
    {
        // Replaces any earlier list for i, but e adds the new length without removing the old one.
        adj[i] = edges;
        e += edges.Length;
    }

    // Return the edges leaving vertex V as an Iterable
    public int[] Adj(int v)
    {
        if (v < 0 || v >= this.V())
            throw new UnityException();
        return adj[v] ?? new int[0];
    }

}
