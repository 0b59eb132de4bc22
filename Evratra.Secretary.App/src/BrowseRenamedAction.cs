/*
 * Records a rename of a file or directory as two paths. Do moves OriginalPath to TargetPath and
 * Undo moves it back. Each uses File.Move or Directory.Move according to which kind of entry
 * exists at the move's source. CanDo and CanUndo only check that this source exists. An
 * IOException from the move, for instance when the destination already exists, is shown in a
 * message box and not thrown on.
 */
using System.IO;
using System.Windows.Forms;

namespace Evratra.Secretary.App
{
    class BrowseRenamedAction:IAction
    {
        public string OriginalPath { get; set; }
        public string TargetPath { get; set; }

        public BrowseRenamedAction(string opath, string tpath)
        {
            OriginalPath = opath;
            TargetPath = tpath;
        }

        public override void Undo()
        {
            if (CanUndo())
            {
                try
                {
                    // Files are tested before directories; if neither exists at TargetPath,
                    // nothing is moved.
                    if (File.Exists(TargetPath))
                    {
                        FileInfo ofi = new FileInfo(OriginalPath);
                        File.Move(TargetPath, OriginalPath);
                    }
                    else if (Directory.Exists(TargetPath))
                    {
                        DirectoryInfo odi = new DirectoryInfo(OriginalPath);
                        Directory.Move(TargetPath, OriginalPath);
                    }
                }
                catch (IOException ioex)
                {
                    // Only IOException is caught here, so exceptions such as
                    // UnauthorizedAccessException reach the caller.
                    MessageBox.Show(ioex.Message, "Error Renaming", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public override void Do()
        {
            if (CanDo())
            {
                try
                {
                    // The same file-then-directory choice as in Undo, applied to OriginalPath.
                    if (File.Exists(OriginalPath))
                    {
                        FileInfo tfi = new FileInfo(TargetPath);
                        File.Move(OriginalPath, TargetPath);
                    }
                    else if (Directory.Exists(OriginalPath))
                    {
                        DirectoryInfo tdi = new DirectoryInfo(TargetPath);
                        Directory.Move(OriginalPath, TargetPath);
                    }
                }
                catch (IOException ioex)
                {
                    MessageBox.Show(ioex.Message, "Error Renaming", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public override bool CanUndo()
        {
            // True when a file or a directory exists at TargetPath.
            return File.Exists(TargetPath) || Directory.Exists(TargetPath);
        }

        public override bool CanDo()
        {
            // True when a file or a directory exists at OriginalPath.
            return File.Exists(OriginalPath) || Directory.Exists(OriginalPath);
        }
    }
}
