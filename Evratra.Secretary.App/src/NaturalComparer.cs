using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// This class is a comparer which sorts strings
    /// like: File x1, File x2, File x20, File xa, File xb
    /// instead of File x1, File x2, File xa, File xb, File x20
    /// </summary>
	public class NaturalComparer : Comparer<string>, IDisposable
	{
		/// <summary>
		/// Cache of split results for each string. It grows with every distinct string compared and
		/// is emptied only by Dispose.
		/// </summary>
		private Dictionary<string, string[]> table;

        public NaturalComparer()
		{
			table = new Dictionary<string, string[]>();
		}

        /// <summary>
        /// After this the table is null and Compare throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                table.Clear();
                table = null;
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        public override int Compare(string x, string y)
        {
            if (x == y)
            {
                return 0;
            }

            string[] xParts;
            if (!table.TryGetValue(x, out xParts))
            {
                // Spaces are dropped, then the capture group keeps digit runs as separate parts:
                // "File x20" gives "Filex", "20", "".
                xParts = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, xParts);
            }
            
            string[] yParts;
            if (!table.TryGetValue(y, out yParts))
            {
                yParts = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, yParts);
            }

            for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
            {
                // Parts that differ only in form, such as "01" and "1", compare equal, and the
                // next parts decide.
                if (xParts[i] != yParts[i])
                {
                    int result = PartCompare(xParts[i], yParts[i]);
                    if (result != 0) return result;
                }
            }

            // When all shared parts are equal, the string with more parts sorts first.
            if (yParts.Length > xParts.Length)
            {
                return 1;
            }

            if (xParts.Length > yParts.Length)
            {
                return -1;
            }

            return 0;
		}

		/// <summary>
		/// Parts compare by number when both parse as int, so "9" comes before "10". Otherwise,
		/// including digit runs too long for int, they compare in culture string order.
		/// </summary>
		private static int PartCompare(string left, string right)
		{
			int x, y;
            if (!int.TryParse(left, out x))
                return left.CompareTo(right);

            if (!int.TryParse(right, out y))
                return left.CompareTo(right);

            return x.CompareTo(y);
		}
	}
}
