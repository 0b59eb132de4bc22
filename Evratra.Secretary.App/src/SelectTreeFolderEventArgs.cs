/*
 * Event data that carries the path of a tree folder to select, stored exactly as passed.
 */
using System;

namespace Evratra.Secretary.App
{
    public class SelectTreeFolderEventArgs : EventArgs
    {
        #region Constructor

        public SelectTreeFolderEventArgs(String path)
        {
            Path = path;
        }

        #endregion

        #region IPropertiyt

        public String Path { get; set; }

        #endregion
    }
}
