using Bowling.Game.Physics;

namespace Bowling.Game.Rules;

/// <summary>
/// A split leaves the head pin down and at least two pins standing that either form
/// separate groups or have a downed pin between them and ahead of both.
/// </summary>
public static class SplitDetector
{
    public static bool IsSplit(bool[] standing)
    {
        // Pins are indexed 1-10, so index 0 is unused and shorter arrays are never a split.
        if (standing.Length < 11) return false;

        // The head pin still up means no split.
        if (standing[1]) return false;

        var up = new List<int>(10);
        for (var i = 1; i <= 10; i++)
            if (standing[i]) up.Add(i);

        // One standing pin or none cannot be a split.
        if (up.Count < 2) return false;

        // Standing pins in separate groups with no adjacency between them form a split.
        if (ConnectedComponents(up) > 1) return true;

        return HasDownedPinAheadOfPair(standing, up);
    }

    private static int ConnectedComponents(List<int> up)
    {
        var all = new HashSet<int>(up);
        var visited = new HashSet<int>();
        var components = 0;
        foreach (var start in up)
        {
            if (!visited.Add(start)) continue;

            components++;
            var st = new Stack<int>();
            st.Push(start);
            while (st.Count > 0)
            {
                var p = st.Pop();
                foreach (var n in LaneSpec.Neighbors[p])
                {
                    if (all.Contains(n) && visited.Add(n))
                        st.Push(n);
                }
            }
        }

        return components;
    }

    private static bool HasDownedPinAheadOfPair(bool[] standing, List<int> up)
    {
        // Row of each pin counted from the head pin; index 0 is padding.
        int[] depth =
        [
            0,
            0,
            1, 1,
            2, 2, 2,
            3, 3, 3, 3,
        ];

        for (var a = 0; a < up.Count; a++)
        for (var b = a + 1; b < up.Count; b++)
        {
            var p = up[a];
            var q = up[b];
            // For each pair, looks for a downed pin adjacent to both and nearer the bowler than
            // either, leaving a gap between them.
            foreach (var c in LaneSpec.Neighbors[p])
            {
                if (standing[c]) continue;
                if (!LaneSpec.Neighbors[q].Contains(c)) continue;
                if (depth[c] < depth[p] && depth[c] < depth[q]) return true;
            }
        }

        return false;
    }
}
