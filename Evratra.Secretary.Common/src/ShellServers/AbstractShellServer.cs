/*
 * Turns verb-and-paths requests from a named pipe into calls on abstract handlers that a subclass
 * supplies. The constructor builds a LinePipeServer bound to the private Answer callback, and
 * Start and CooperativeStop just pass through to it. Each request runs Answer, which switches on
 * the verb. Query verbs return their handler's result, command verbs run their handler and then
 * return true, and an unrecognised verb returns false.
 */
namespace AbstractShellPipeServer
{
    using System.Collections.Generic;

    /// <summary>
    /// The server that Explorer's shell extension asks for its overlays and context-menu states, and through
    /// which it hands over the menu's commands. Pipe "EvratraSecretaryShell"; requests as LinePipeServer says,
    /// one path a line. The single-path queries (IsInSight, IsImportant, IsInteresting, ShowEvratraOverlay) take
    /// the first path; the others take all. Building an instance starts nothing: Start does.
    /// </summary>
    public abstract class AbstractShellServer
    {
        private readonly LinePipeServer server;

        protected AbstractShellServer()
        {
            server = new LinePipeServer("EvratraSecretaryShell", Answer);
        }

        public void Start()
        {
            server.Start();
        }

        public void CooperativeStop()
        {
            server.CooperativeStop();
        }

        /// <summary>
        /// The verb match is exact and case-sensitive, so "isinsight" falls to the default branch
        /// and returns false.
        /// </summary>
        private bool Answer(string verb, List<string> paths)
        {
            switch (verb)
            {
                // These four index the list directly, so an empty path list throws
                // ArgumentOutOfRangeException and the handler is never reached.
                case "IsInSight": return IsInSight(paths[0]);
                case "IsImportant": return IsImportant(paths[0]);
                case "IsInteresting": return IsInteresting(paths[0]);
                case "ShowEvratraOverlay": return ShowEvratraOverlay(paths[0]);
                case "IsInWorkOrganiser": return IsInWorkOrganiser(paths);
                case "IsInEvratraSecretary": return IsInEvratraSecretary(paths);
                // For commands, true only means the verb was recognised. The void handler has no
                // way to report whether it worked.
                case "SetInSight": SetInSight(paths); return true;
                case "SetImportant": SetImportant(paths); return true;
                case "SetInteresting": SetInteresting(paths); return true;
                case "UnsetInSight": UnsetInSight(paths); return true;
                case "UnsetImportant": UnsetImportant(paths); return true;
                case "UnsetInteresting": UnsetInteresting(paths); return true;
                case "AddToGroups": AddToGroups(paths); return true;
                case "ShowInWorkOrganiser": ShowInWorkOrganiser(paths); return true;
                case "OpenInEvratraSecretary": OpenInEvratraSecretary(paths); return true;
                default: return false;
            }
        }

        protected abstract bool IsInSight(string file);
        protected abstract bool IsImportant(string file);
        protected abstract bool IsInteresting(string file);
        protected abstract bool ShowEvratraOverlay(string file);
        protected abstract bool IsInWorkOrganiser(List<string> files);
        protected abstract bool IsInEvratraSecretary(List<string> files);
        protected abstract void SetInSight(List<string> files);
        protected abstract void SetImportant(List<string> files);
        protected abstract void SetInteresting(List<string> files);
        protected abstract void UnsetInSight(List<string> files);
        protected abstract void UnsetImportant(List<string> files);
        protected abstract void UnsetInteresting(List<string> files);
        protected abstract void AddToGroups(List<string> files);
        protected abstract void ShowInWorkOrganiser(List<string> files);
        protected abstract void OpenInEvratraSecretary(List<string> files);
    }
}
