/*
 * View model for a folder group entry. It is itself a FolderVM for the path and also carries a
 * second FolderVM for the same path. It adds display state (grey, font weight, indent) whose
 * setters raise change notifications for bindings.
 */
using System.Windows;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;


namespace Evratra.Secretary.App
{
    class BrowseGroupVM : FolderVM
    {
        string path;
        FolderVM folderVM;
        bool gray;
        int spaceIndent = 0;
        FontWeight fontWeight = FontWeights.Normal;
        
        public BrowseGroupVM(string path, bool gray) : base(path)
        {
            this.path = path;
            this.gray = gray;
            folderVM = new FolderVM(path);
        }

        public string Path { get { return path; } }
        /// <summary>
        /// Read from the base FolderVM's Folder, not from the separate folderVM.
        /// </summary>
        public string Name { get { return Folder.Name; } }

        public FolderVM FolderVM { get { return folderVM; } }

        public bool Gray
        {
            get { return gray; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged; FontWeight and
                // SpaceIndent do the same.
                gray = value;
                DoPropertyChanged("Gray");
            }
        }
        public bool IsOpaque { get { return true; } }

        public FontWeight FontWeight
        {
            get { return fontWeight; }
            set
            {
                fontWeight = value;
                DoPropertyChanged("FontWeight");
            }
        }

        public int SpaceIndent
        {
            get { return spaceIndent; }
            set
            {
                spaceIndent = value;
                DoPropertyChanged("SpaceIndent");
            }
        }
    }
}
