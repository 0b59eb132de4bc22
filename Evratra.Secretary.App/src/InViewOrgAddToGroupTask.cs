using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
	//Save all Tabs in Tab Manager to new tab
	internal class InViewOrgAddToGroupTask : Task
	{
		private OrgItem folder;
		private ObservableCollection<DocDataVM> tabs;
		
		
		public InViewOrgAddToGroupTask(OrgItem group, ObservableCollection<DocDataVM> tabs)
		{
			Name = "Save tabs to InView Group";
				
			folder = group;
			this.tabs = tabs;
		}
		
		public override void RunImmediateActions() 
		{			
		}
		
		public override void RunQueuedActions() 
		{	
			try
			{	
				List<OrgLink> links = new List<OrgLink>();
				// Starts at index 1, so the first tab is never saved into the group.
				for (int i = 1; i < tabs.Count; i++)
				{		
					object o = tabs[i];
					if (o is DocDataVM)
					{
						DataVM data = ((DocDataVM)o).DataVM;
						OrgItem something = DataHelper.GetOrgItem(data);
						if (something == null)
						{
							// Tabs without an organiser item get one created and monitored before
							// being linked.
							something = DataHelper.CreateOrgItem(data);
							DataHelper.Monitor(something);
						}
						folder.AddItem (something);
						
						links.Add(new OrgLink(folder, something, false));
					}
				}
				
				// One undo action covers all links from this run; pushing it invalidates the redo
				// stack.
				OrgLinkAction action = new OrgLinkAction(links, folder);
				GlobalOrgAction.Instance.PushUndo(action);
				GlobalOrgAction.Instance.ClearRedo();
				
				//Notify organiser of changes
				Domain.Model.LOrganise.InformOrgModified();
			}
			catch (Exception exp)
			{
				LLog.ErrorException(exp.Message, exp);
			}
			
			//We don't need range any more
			Domain.Model.LOrganise.EndRangeModification();
		}
		
		public override void RunCancelActions()
		{
			// Both cancel and a cleared queue discard any pending final organiser states.
			FinalOrgStates.ClearFinalStates();
		}

		public override void RunProgressQueueClearedActions()
		{
			FinalOrgStates.ClearFinalStates();
		}
	}
}
