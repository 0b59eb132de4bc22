/*
 * Hooks and unhooks CollectionChanged of an ObservableCollection<Object>, passing each raise to
 * DeliverEvent. Generic types are invariant, so only collections typed exactly as
 * ObservableCollection<object> can be a source.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="CollectionChanged"/> event pattern.
	/// </summary>
	class ObjectCollectionChangedManager : WeakEventManagerBase<ObjectCollectionChangedManager, ObservableCollection<Object>>
	{
		protected override void StartListening(ObservableCollection<Object> source)
		{
			source.CollectionChanged += new NotifyCollectionChangedEventHandler(this.DeliverEvent);
		}

		/// <summary>
		/// The equal delegate lets -= remove the handler that StartListening added.
		/// </summary>
		protected override void StopListening(ObservableCollection<Object> source)
		{
			source.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.DeliverEvent);
		}
	}
	
}
