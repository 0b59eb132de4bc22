using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Drive root in the tree; only the label differs from a normal folder.
    /// </summary>
    class DriveVM : FolderVM
    {
        DriveInfo di;

        public DriveVM(String drive) : base(drive) { }

        public DriveVM(LFolder drive) : base(drive) { }

        public DriveVM(int id) : base(id) { }

        public override string ColumnA
        {
            get 
            {
                // DriveInfo is created on first read and reused; a label of "Data" on "D:\" gives
                // "Data (D:)". A drive with no media has no label to read and gives " (E:)".
                if (di == null) di = new DriveInfo(Folder.Path);
                return (di.IsReady ? di.VolumeLabel : "") + " (" + Folder.Path.TrimEnd('\\') + ")";
            }
        }
    }
}
