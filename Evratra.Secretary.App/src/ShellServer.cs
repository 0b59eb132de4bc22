/*
 * Overrides a shell server base so that its queries and commands on file paths are answered by
 * mapping the paths to domain objects and testing or setting tag bits on them. A single static
 * instance is started and stopped through StartServer and StopServer, and each of these then
 * broadcasts shell change notifications through RefreshShell. The query overrides test one bit
 * each, and the Set and Unset overrides write the same bits on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShellLib;
using System.Runtime.InteropServices;
using OrgRes = Evratra.Secretary.Organise.OrgRes;

namespace Evratra.Secretary.App
{
    class ShellServer : AbstractShellPipeServer.AbstractShellServer
    {
        /// <summary>
        /// The single instance shared by StartServer and StopServer, created when the class is
        /// first used.
        /// </summary>
        static ShellServer s = new ShellServer();
        public static void StartServer()
        {
            s.Start();
            RefreshShell();
        }

        public static void StopServer()
        {
            s.CooperativeStop();
            RefreshShell();
        }

        /// <summary>
        /// Sends three shell change notifications with fixed event and flag values and no item
        /// pointers; it also runs after each start and stop of the server.
        /// </summary>
        public static void RefreshShell()
        {
            //refresh the desktop
            ShellApi.SHChangeNotify(0x7FFFFFFF, 0x03, IntPtr.Zero, IntPtr.Zero);
            //Refresh icon (if anything got changed)
            ShellApi.SHChangeNotify(0x8000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            ShellApi.SHChangeNotify(0x1000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// refreshes a file or folder
        /// </summary>
        public static void RefreshShellItem(string file)
        {
            // The path is copied into unmanaged UTF-16 memory because the shell call takes a raw
            // pointer; the copy is freed right after the call returns.
            IntPtr ptr = Marshal.StringToHGlobalUni(file);
            ShellApi.SHChangeNotify(0x2000, 0x1005, ptr, IntPtr.Zero);
            Marshal.FreeHGlobal(ptr);
        }

        protected override bool IsInSight(string file)
        {
            // Reports whether the path's domain object has the KIS bit as its final tag;
            // IsImportant and IsInteresting do the same with IMP and INT.
            return ShellExtServers.ShellPredicates.IsFinalTag(
                ShellExtServers.ShellDataMapUtils.PathToDomainObject(file), (int)OrgRes.OrgBits.KIS);
        }

        protected override bool IsImportant(string file)
        {
            return ShellExtServers.ShellPredicates.IsFinalTag(
                ShellExtServers.ShellDataMapUtils.PathToDomainObject(file), (int)OrgRes.OrgBits.IMP);
        }

        protected override bool IsInteresting(string file)
        {
            return ShellExtServers.ShellPredicates.IsFinalTag(
                ShellExtServers.ShellDataMapUtils.PathToDomainObject(file), (int)OrgRes.OrgBits.INT);
        }

        protected override bool IsInWorkOrganiser(List<string> files)
        {
            // True only for a selection of exactly one item that is in the organiser; with two or
            // more items, && stops early and no lookup is made.
            return (files.Count == 1 && ShellExtServers.ShellPredicates.InOrg(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray())));
        }

        //All files, All folders
        //same directory
        protected override bool IsInEvratraSecretary(List<string> files)
        {
            // All selected paths must map to files or folders and sit in one directory, so a
            // selection drawn from two folders gives false.
            var objs = ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray());
            
            return ShellExtServers.ShellPredicates.IsAllFilesAndFolders(objs) &&
                ShellExtServers.ShellPredicates.IsSameDirectory(objs);
        }

        protected override bool ShowEvratraOverlay(string file)
        {
            return ShellExtServers.ShellPredicates.IsFinalInOrg(
                ShellExtServers.ShellDataMapUtils.PathToDomainObject(file));
        }

        protected override void SetInSight(List<string> files)
        {
             // The whole selection is tagged in one call with the KIS bit switched on; the Unset
             // overrides pass false for the same bits.
             ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.KIS, true);
        }

        protected override void SetImportant(List<string> files)
        {
             ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.IMP, true);
        }

        protected override void SetInteresting(List<string> files)
        {
             ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.INT, true);
        }

        protected override void UnsetInSight(List<string> files)
        {
            ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.KIS, false);
        }

        protected override void UnsetImportant(List<string> files)
        {
            ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.IMP, false);
        }

        protected override void UnsetInteresting(List<string> files)
        {
            ShellExtServers.ShellMenuHelpers.SetTag(
                ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()), (int)OrgRes.OrgBits.INT, false);
        }

        protected override void AddToGroups(List<string> files)
        {
            // These three commands hand the full selection, mapped to domain objects, to the menu
            // helpers without any filtering.
            ShellExtServers.ShellMenuHelpers.ShowAddToGroups(ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()));
        }

        protected override void ShowInWorkOrganiser(List<string> files)
        {
            ShellExtServers.ShellMenuHelpers.OpenInWorkOrg(ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()));
        }

        protected override void OpenInEvratraSecretary(List<string> files)
        {
            ShellExtServers.ShellMenuHelpers.ShowInEvratraSecretary(ShellExtServers.ShellDataMapUtils.PathsToDomainObjects(files.ToArray()));
        }

    }
}
