namespace AbstractIEPipeServer
{
    using System.Collections.Generic;
    using System.Linq;
    using AbstractShellPipeServer;

    /// <summary>A page open in the browser, as its add-on names it.</summary>
    public class Location
    {
        public string url;
    }

    /// <summary>
    /// The server that the browser add-on asks for a page's states and hands its commands to. Pipe
    /// "EvratraSecretaryIE"; requests as LinePipeServer says, one URL a line. SaveAllTabsAsAGroup takes all the
    /// URLs, every other verb the first. Building an instance starts nothing: Start does.
    /// </summary>
    public abstract class AbstractIEServer
    {
        private readonly LinePipeServer server;

        protected AbstractIEServer()
        {
            server = new LinePipeServer("EvratraSecretaryIE", Answer);
        }

        public void Start()
        {
            server.Start();
        }

        public void CooperativeStop()
        {
            server.CooperativeStop();
        }

        private bool Answer(string verb, List<string> urls)
        {
            List<Location> locations = urls.Select(u => new Location { url = u }).ToList();
            if (verb == "SaveAllTabsAsAGroup")
            {
                SaveAllTabsAsAGroup(locations);
                return true;
            }
            Location l = locations[0];
            switch (verb)
            {
                case "IsInSight": return IsInSight(l);
                case "IsImportant": return IsImportant(l);
                case "IsInteresting": return IsInteresting(l);
                case "IsInWorkOrganiser": return IsInWorkOrganiser(l);
                case "IsInEvratraSecretary": return IsInEvratraSecretary(l);
                case "SetInSight": SetInSight(l); return true;
                case "SetImportant": SetImportant(l); return true;
                case "SetInteresting": SetInteresting(l); return true;
                case "UnsetInSight": UnsetInSight(l); return true;
                case "UnsetImportant": UnsetImportant(l); return true;
                case "UnsetInteresting": UnsetInteresting(l); return true;
                case "AddToGroups": AddToGroups(l); return true;
                case "ShowInWorkOrganiser": ShowInWorkOrganiser(l); return true;
                case "OpenInEvratraSecretary": OpenInEvratraSecretary(l); return true;
                default: return false;
            }
        }

        protected abstract bool IsInSight(Location location);
        protected abstract bool IsImportant(Location location);
        protected abstract bool IsInteresting(Location location);
        protected abstract bool IsInWorkOrganiser(Location location);
        protected abstract bool IsInEvratraSecretary(Location location);
        protected abstract void SetInSight(Location location);
        protected abstract void SetImportant(Location location);
        protected abstract void SetInteresting(Location location);
        protected abstract void UnsetInSight(Location location);
        protected abstract void UnsetImportant(Location location);
        protected abstract void UnsetInteresting(Location location);
        protected abstract void AddToGroups(Location location);
        protected abstract void ShowInWorkOrganiser(Location location);
        protected abstract void OpenInEvratraSecretary(Location location);
        protected abstract void SaveAllTabsAsAGroup(List<Location> locations);
    }
}
