/*
 * View model listing, as combo box items, the group paths in which an organiser item appears.
 * SetOrgItem stores the item and calls RefreshList, which rebuilds Items through the inherited Run
 * at background dispatcher priority. Each ancestor chain becomes one entry whose text joins group
 * names and whose Tag holds the item's ID and the last group's ID. ComboText raises
 * PropertyChanged for binding.
 */
using System.Collections.Generic;
using Evratra.Secretary.Organise;
using System.Collections.ObjectModel;
using Evratra.Secretary.Common;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// View model listing the group locations of an organiser item.
	/// </summary>
	public class OrgLocVM : BaseVM, INotifyPropertyChanged
	{
		OrgItem oi = null;
		
		public void SetOrgItem(OrgItem o)
		{
			oi = o;
			RefreshList();
		}
		
		public void RefreshList()
		{
			Run(delegate() {
			    try
			    {
			        if (oi != null){
						Items.Clear();
						
						// Each OrgItemCollection is one chain of groups leading to the item,
						// giving one combo entry.
						List< OrgItemCollection > ancestors = oi.GetAscendantsTree ();
						
						foreach (OrgItemCollection oic in ancestors) {
						
							int grpid = -1;
							string grpname = "";
							
							foreach (OrgItem o in oic) {
								
								if (o.ID != 0){ //exclude "Root"
									DataMapGroup g = new DataMapGroup();
									g.Data = o.Data;
									
									grpid = o.ID;
									// Example: a chain Root, Work, Tax gives " » Work » Tax" with
									// a leading separator and Tag {item ID, Tax's ID}; a chain of
									// Root alone gives empty text and -1.
									grpname = grpname + " » " + g.Name;
								}
							}
							
							ComboBoxItem cmbItem = new ComboBoxItem();
							cmbItem.Content = grpname;
							cmbItem.Tag = new List<int>(){oi.ID, grpid};
				            Items.Add(cmbItem);
				        }
			        } else {
			        	// items is the same collection that Items returns.
			        	items.Clear();
			        }
		        }
				catch (Exception exp)
				{
					// An exception is logged and may leave the list partly filled.
					LLog.ErrorException(exp.Message, exp);
				}
			  },  DispatcherPriority.Background);
		}
		
		public ObservableCollection< ComboBoxItem > Items
		{
			get
			{
				return items;
			}
		}
		
		public string ComboText
		{
			get
			{
				return comboText;
			}
			set
			{
				comboText = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("ComboText"));
				}				
			}
		}
		
		// Declare the event
    	public event PropertyChangedEventHandler PropertyChanged;
    	
    	private ObservableCollection< ComboBoxItem > items = new ObservableCollection<ComboBoxItem>();
    	private string comboText = "";
	}
}
