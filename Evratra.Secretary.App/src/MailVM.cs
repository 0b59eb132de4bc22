/*
 * Shows one mail as a list row: the icon is the shared email icon, and the three columns take the
 * held LMail's subject, folder path and short sent date. A row can be built from an LMail or from
 * an organiser id with an optional parent id. Each constructor sets these before RegisterHandlers
 * runs. RegisterHandlers subscribes the row to organiser item added, property, data and delete
 * events, to clipboard changes, and to org-added changes when a parent id is set, all on the
 * shared domain model. The column getters read through Mail on every access.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// List row for a mail. It may be built from an LMail or from organiser ids alone.
    /// </summary>
    class MailVM : DataVM, INotifyPropertyChanged
    {
        private WeakEventListener<OrgParentItemEventArgs> orgItemAddedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemPropertiesChangedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemDataChangedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemDeletedListener;
        private WeakEventListener<EventArgs> clipboardChangedListener;
        /// <summary>
        /// Stays null unless the row has a parent id when RegisterHandlers runs.
        /// </summary>
        private WeakEventListener<EventArgs> orgAddedChangedListener;

        public MailVM(LMail mail)
        {
            this.domainItem = mail;
            RegisterHandlers();
        }

        public MailVM(Int32 id)
        {
            orgID = id;
            RegisterHandlers();
        }

        public MailVM(Int32 id, Int32 pid)
        {
            // Both ids are assigned before RegisterHandlers because it reads parentOrgID to decide
            // whether to listen for org-added changes.
            orgID = id; parentOrgID = pid;
            RegisterHandlers();
        }

        /// <summary>
        /// Weak listeners let organiser and model events reach this row without keeping it alive.
        /// </summary>
        private void RegisterHandlers()
        {
            orgItemAddedListener = new WeakEventListener<OrgParentItemEventArgs>(LOrganise_orgItemAdded);
            OrgItemAddedManager.AddListener(Domain.Model.LOrganise, orgItemAddedListener);

            orgItemPropertiesChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemChanged);
            OrgItemPropertiesChangedManager.AddListener(Domain.Model.LOrganise, orgItemPropertiesChangedListener);

            orgItemDataChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemDataChanged);
            OrgItemDataChangedManager.AddListener(Domain.Model.LOrganise, orgItemDataChangedListener);

            orgItemDeletedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemDeleted);
            OrgItemDeletedManager.AddListener(Domain.Model.LOrganise, orgItemDeletedListener);
            
            clipboardChangedListener = new WeakEventListener<EventArgs>(Model_ClipboardChanged);
            ClipboardChangedManager.AddListener(Domain.Model, clipboardChangedListener);

            // register with the parent - if there is one
            if (parentOrgID != -1)
            {
                 // A value of -1 means no parent, so only rows with a parent listen here.
                 orgAddedChangedListener = new WeakEventListener<EventArgs>(OrgAdded_OrgAddedChanged);
                 OrgAddedChangedManager.AddListener(Domain.Model, orgAddedChangedListener);
            }
        }

        public LMail Mail
        {
            get
            {
                // The cast throws if the held domain item is not an LMail.
                return (LMail)this.DomainItem;
            }
        }

        public override ImageSource Icon
        {
            get
            {
                return IconManager.GetEmailIcon();
            }
        }

        /// <summary>
        /// ColumnA, ColumnB and ColumnC all go through the Mail cast. A row whose domain item is
        /// not an LMail therefore throws as soon as any column is read.
        /// </summary>
        public override String ColumnA
        {
            get { return Mail.Subject; }
        }

        public override String ColumnB
        {
            get { return Mail.FolderPath; }
        }

        public override String ColumnC
        {
            // Uses the current culture's short date format.
            get { return Mail.SentOn.ToShortDateString(); }
        }
    }
}
