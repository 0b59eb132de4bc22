using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="ClipboardChanged"/> event pattern.
	/// </summary>
	
	class ClipboardChangedManager : WeakEventManagerBase<ClipboardChangedManager, DomainModel>
	{
		/// <summary>
		/// Subscribes once per domain model, so views hear clipboard changes without the model
		/// keeping them alive.
		/// </summary>
		protected override void StartListening(DomainModel source)
		{
			source.ClipboardChanged += new ClipboardChanged(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes the matching delegate when no listeners for this model remain.
		/// </summary>
		protected override void StopListening(DomainModel source)
		{
			source.ClipboardChanged -= new ClipboardChanged(this.DeliverEvent);
		}
	}
	
}
