/*
 * Holds one browse history entry: a path, a deeper path and the display context in use, all
 * settable after construction, plus a list of selected strings that starts empty.
 */
using System.Collections.Generic;

namespace Evratra.Secretary.App
{
    class BrowseHistory
    {
        public List<string> Selected = new List<string>();

        public BrowseHistory(string path, string deepPath, IDataDisplayContext context)
        {
            this.Path = path;
            this.DeepPath = deepPath;
            this.Context = context;
        }

        public string Path
        {
            get;
            set;
        }

        public string DeepPath
        {
            get;
            set;
        }

        public IDataDisplayContext Context
        {
            get;
            set;
        }
    }
}
