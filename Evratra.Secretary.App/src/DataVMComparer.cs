/*
 * Sorts tree items so folders come before anything else, orders two DataVM items by ColumnA, and
 * treats every other pair as equal.
 */
using System;
using System.Collections.Generic;

namespace Evratra.Secretary.App
{
    class DataVMComparer : IComparer<object>
    {
        public Int32 Compare(object x, object y)
        {
            if (x is FolderVM)
                if (!(y is FolderVM))
                    return -1;

            if (!(x is FolderVM))
                if (y is FolderVM)
                    return 1;

            if (x is DataVM && y is DataVM)
            {
                return ((DataVM)x).ColumnA.CompareTo(((DataVM)y).ColumnA);
            }

            return 0;
        }
    }
}
