/*
 * Adds the documents of the open tabs to an organiser group and records the change for undo. Each
 * tab except the first gets its existing OrgItem, or a new monitored one, added to the group and
 * an OrgLink collected; one OrgLinkAction is then pushed, redo cleared and the organiser notified.
 * The range modification is ended even when an error is logged.
 */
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
		private OrgItem group;
		private ObservableCollection<DocDataVM> tabs;
		
		
		public InViewOrgAddToGroupTask(OrgItem group, ObservableCollection<DocDataVM> tabs)
		{
			Name = "Save tabs to InView Group";
				
			this.group = group;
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
				// Starts at 1, so tabs[0] is never added; with one tab or none an empty link
				// action is still pushed.
				for (int i = 1; i < tabs.Count; i++)
				{		
					object o = tabs[i];
					if (o is DocDataVM)
					{
						DataVM data = ((DocDataVM)o).DataVM;
						OrgItem orgItem = DataHelper.GetOrgItem(data);
						if (orgItem == null)
						{
							orgItem = DataHelper.CreateOrgItem(data);
							DataHelper.Monitor(orgItem);
						}
						group.AddItem (orgItem);
						
						links.Add(new OrgLink(group, orgItem, false));
					}
				}
				
				OrgLinkAction action = new OrgLinkAction(links, group);
				GlobalOrgAction.Instance.PushUndo(action);
				GlobalOrgAction.Instance.ClearRedo();
				
				//Notify organiser of changes
				Domain.Model.LOrganise.InformOrgModified();
			}
			catch (Exception exp)
			{
				// A failure midway leaves earlier items in the group with no undo entry.
				LLog.ErrorException(exp.Message, exp);
			}
			
			//We don't need range any more
			Domain.Model.LOrganise.EndRangeModification();
		}
		
		public override void RunCancelActions()
		{
			FinalOrgStates.ClearFinalStates();
		}

		public override void RunProgressQueueClearedActions()
		{
			FinalOrgStates.ClearFinalStates();
		}
	}
}
