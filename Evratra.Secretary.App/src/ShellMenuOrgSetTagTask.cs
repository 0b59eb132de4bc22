namespace Evratra.Secretary.App
{
    /// <summary>
    /// The shell menu's Set/Unset of a tag on files and folders: the overlay shows the final state
    /// at once, the organiser is changed in the queue (as FCCOrgSetTagTask).
    /// </summary>
    class ShellMenuOrgSetTagTask : FCCOrgSetTagTask
    {
        public ShellMenuOrgSetTagTask(object[] items, int tag, bool set)
            : base(items, tag, set)
        {
        }

        public override void RunImmediateActions()
        {
            foreach (object item in items)
            {
                FinalOrgStates.SetFinalTagState(item, tag, set);

                // Below 200 items each is refreshed on its own, else the whole shell once.
                if (items.Count < 200)
                {
                    string path = Evratra.Secretary.Common.DataMapUtils.ToPath(item);
                    if (path != "")
                        ShellServer.RefreshShellItem(path);
                }
            }

            if (items.Count >= 200)
                ShellServer.RefreshShell();
        }

        public override void RunCancelActions()
        {
            if (FinalOrgStates.ClearFinalStates())
                ShellServer.RefreshShell();
        }
    }
}
