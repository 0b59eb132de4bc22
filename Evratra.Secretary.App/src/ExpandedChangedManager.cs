/*
 * Hooks and unhooks the ExpandedChanged event of one ITreeItem, passing each raise to the manager
 * base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="ExpandedChanged"/> event pattern.
	/// </summary>
	class ExpandedChangedManager : WeakEventManagerBase<ExpandedChangedManager, ITreeItem>
	{
		protected override void StartListening(ITreeItem source)
		{
			source.ExpandedChanged += new ExpandedChanged(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the handler
		/// added above.
		/// </summary>
		protected override void StopListening(ITreeItem source)
		{
			source.ExpandedChanged -= new ExpandedChanged(this.DeliverEvent);
		}
	}
}
