using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// Moves organiser items between groups as a queued task, reporting progress and stopping early
	/// when cancelled.
	/// </summary>
	class OrgLinkUnLinkActionDoTask : Task
	{
		private OrgItem srcGroup;
		private List<OrgLink> links;

		public OrgLinkUnLinkActionDoTask(OrgItem srcGroup, List<OrgLink> links)
		{
			this.Name = "Move organiser items";

			this.srcGroup = srcGroup;
			this.links = links;
		}

		public override void RunImmediateActions()
		{
		}

		public override void RunQueuedActions()
		{
			if (!CheckOrg.IsOrgOK())
				return;
            
			// Batches the changes. EndRangeModification runs after the catch block, so any
			// exception the catch handles still closes the range.
			Domain.Model.LOrganise.BeginRangeModification();
			
			try
			{
				int cnt = 0;
				int total = links.Count;

				if (total > 0)
				{
					foreach (OrgLink link in links)
					{
						if (CancelPending)
							break;

						// Progress is the share of links started, so with 4 links it reports 25,
						// 50, 75 and 100.
						ReportProgress(100 * (++cnt) / total);

						// A group that already sits in the source group is only repositioned. Every
						// other link is added to the new parent and then removed from the source.
						if ((link.Item.Type == OrgType.Group) && srcGroup.Items.Contains(link.Item))
						{
							// just an internal org item restructure
							// requires an internal adjust only
							srcGroup.MoveItem(link.Item, link.Parent);

						}
						else
						{
							// manage adding destination item to parent if required

							if (!link.Parent.Items.Contains(link.Item))
							{
								link.Parent.AddItem(link.Item);

								// Now, adjust the tags for the new item - but only for inherited
								foreach (int tag in link.Parent.Tags.Keys)
								{
									// Only tags flagged true on the parent are copied to the item.
									if (link.Parent.Tags [tag])
									{
										Domain.Model.LOrganise.SetTag(link.Item, tag);
									}
								}
							}
							if (srcGroup.Items.Contains(link.Item))
							{
								srcGroup.RemoveItem(link.Item);
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				LLog.ErrorException(e.Message, e);
			}
            
			Domain.Model.LOrganise.EndRangeModification();
		}

		public override void RunCancelActions()
		{
			// Abort (tidy up) 
			FinalOrgStates.ClearFinalStates();
		}

		public override void RunProgressQueueClearedActions()
		{
			// Success
			FinalOrgStates.ClearFinalStates();
		}
	}
}
