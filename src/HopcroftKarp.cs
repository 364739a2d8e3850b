using System.Collections.Generic;

/// <summary>
/// Maximum bipartite matching by Hopcroft-Karp. adjacency[i] lists the right nodes that left node
/// i joins; the result holds each left node's matched right node, or -1 when it stays unmatched.
/// </summary>
public static class HopcroftKarp
{
    public static IList<int> GetMatching(List<int[]> adjacency, int rightCount)
    {
        var matchLeft = new int[adjacency.Count];
        var matchRight = new int[rightCount];
        var layer = new int[adjacency.Count];
        for (int i = 0; i < matchLeft.Length; i++)
            matchLeft[i] = -1;
        for (int i = 0; i < rightCount; i++)
            matchRight[i] = -1;

        // Each phase layers the graph from the free left nodes, then augments along shortest paths.
        while (BuildLayers(adjacency, matchLeft, matchRight, layer))
        {
            for (int u = 0; u < matchLeft.Length; u++)
            {
                if (matchLeft[u] < 0)
                    Augment(u, adjacency, matchLeft, matchRight, layer);
            }
        }
        return matchLeft;
    }

    static bool BuildLayers(List<int[]> adjacency, int[] matchLeft, int[] matchRight, int[] layer)
    {
        var queue = new Queue<int>();
        for (int u = 0; u < matchLeft.Length; u++)
        {
            layer[u] = matchLeft[u] < 0 ? 0 : -1;
            if (matchLeft[u] < 0)
                queue.Enqueue(u);
        }

        bool freeRightReached = false;
        while (queue.Count > 0)
        {
            int u = queue.Dequeue();
            foreach (int v in adjacency[u])
            {
                int w = matchRight[v];
                if (w < 0)
                {
                    freeRightReached = true;
                }
                else if (layer[w] < 0)
                {
                    layer[w] = layer[u] + 1;
                    queue.Enqueue(w);
                }
            }
        }
        return freeRightReached;
    }

    static bool Augment(int u, List<int[]> adjacency, int[] matchLeft, int[] matchRight, int[] layer)
    {
        foreach (int v in adjacency[u])
        {
            int w = matchRight[v];
            if (w < 0 || (layer[w] == layer[u] + 1 && Augment(w, adjacency, matchLeft, matchRight, layer)))
            {
                matchLeft[u] = v;
                matchRight[v] = u;
                return true;
            }
        }
        // A dead end is not tried again in this phase.
        layer[u] = -1;
        return false;
    }
}
