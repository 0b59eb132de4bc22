using System;
using Evratra.Secretary.Organise;
using Microsoft.Win32;
using System.IO;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Deletes files and folders from the queue, one path at a time.
    /// </summary>
    class FSDeleteTask : Task
    {
        private string[] paths;

        private string destfolder;
        private bool cut;

        private string sourcefolder;
        private bool toUndo;

        public FSDeleteTask(string[] paths) : base()
        {
            this.Name = "Delete items";
            this.paths = paths;
        }

        public override void RunImmediateActions()
        {
        }

        public override void RunQueuedActions()
        {
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                try
                {
                    // Cancellation is checked before each path, so paths already deleted stay
                    // deleted.
                    if (this.CancelPending)
                    {
                        break;
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        // Deletes recursively, with all contents.
                        Directory.Delete(path, true);                       
                    }

                    // Progress is reported for the path just handled, as its index share: with 4
                    // paths it reads 0, 25, 50, 75, never 100. A path that threw is not reported,
                    // and the loop goes on to the next one.
                    this.ReportProgress(100 * i / paths.Length);
                    this.ReportProgressStatus(path);
                }
                catch (Exception exc)
                {
                    BlackBox.LLog.ErrorException(exc.Message, exc);
                }
            }
        }

        public override void RunCancelActions()
        {
        }

        public override void RunProgressQueueClearedActions()
        {
        }
    }
}
