/*
 * Hooks and unhooks the ExpandableChanged event of one ITreeItem, passing each raise to the
 * manager base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="ExpandableChanged"/> event pattern.
	/// </summary>
	class ExpandableChangedManager : WeakEventManagerBase<ExpandableChangedManager, ITreeItem>
	{
		protected override void StartListening(ITreeItem source)
		{
			source.ExpandableChanged += new ExpandableChanged(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the handler
		/// added above.
		/// </summary>
		protected override void StopListening(ITreeItem source)
		{
			source.ExpandableChanged -= new ExpandableChanged(this.DeliverEvent);
		}
	}
}
