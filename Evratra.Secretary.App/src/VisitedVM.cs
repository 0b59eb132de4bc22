using System;
using System.Collections.Generic;
using System.Linq;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// A process-wide list of visited objects. Contains uses Equals, and duplicates stay until
    /// Clear.
    /// </summary>
    static class VisitedVM
    {
        private static List<Object> ol = new List<Object>();

        public static void Clear()
        {
            ol.Clear();
        }

        public static void AddVisited(object o)
        {
            ol.Add(o);
        }

        public static bool IsVisited(object o)
        {
            return ol.Contains(o);
        }
    }
}
