using System.IO;
using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="FileSystemWatcher.Renamed"/> event pattern.
	/// </summary>	
	class WatcherRenamedManager : WeakEventManagerBase<WatcherRenamedManager, FileSystemWatcher>
	{
		/// <summary>
		/// The watcher raises Renamed on a thread-pool thread, so listeners are called off the UI
		/// thread.
		/// </summary>
		protected override void StartListening(FileSystemWatcher source)
		{
			source.Renamed += new RenamedEventHandler(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes when no listeners remain; the watcher itself is not stopped or disposed
		/// here.
		/// </summary>
		protected override void StopListening(FileSystemWatcher source)
		{
			source.Renamed -= new RenamedEventHandler(this.DeliverEvent);
		}
	}
	/// <summary>
	/// This class implements the <see cref="FileSystemWatcher.Deleted"/> event pattern.
	/// </summary>
	class WatcherDeletedManager : WeakEventManagerBase<WatcherDeletedManager, FileSystemWatcher>
	{
		/// <summary>
		/// Deleted, like Created, uses FileSystemEventHandler; Renamed has its own handler type
		/// with the old and new names.
		/// </summary>
		protected override void StartListening(FileSystemWatcher source)
		{
			source.Deleted += new FileSystemEventHandler(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes when no listeners remain; the watcher itself is not stopped or disposed
		/// here.
		/// </summary>
		protected override void StopListening(FileSystemWatcher source)
		{
			source.Deleted -= new FileSystemEventHandler(this.DeliverEvent);
		}
	}
/// <summary>
	/// This class implements the <see cref="FileSystemWatcher.Created"/> event pattern.
	/// </summary>
	class WatcherCreatedManager : WeakEventManagerBase<WatcherCreatedManager, FileSystemWatcher>
	{
		/// <summary>
		/// Raised on a thread-pool thread; listeners that touch WPF objects must marshal to the
		/// dispatcher.
		/// </summary>
		protected override void StartListening(FileSystemWatcher source)
		{
			source.Created += new FileSystemEventHandler(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes when no listeners remain; the watcher itself is not stopped or disposed
		/// here.
		/// </summary>
		protected override void StopListening(FileSystemWatcher source)
		{
			source.Created -= new FileSystemEventHandler(this.DeliverEvent);
		}
	}
}
