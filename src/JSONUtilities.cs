/*
 * Computes the edit distance between two strings: the fewest single-character insertions,
 * deletions or substitutions that turn one into the other. It fills a full table of distances
 * between every pair of prefixes.
 */
using System;
using System.Linq;
using UnityEngine;


public class JSONUtilities
{

    public static class LevenshteinDistance
    {
        public static int Calculate(string source1, string source2)
        {
            int source1Length = source1.Length;
            int source2Length = source2.Length;
            int[,] distance = new int[source1Length + 1, source2Length + 1];

            if (source1Length == 0)
                return source2Length;

            if (source2Length == 0)
                return source1Length;

            // Row and column zero hold the cost of building a prefix from nothing. For example,
            // distance[3,0] is 3 deletions.
            for (int i = 0; i <= source1Length; distance[i, 0] = i++) ;
            for (int j = 0; j <= source2Length; distance[0, j] = j++) ;

            for (int i = 1; i <= source1Length; i++)
            {
                for (int j = 1; j <= source2Length; j++)
                {
                    // Each cell takes the cheapest of a deletion, an insertion or a substitution,
                    // and the substitution is free on a match. For "cat" against "cut" the table
                    // ends at 1.
                    int cost = (source2[j - 1] == source1[i - 1]) ? 0 : 1;

                    distance[i, j] = Math.Min(
                        Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1),
                        distance[i - 1, j - 1] + cost);
                }
            }
            return distance[source1Length, source2Length];
        }
    }
}
