/*
 * Hooks the static FolderVM.SelectTreeFolder event and passes each raise to DeliverEvent. The
 * source argument is never read, so every StaticSource ties to the same event.
 */
using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="SelectTreeFolder"/> event pattern.
	/// </summary>
	
	class SelectTreeFolderManager : WeakEventManagerBase<SelectTreeFolderManager, StaticSource>
	{
		protected override void StartListening(StaticSource source)
		{
			FolderVM.SelectTreeFolder += new SelectTreeFolder(this.DeliverEvent);
		}

		protected override void StopListening(StaticSource source)
		{
			FolderVM.SelectTreeFolder -= new SelectTreeFolder(this.DeliverEvent);
		}
	}
	
}
