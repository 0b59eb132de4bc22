/*
 * Builds and reads drag-and-drop data objects. On the sending side, SetSearch, SetOrg and
 * SetBrowse tag the data object with a marker format naming where the drag began. Populate then
 * stores the view models under "LDomain" and adds a FileDrop list of paths, so that other
 * applications can also take the drop. Mails with no file on disk are first written out as HTML in
 * a scratch folder. On the receiving side, GetDomain turns any of three formats back into view
 * models, and HasItems, ContainsOrgGroups and ContainsNonOrgGroups build on the same formats.
 */
using Evratra.Secretary.BlackBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Evratra.Secretary.Common;
using System.Linq;

namespace Evratra.Secretary.App
{
    static class LDragDropManager
    {
        public static void SetSearch(IDataObject dobj, List<object> objs)
        {
            // The marker's value is an empty object; IsSearch and its siblings test only whether
            // the format is present.
            dobj.SetData("LSearch", new object());
            Populate(dobj, objs);
        }

        public static bool IsSearch(IDataObject dobj)
        {
            return dobj.GetDataPresent("LSearch");
        }
        public static void SetOrg(IDataObject dobj, List<object> objs)
        {
            dobj.SetData("LOrg", new object());
            Populate(dobj, objs);
        }

        public static bool IsOrg(IDataObject dobj)
        {
            return dobj.GetDataPresent("LOrg");
        }
        public static void SetBrowse(IDataObject dobj, List<object> objs)
        {
            dobj.SetData("LBrowse", new object());
            Populate(dobj, objs);
        }

        public static bool IsBrowse(IDataObject dobj)
        {
            return dobj.GetDataPresent("LBrowse");
        }

        public static void Populate(IDataObject dobj, List<object> objs)
        {
            // The original list goes in as is under "LDomain"; the path list below is extra data
            // for receivers outside this program.
            dobj.SetData("LDomain", objs);

            

            
            
                List<String> paths = new List<String>();
                foreach (Object o in objs)
                {
                    if (o is FileVM)
                    {
                        paths.Add(((FileVM)o).File.Path);
                    }
                    if (o is FolderVM)
                    {
                        paths.Add(((FolderVM)o).Folder.Path);
                    }
                    if (o is MailVM)
                    {
                        LMail mail = ((MailVM)o).Mail;
                        // A mail whose InternalPath exists as a file is dragged as that file;
                        // otherwise its HTML body is fetched through OutlookAccess and saved as a
                        // new file.
                        if (File.Exists(mail.InternalPath))
                            paths.Add(mail.InternalPath);
                        else
                        {
                            String body = Common.OutlookAccess.GetMailHtmlBody(mail.StoreID, mail.EntryID);
                            String dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evratra Corporation\\Evratra Secretary\\Scratch\\DragDrop";
                            if (!Directory.Exists(dir))
                                Directory.CreateDirectory(dir);
                            // The subject becomes the file name. Each of \ / : * ? " < > | turns
                            // into a space, one pass merges double spaces, and the result is cut
                            // to 100 characters. For example, "Re: Q?" becomes "Re  Q " and then
                            // "Re Q ". Three spaces in a row still leave two.
                            String name = mail.Subject;
                            name = name.Replace('\\', ' ');
                            name = name.Replace('/', ' ');
                            name = name.Replace(':', ' ');
                            name = name.Replace('*', ' ');
                            name = name.Replace('?', ' ');
                            name = name.Replace('"', ' ');
                            name = name.Replace('<', ' ');
                            name = name.Replace('>', ' ');
                            name = name.Replace('|', ' ');
                            name = name.Replace("  ", " ");

                            name = name.Substring(0, Math.Min(100, name.Length));

                            String rootPath = dir + "\\" + name;
                            String path = rootPath + ".html";
                            // Clashes are checked only against paths gathered in this call. Two
                            // mails titled "Hi" give "Hi.html" and "Hi (1).html", and a third
                            // gives "Hi (2).html". A file of the same name left in the folder from
                            // an earlier drag is overwritten, because the writer opens with append
                            // set to false.
                            int i = 0;
                            if (paths.Contains(path))
                            {
                                do
                                {
                                    //Filename exists (already existing files in the original folder/originally dragged files)
                                    //and new files we create in the loop - such as "message (1).html"
                                    ++i;
                                    path = rootPath + " (" + i + ").html";
                                } while (paths.Contains(path));
                            }

                            StreamWriter sw = new StreamWriter(path, false);
                            sw.WriteLine(body);
                            sw.Close();
                            // Adding the written path here is what lets a later mail with the same
                            // subject detect the clash.
                            paths.Add(path);
                        }
                    }
                }
                // FileDrop is set only when at least one path was collected; a drag of other view
                // models carries just the marker and "LDomain".
                if (paths.Count > 0)
                    dobj.SetData(DataFormats.FileDrop, paths.ToArray());
                
        }

        /// <summary>
        /// Formats are tried in a fixed order: "LDomain" first, then "RenPrivateMessages", then
        /// FileDrop. An object carrying none of them gives an empty list.
        /// </summary>
        public static List<object> GetDomain(IDataObject dobj)
        {
            List<object> items = new List<object>();
            if (dobj.GetDataPresent("LDomain"))
            {
                return (List<object>)dobj.GetData("LDomain");
            }
            else if (dobj.GetDataPresent("RenPrivateMessages"))
            {
                // For this format the items are not read from the data object; they come from the
                // current selection in Outlook's active explorer.
                Outlook.Explorer explorer = Common.OutlookAccess.App.ActiveExplorer();
                Outlook.Selection selection = explorer.Selection;

                // Outlook selections are indexed from 1, so the loop runs from 1 to Count
                // inclusive. Items that are not mail items are skipped.
                for (int i = 1; i <= selection.Count; i++)
                {
                    if (selection.Item(i) is Outlook.MailItem)
                    {
                        Outlook.MailItem mail = (Outlook.MailItem)selection.Item(i);

                        object o = mail.Parent; //Outlook.Folder
                        if (o != null)
                        {
                            Outlook.MAPIFolder folder = (Outlook.MAPIFolder)o;

                            LMail m = new LMail();
                            m.InternalPath = "ddoutlook://" + mail.EntryID + "!!!" + folder.StoreID;
                            items.Add(new MailVM(m));
                            // Each COM object taken from Outlook here (folder, parent, mail, then
                            // selection and explorer) is passed to NAR before it goes out of
                            // scope.
                            Evratra.Secretary.Common.OutlookAccess.NAR(folder);
                        }
                        Evratra.Secretary.Common.OutlookAccess.NAR(o);
                        Evratra.Secretary.Common.OutlookAccess.NAR(mail);
                    }
                }
                Evratra.Secretary.Common.OutlookAccess.NAR(selection);
                Evratra.Secretary.Common.OutlookAccess.NAR(explorer);
            }
            else if (dobj.GetDataPresent(DataFormats.FileDrop))
            {
                // A failure while reading or testing the paths is logged, and the items gathered
                // up to that point are returned.
                try
                {
                    List<String> paths = GetSystem(dobj);

                    foreach (String path in paths)
                    {
                        // Paths that exist neither as a file nor as a directory are dropped
                        // silently.
                        if (File.Exists(path))
                        {
                            items.Add(new FileVM(path));
                        }
                        else if (Directory.Exists(path))
                        {
                            items.Add(new FolderVM(path));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }
            return items;
        }

        /// <summary>
        /// Returns a new list of the FileDrop paths, or an empty list when that format is absent.
        /// </summary>
        public static List<String> GetSystem(IDataObject dobj)
        {
            if (dobj.GetDataPresent(DataFormats.FileDrop))
            {
                return new List<String>((String[])dobj.GetData(DataFormats.FileDrop));
            }
            else
                return new List<String>();
        }

        /// <summary>
        /// True for the same three formats GetDomain reads, without building any items. A marker
        /// format on its own does not count.
        /// </summary>
        public static bool HasItems(IDataObject dobj)
        {
            return dobj.GetDataPresent("LDomain") || dobj.GetDataPresent(DataFormats.FileDrop) || dobj.GetDataPresent("RenPrivateMessages");
        }

        /// <summary>
        /// Both Contains checks rebuild the domain through GetDomain, so for an Outlook drag they
        /// query Outlook's selection again on each call. An empty domain makes both return false.
        /// </summary>
        public static bool ContainsOrgGroups(IDataObject dobj)
        {
            List<object> objs = GetDomain(dobj);

            bool found = false;

            foreach (object o in objs)
            {
                if (o is OrgGroupVM)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        public static bool ContainsNonOrgGroups(IDataObject dobj)
        {
            List<object> objs = GetDomain(dobj);

            bool found = false;

            foreach (object o in objs)
            {
                if (!(o is OrgGroupVM))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
    }
}
