/*
 * Records a cut-paste (a move) so it can be redone or reversed. Do moves copyPaths from
 * sourceFolder into destFolder. Undo makes the same Paste call with the roles swapped, moving
 * destPaths from destFolder back into sourceFolder. Both CanDo and CanUndo always return true.
 */
using System.Collections.Generic;
using System.Windows;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using System.Windows.Shell;
using Evratra.Secretary.TreeListView;

namespace Evratra.Secretary.App
{
    class BrowseCutPasteAction:IAction
    {
        public string[] copyPaths;
        public List<string> destPaths;
        public string destFolder;
        public string sourceFolder;

        public BrowseCutPasteAction(string[] cPaths, List<string> dPaths, string dFolder, string sFolder)
        {
            copyPaths = cPaths;
            sourceFolder = sFolder;
            destPaths = dPaths;
            destFolder = dFolder;
        }

        public override void Undo()
        {
            if (CanUndo())
            {
                // The move-back passes destFolder as the source-folder argument and sourceFolder
                // as the target, mirroring Do.
                DataShellUtils.Paste(new List<string>(destPaths), sourceFolder, true, destFolder, Application.Current.MainWindow, false);
            }
        }
        public override void Do()
        {
            if (CanDo())
            {
                DataShellUtils.Paste(new List<string>(copyPaths), destFolder, true, sourceFolder, Application.Current.MainWindow, false);
            }
        }

        public override bool CanUndo()
        {
            return true;
        }
        public override bool CanDo()
        {
            return true;
        }
    }
}
