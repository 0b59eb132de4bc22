/*
 * Links the UI's view models and tree nodes to the organiser's stored items, and runs a background
 * queue that registers files and folders with the monitor. UpdateOrgItem reads an item's monitor
 * entry ID from meta slot 99 and asks the monitor for that entry's current path. When the path has
 * changed and the entry is reported fine, it rewrites the item's data; items with no known path
 * are handed to Monitor. Monitor queues objects for a background thread that creates monitor
 * entries and writes their IDs back into meta slot 99. The remaining methods unwrap view models
 * into domain objects and look up or create the unique OrgItem for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;
using System.Collections;
using Evratra.Secretary.Common.Utils;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.TreeListView.Tree;
using System.Windows;



namespace Evratra.Secretary.App
{
    static class DataHelper
    {
        /// <summary>
        /// Started by the first Monitor call; as a background thread it does not keep the process
        /// alive.
        /// </summary>
        static Thread monitorThread = null;
        /// <summary>
        /// Shared by callers of Monitor and the worker; Enqueue and Dequeue are done under a lock
        /// on this queue.
        /// </summary>
        static Queue<object> monitorQueue = new Queue<object>();

        /// <summary>
        /// Only items whose data decodes to an LFile or LFolder are processed; null and any other
        /// item return at once.
        /// </summary>
        public static void UpdateOrgItem(OrgItem oi)
        {
            if (oi == null) return;

            // Stays -1 when the item has no parsable monitor entry ID.
            int entryID = -1;

            Object o = DataMapUtils.ToObject(oi.Data);
            string path = "";
            string newPath = "";
            if (o is LFile == false && o is LFolder == false) return;
            if (o is LFile)
            {
                path = ((LFile)o).Path;
            }
            if (o is LFolder)
            {
                path = ((LFolder)o).Path;
            } 
            
            

            
            // Meta slot 99 holds the entry ID that MonitorWorker stores after registering the
            // path.
            if (oi.IsMeta(99) && Int32.TryParse(oi.GetMeta(99), out entryID))
            {
                newPath = Domain.Model.LMonitor.GetEntryPath(entryID);
            }
            
            // No entry path was found, either because there is no ID or because the monitor
            // returned an empty path. The stored path is then kept, so the comparison below sees
            // no change, and the item is queued for registration.
            if (newPath == "")
            {
                if (o is LFile)
                {
                    newPath = path;
                }
                if (o is LFolder)
                {
                    newPath = path;
                }
                DataHelper.Monitor(oi);
            }
            // Paths are compared case-insensitively, so C:\Docs\A.txt against c:\docs\a.txt counts
            // as unchanged and nothing is rewritten.
            if (!newPath.ToLower().Equals(path.ToLower()))
            {
                // The data is rewritten only when the monitor reports the entry as OK.
                Boolean isOk = Domain.Model.LMonitor.GetEntryStatus(entryID);

                if (isOk)
                {
                    newPath = FileUtils.GetCorrectlyCasedFileInfo(newPath);

                    string newData = "";

                    if (o is LFile) newData = new DataMapFile(newPath).Data;
                    if (o is LFolder) newData = new DataMapFolder(newPath).Data;


                    // If another item already holds the new data, oi first gets a placeholder
                    // value, and the other item is brought up to date through this same method.
                    // Only after that does oi take the new data.
                    var other = OrgItem.GetUnique(newData);
                    
                    if (other != null)
                    {
                        oi.SetData("systemp");
                        UpdateOrgItem(other);
                    }
                    

                    oi.SetData(newData);
                }
            }
        }

        /// <summary>
        /// Null is ignored. The worker thread is created when none exists yet; otherwise the call
        /// only adds the object to the queue.
        /// </summary>
        public static void Monitor (object o)
        {
            if (o == null) return;

            if (monitorThread == null)
            {
                monitorThread = new Thread(MonitorWorker);
                monitorThread.IsBackground = true;
                monitorThread.Start();
            }

            lock (monitorQueue)
            {
                monitorQueue.Enqueue(o);
            }

        }

        
        /// <summary>
        /// Loops without end: it polls once a second while the queue is empty, then drains it with
        /// a 10 ms pause between objects. Each object has its own try block, so a failure is logged
        /// and the next object is still handled; the middle try keeps the loop running after other
        /// errors.
        /// </summary>
        static void MonitorWorker ()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        while (monitorQueue.Count == 0) Thread.Sleep(1000);
                        while (monitorQueue.Count > 0)
                        {
                            Thread.Sleep(10);
                            object nextO;
                            lock (monitorQueue)
                            {
                                nextO = monitorQueue.Dequeue();
                            }
                            try
                            {
                                // Only OrgItem objects are acted on; anything else that is
                                // dequeued is dropped.
                                if (nextO is OrgItem)
                                {
                                    var oi = nextO as OrgItem;
                                    if (oi.Type == OrgType.Item)
                                    {
                                        // An Item entry is resolved to the object its data
                                        // describes, and that object is then registered.
                                        nextO = DataMapUtils.ToObject(oi.Data);
                                    }

                                    // The path comes from a FileVM or FolderVM, or from a decoded
                                    // LFile or LFolder. A CreateEntry result of -1 leaves meta
                                    // slot 99 unchanged, and other view model types register
                                    // nothing.
                                    if (nextO is DataVM)
                                    {
                                        if (nextO is FileVM)
                                        {
                                            var entryID = Domain.Model.LMonitor.CreateEntry(((FileVM)nextO).File.Path);
                                            if (entryID != -1) oi.SetMeta(99, entryID.ToString());
                                        }
                                        if (nextO is FolderVM)
                                        {
                                            var entryID = Domain.Model.LMonitor.CreateEntry(((FolderVM)nextO).Folder.Path);
                                            if (entryID != -1) oi.SetMeta(99, entryID.ToString());
                                        } 
                                    }
                                    else if (nextO is LFile)
                                    {
                                        var entryID = Domain.Model.LMonitor.CreateEntry(((LFile)nextO).Path);
                                        if (entryID != -1) oi.SetMeta(99, entryID.ToString());
                                    }
                                    else if (nextO is LFolder)
                                    {
                                        var entryID = Domain.Model.LMonitor.CreateEntry(((LFolder)nextO).Path);
                                        if (entryID != -1) oi.SetMeta(99, entryID.ToString());
                                    }
                                    
                                }
                                 
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }

           
        }

        /// <summary>
        /// Unwraps a UI object into what is stored: a DataVM gives its DomainItem, an OrgGroupVM
        /// its Group, and a BrowseGroupVM a new LFolder for its path. Any other object, including
        /// null, is returned as it is.
        /// </summary>
        public static object GetDomainObject(object o)
        {
            if (o is DataVM)
            {
                return ((DataVM)o).DomainItem;
            }

            if (o is OrgGroupVM)
            {
                return ((OrgGroupVM)o).Group;
            }

            if (o is BrowseGroupVM)
            {
                return new LFolder(((BrowseGroupVM)o).Path);
            }
            

            return o;
        }

        /// <summary>
        /// Works in the opposite direction, wrapping a domain object in a new view model. Unknown
        /// types and null give an EmptyVM rather than null.
        /// </summary>
        public static DataVM GetDataVM (object o)
        {
            if (o is LFile)
            {
                return new FileVM((LFile)o);
            }
            if (o is LMail)
            {
                return new MailVM((LMail)o);
            }
            if (o is LFolder)
            {
                return new FolderVM((LFolder)o);
            }
            return new EmptyVM();
        }
        
        public static object GetDomainObjectFromTag(FrameworkElement o)
        {
            return GetDomainObject(o.Tag);
        }

        /// <summary>
        /// Marks the view model behind the element as visited; tags that are not a DataVM are left
        /// alone.
        /// </summary>
        public static void VisitDomainObjectFromTag(FrameworkElement o)
        {
            var tag = o.Tag;
            if (tag is DataVM)
            {
                ((DataVM)tag).IsVisited = true;
            }
        }



        public static object GetDomainObjectFromTag(TreeNode o)
        {
            return GetDomainObject(o.Tag);
        }

        public static void VisitDomainObjectFromTag(TreeNode o)
        {
            var tag = o.Tag;
            if (tag is DataVM)
            {
                ((DataVM)tag).IsVisited = true;
            }
        }

        /// <summary>
        /// In single-selection mode only SelectedItem is read, giving an empty list when nothing is
        /// selected; otherwise every entry of SelectedItems is taken. Each tag is unwrapped through
        /// GetDomainObject.
        /// </summary>
        public static List<object> GetSelectedDomainObjects (ResultsView view)
        {
            List<object> ret = new List<object>();
            if (view.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (view.SelectedItem != null)
                {
                    ret.Add(GetDomainObject(((TreeNode)view.SelectedItem).Tag));
                }
            }
            else
            {
                foreach (TreeNode p in view.SelectedItems)
                {
                    ret.Add(GetDomainObject(p.Tag));
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the same selection handling as GetSelectedDomainObjects but returns the tags
        /// without unwrapping them.
        /// </summary>
        public static List<object> GetSelectedVMObjects (ResultsView view)
        {
            List<object> ret = new List<object>();
            if (view.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (view.SelectedItem != null)
                {
                    ret.Add(((TreeNode)view.SelectedItem).Tag);
                }
            }
            else
            {
                foreach (TreeNode v in view.SelectedItems)
                {
                    ret.Add(v.Tag);
                }
            }
            return ret;
        }

        /// <summary>
        /// An empty list counts as all DataVM and returns true.
        /// </summary>
        public static bool IsAllDataVM (List<object> objs)
        {
            foreach (var v in objs)
            {
                if (!(v is DataVM)) return false;
            }
            return true;
        }
        
        /// <summary>
        /// The Get methods look up the existing unique item for an object's data string, while the
        /// Create methods go through OrgItem.CreateUnique. The plain variants first unwrap view
        /// models with GetDomainObject; the FromDomainObjects variants convert the object as given.
        /// </summary>
        public static OrgItem GetOrgItem (object o)
        {
            return OrgItem.GetUnique(DataMapUtils.ToData(GetDomainObject(o)));
        }

        public static OrgItem GetOrgItemFromDomainObjects (object o)
        {
            return OrgItem.GetUnique(DataMapUtils.ToData(o));
        }

        public static OrgItem CreateOrgItem(object o)
        {
            return OrgItem.CreateUnique(DataMapUtils.ToData(GetDomainObject(o)));
        }

        public static OrgItem CreateOrgItemFromDomainObjects(object o)
        {
            return OrgItem.CreateUnique(DataMapUtils.ToData(o));
        }

        /// <summary>
        /// Each selected node is unwrapped and mapped to its unique OrgItem, so the list can hold
        /// null where GetUnique finds no item.
        /// </summary>
        public static List<OrgItem> GetSelectedOrgItems(ResultsView view)
        {
            List<OrgItem> ret = new List<OrgItem>();
            if (view.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (view.SelectedItem != null)
                {
                    ret.Add(OrgItem.GetUnique(DataMapUtils.ToData(GetDomainObjectFromTag((TreeNode)view.SelectedItem))));
                }
            }
            else
            {
                foreach (TreeNode p in view.SelectedItems)
                {
                    ret.Add(OrgItem.GetUnique(DataMapUtils.ToData(GetDomainObjectFromTag(p))));
                }
            }
            return ret;
        }
        
        
        /// <summary>
        /// If the argument cannot be cast to IEnumerable&lt;object&gt;, the error is logged and an
        /// empty list is returned. Elements that are not a TreeNode are skipped, and the result
        /// holds the raw tags.
        /// </summary>
        public static List<object> GetDomainObjectsFromTreeNodes(object objs)
        {
            List<object> ret = new List<object>();
            try
            {
                IEnumerable<object> enumObjs = (IEnumerable<object>)objs;
                foreach (var o in enumObjs)
                {
                    if (o is TreeNode)
                        ret.Add(((TreeNode)o).Tag);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
            return ret;

        }



        /// <summary>
        /// Collects the names of the group's direct subgroups and appends a rising number until the
        /// name is free. For example, with "New" and "New 2" taken, "New" yields "New 3". If the
        /// group does not exist, the name is returned unchanged.
        /// </summary>
        public static string GetNewGroupName (string name, int orgGroupID)
        {
            var o = OrgItem.Get(orgGroupID);
            if (o != null)
            {
                var coll = o.Items;
                var gps = new List<string>();
                foreach (OrgItem oi in coll)
                {
                    if (oi.Type == OrgType.Group)
                    {
                        var gp = new DataMapGroup();
                        gp.Data = oi.Data;
                        gps.Add(gp.Name);
                    }
                }

                string ret = name;
                int i = 2;

                while (gps.Contains(ret))
                {
                    ret = name + " " + (i++);
                }

                return ret;
            }
            return name;

        }
        
      
        
        
    }
}
