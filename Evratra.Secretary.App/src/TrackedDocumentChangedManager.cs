/*
 * Hooks and unhooks the TrackedDocumentChanged event of a DomainModel, passing each raise to the
 * manager base's DeliverEvent.
 */
using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="TrackedDocumentChanged"/> event pattern.
	/// </summary>
	
	class TrackedDocumentChangedManager : WeakEventManagerBase<TrackedDocumentChangedManager, DomainModel>
	{
		protected override void StartListening(DomainModel source)
		{
			source.TrackedDocumentChanged += new TrackedDocumentChanged(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the added
		/// handler.
		/// </summary>
		protected override void StopListening(DomainModel source)
		{
			source.TrackedDocumentChanged -= new TrackedDocumentChanged(this.DeliverEvent);
		}
	}
}
