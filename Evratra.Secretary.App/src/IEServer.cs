/*
 * Answers per-location questions from three in-memory URL lists held by one static instance, which
 * StartServer and StopServer start and stop. Marking a location adds its url to the matching list
 * once, unmarking removes it, and the Is checks test membership, so marks last only as long as the
 * process. The work organiser and Secretary checks return true for every location. The grouping,
 * showing, opening and saving overrides do nothing.
 */
using System;
using System.Collections.Generic;
using AbstractIEPipeServer;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Evratra Search IE Plugin Server. Implements the server's side of the client-server interaction with IE.
    /// </summary>
    class IEServer : AbstractIEServer
    {
        // The sets below are a simulation of a model with inlcude from within the plugin
        private static IEServer server = new IEServer();
        /// <summary>
        /// These lists are keyed by location.url and matched with List.Contains, which is
        /// case-sensitive, so URLs differing only in case count as separate entries.
        /// </summary>
        private List<String> inSight = new List<String>();
        private List<String> important = new List<String>();
        private List<String> interesting = new List<String>();

        public static void StartServer()
        {
            server.Start();
        }

        public static void StopServer()
        {
            server.CooperativeStop();
        }
        protected override bool IsInSight(Location location)
        {
            return inSight.Contains(location.url);            
        }

        protected override bool IsImportant(Location location)
        {
            return important.Contains(location.url);
        }

        protected override bool IsInteresting(Location location)
        {
            return interesting.Contains(location.url);
        }

        protected override bool IsInWorkOrganiser(Location location)
        {
            return true;
        }

        protected override bool IsInEvratraSecretary(Location location)
        {
            return true;
        }

        protected override void SetInSight(Location location)
        {
            // Checking first keeps each URL in a list at most once, so a single Remove in the
            // matching Unset clears the mark completely.
            if (!inSight.Contains(location.url))
                inSight.Add(location.url);        
        }

        protected override void SetImportant(Location location)
        {
            if (!important.Contains(location.url))
                important.Add(location.url);
        }

        protected override void SetInteresting(Location location)
        {
            if (!interesting.Contains(location.url))
                interesting.Add(location.url);
        }

        protected override void UnsetInSight(Location location)
        {
            // Removing a URL that is not present just returns false and raises no error.
            inSight.Remove(location.url);
        }

        protected override void UnsetImportant(Location location)
        {
            important.Remove(location.url);
        }

        protected override void UnsetInteresting(Location location)
        {
            interesting.Remove(location.url);
        }


        protected override void AddToGroups(Location location)
        {
        }

        protected override void ShowInWorkOrganiser(Location location)
        {
        }

        protected override void OpenInEvratraSecretary(Location location)
        {
        }

        protected override void SaveAllTabsAsAGroup(List<Location> locations)
        {
        }
    }
}
