/*
 * Hooks and unhooks the EnabledChanged event of one ITreeItem, passing each raise to the manager
 * base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="EnabledChanged"/> event pattern.
	/// </summary>
	class EnabledChangedManager : WeakEventManagerBase<EnabledChangedManager, ITreeItem>
	{
		protected override void StartListening(ITreeItem source)
		{
			source.EnabledChanged += new EnabledChanged(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the handler
		/// added above.
		/// </summary>
		protected override void StopListening(ITreeItem source)
		{
			source.EnabledChanged -= new EnabledChanged(this.DeliverEvent);
		}
	}
}
