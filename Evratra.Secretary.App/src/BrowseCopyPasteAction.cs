/*
 * Records a copy-paste so it can be repeated or reversed. Do pastes copyPaths again as a copy into
 * destFolder. Undo queues a task that deletes every path in destPaths. Both CanDo and CanUndo
 * always return true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using System.Windows.Shell;
using Evratra.Secretary.TreeListView;

namespace Evratra.Secretary.App
{
    class BrowseCopyPasteAction:IAction
    {
        public string[] copyPaths;
        public List<string> destPaths;
        public string destFolder;

        public BrowseCopyPasteAction(string[] cPaths, List<string> dPaths, string dFolder)
        {
            copyPaths = cPaths;
            destPaths = dPaths;
            destFolder = dFolder;
        }

        public override void Undo()
        {
            if (CanUndo())
            {
                // The deletion is handed to TaskManager instead of running here, and ToArray gives
                // the task its own array of the paths.
                TaskManager.AddTask(new FSDeleteTask(destPaths.ToArray()));
            }
        }
        public override void Do()
        {
            if (CanDo())
            {
                DataShellUtils.Paste(new List<string>(copyPaths), destFolder, false, "", Application.Current.MainWindow, false);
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
