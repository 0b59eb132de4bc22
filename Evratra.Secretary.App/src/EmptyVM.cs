/*
 * Placeholder data item with no domain item, no icon and blank columns; DocDataVM checks for this
 * type to treat a tab as empty and not closable.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
    class EmptyVM : DataVM, INotifyPropertyChanged
    {   
        public EmptyVM()
        {
            domainItem = null;
        }

        public override ImageSource Icon
        {
            get
            {   
                return null;
            }
        }

        public override String ColumnA 
        {
            get { return ""; }
        }

        public override String ColumnB
        {
            get { return ""; }
        }

        public override String ColumnC 
        {
            get { return ""; }
        }
    }
}
