/*
 * Event data that carries the path of a tree folder to expand, stored exactly as passed.
 */
using System;

namespace Evratra.Secretary.App
{
    public class ExpandTreeFolderEventArgs : EventArgs
    {
        #region Constructor

        public ExpandTreeFolderEventArgs(String path)
        {
            Path = path;
        }

        #endregion

        #region IPropertiyt

        public String Path { get; set; }

        #endregion
    }
}
