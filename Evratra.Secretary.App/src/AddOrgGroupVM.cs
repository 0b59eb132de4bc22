/*
 * Builds the child view models of an organiser group for the add-to-group view. Subgroups become
 * nested AddOrgGroupVM instances, and files, mails and folders become their own view models. A
 * NewGroupVM entry is appended after them.
 */
using System;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
    class AddOrgGroupVM : OrgGroupVM
    {
        public AddOrgGroupVM(int id)
            : base(id)
        { }

        public AddOrgGroupVM(int id, int pid)
            : base(id, pid)
        { }

        protected override void ResetItems()
        {
            // If any of the three collections is missing, all three are recreated together, so
            // they start out as a matching set; they are then emptied before being refilled.
            if (items == null || groups == null || allitems == null)
            {
                items = new DynamicSortedObservableCollection<object>();
                groups = new DynamicSortedObservableCollection<object>();
                allitems = new DynamicSortedObservableCollection<object>();
            }
            groups.Clear();
            items.Clear();
            allitems.Clear();
            try
            {
                // The first pass adds only subgroups, each built with this group's ID as parent,
                // so in allitems they are inserted before the other entries. A failing item is
                // logged and skipped.
                foreach (OrgItem oi in orgitem.Items)
                {
                    try
                    {
                        if (oi.Type == OrgType.Group)
                        {
                            AddOrgGroupVM gvm = new AddOrgGroupVM(oi.ID, groupID);
                            groups.AddSorted(gvm);
                            allitems.AddSorted(gvm);
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                }

                foreach (OrgItem oi in orgitem.Items)
                {
                    try
                    {
                        if (oi.Type != OrgType.Group)
                        {

                            // The stored data is turned back into its domain object, and that
                            // object's type picks the view model. Each view model is built from
                            // the item ID and this group's ID, not from the object itself.
                            object o = DataMapUtils.ToObject(oi.Data);
                            Object p = null;

                            if (o is LFile)
                            {
                                p = new FileVM(oi.ID, groupID);
                            }
                            if (o is LMail)
                            {
                                p = new MailVM(oi.ID, groupID);
                            }
                            if (o is LFolder)
                            {
                                p = new FolderVM(oi.ID, groupID);
                            }

                            items.AddSorted(p);
                            allitems.AddSorted(p);
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                }
                // Uses plain Add rather than AddSorted, unlike every other entry in both
                // collections.
                NewGroupVM ngvm = new NewGroupVM(OrgItem);
                groups.Add(ngvm);
                allitems.Add(ngvm);
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

    }
}
