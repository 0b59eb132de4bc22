/*
 * Keeps one process-wide list of visited objects. Membership is tested with Equals through
 * List.Contains, adding the same object again stores it twice, and Clear forgets every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evratra.Secretary.App
{
    static class VisitedVM
    {
        private static List<Object> visited = new List<Object>();

        public static void Clear()
        {
            visited.Clear();
        }

        public static void AddVisited(object o)
        {
            visited.Add(o);
        }

        public static bool IsVisited(object o)
        {
            return visited.Contains(o);
        }
    }
}
