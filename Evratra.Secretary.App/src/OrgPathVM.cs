/*
 * Builds the chain of organiser groups from a given group up through its parents. The chain is
 * exposed as a flat list with the topmost ancestor first, and its last entry, the starting group,
 * is shown bold. When a group on the chain is removed, its entry goes and the tracked document
 * moves to the entry before it. As a tree model it has a single level: this list is the only set
 * of children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	internal class OrgPathVM : ITreeModel, INotifyPropertyChanged, IDisposable
	{
		private WeakEventListener<OrgParentItemEventArgs> orgItemRemovedListener;
		private List<int> ids = new List<int>();
		private ObservableCollection<object> col = new ObservableCollection<object>();

		public OrgPathVM(OrgGroupVM orgvm)
		{
			// Inserting at index 0 puts ancestors first: starting at C under B under A gives A, B,
			// C. Groups with ID 0 are not listed, and the walk stops at a parent that is missing
			// or has ID 0.
			while (orgvm != null)
			{
				if (orgvm.ID != 0)
				{
					this.ids.Add(orgvm.ID);
					this.col.Insert(0, new OrgGroupPathVM(
						orgvm.ID,
						(orgvm.OrgParent == null) ? 0 : orgvm.OrgParent.ID));
				}

				if (orgvm.OrgParent == null || orgvm.OrgParent.ID == 0)
				{
					break;
				}

				int holdingParentID = -1;
				// When the parent has holding parents, the first one's ID is passed in when the
				// parent is rebuilt for the next step.
				if (orgvm.OrgParent.HasHoldingParents())
				{
					holdingParentID = orgvm.OrgParent.GetParents()[0].ID;
				}

				if (holdingParentID != -1)
				{
					orgvm = new OrgGroupVM(orgvm.OrgParent.ID, holdingParentID);
				}
				else
				{
					orgvm = new OrgGroupVM(orgvm.OrgParent.ID);
				}
			}
            if (this.col.Count > 0) { ((OrgGroupPathVM)this.col[this.col.Count - 1]).FontWeight = FontWeights.Bold; }

            orgItemRemovedListener = new WeakEventListener<OrgParentItemEventArgs>(LOrganise_orgItemRemoved);
            OrgItemRemovedManager.AddListener(Domain.Model.LOrganise, orgItemRemovedListener);
		}

		private void LOrganise_orgItemRemoved(object sender, OrgParentItemEventArgs args)
		{
			OrgItem item = args.Item;
			try
			{
				if(item.Type == OrgType.Group && this.ids.Contains(item.ID))
				{
					for(int i = this.Col.Count-1; i >= 0; i--)
					{
						if(((OrgGroupPathVM)this.Col[i]).ID == item.ID)
						{
							this.ids.Remove(item.ID);
							this.Col.RemoveAt(i);
							Domain.Model.TrackedContext = null;

							// When the first entry is removed there is no earlier one, so tracking
							// falls back to a new group with ID 0.
							if(i > 0)
							{
								Domain.Model.TrackedDocument = this.Col[i-1];
							}
							else
							{
								Domain.Model.TrackedDocument = new OrgGroupVM(0);
							}

							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				BlackBox.LLog.ErrorException(ex.Message, ex);
			}
		}

		public ObservableCollection<object> Col
		{
			get
			{
				return this.col;
			}
		}


		/// <summary>
		/// Only the root, passed as null, has children; every path entry gets a new empty
		/// collection, which matches HasChildren.
		/// </summary>
		public IEnumerable GetChildren( object parent )
		{
			if( parent == null )
				return this.Col;
			return new ObservableCollection<object>();
		}

		public bool HasChildren( object parent )
		{
			return parent == null && this.Col.Count > 0;
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public void Dispose() {}
	}
}
