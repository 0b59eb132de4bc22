/*
 * Keeps one application-wide business model, reached through a static field and built from a data
 * path. Building it creates the search engine, the organiser and the monitor service access from
 * that path, then subscribes to clipboard changes. The model records the document and collection
 * currently being tracked, sending folders to the collection slot, and raises change events when
 * they are set. Its Do methods let any part of the application raise model events, each only when
 * a handler is attached.
 */
using System.Collections.Generic;
using Evratra.Secretary.Common;
using Evratra.Secretary.BlackBox;
using System;
using Evratra.Secretary.Search;
using Evratra.Secretary.Organise;
using Evratra.Secretary.EvratraMonitor.Service;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// Application wide access to the domain model.
	/// </summary>
	public static class Domain
	{
		/// <summary>
		/// Null until assigned. Code such as Domain.Model.LOrganise dereferences it directly, so it
		/// must be set before any of that code runs.
		/// </summary>
		public static DomainModel Model;
	}

	/// <summary>
	/// Domain - our business logic state model.
	/// </summary>
	public class DomainModel
	{
		StaticSource staticSource = StaticSource.Source;

		object trackedDocument;
		object trackedCollection;

		EvratraSearch search = null;
		EvratraOrganiser organiser = null;
		MonitorServiceAccess monitor = null;

		/// <summary>
		/// DataPath is assigned before Initialize because Initialize reads it to locate the search
		/// data and the organiser database.
		/// </summary>
		public DomainModel(string datapath)
		{
			LLog.Trace("Create Domain Model");

			DataPath = datapath;

			Initialize();
		}

		void Initialize()
		{
			trackedDocument = null;

			LLog.Trace("Create Evratra Search");
			search = new EvratraSearch(DataPath);

			LLog.Trace("Create Evratra Organiser");
			organiser = new EvratraOrganiser();
			// Plain string concatenation adds no separator, so the data path must end with one:
			// "data\" gives "data\OrgDB", while "data" would give "dataOrgDB".
			organiser.Initialize(DataPath + @"OrgDB");

			LLog.Trace("Create Evratra Service Access");
			monitor = new MonitorServiceAccess();

			LLog.Trace("Setup Clipboard");
			// LClipboard's event is static, so it keeps a reference to this model for as long as
			// the handler stays attached.
			LClipboard.ClipboardChanged += LClipboard_ClipboardChanged;			
		}

        public object TrackedDocument
        {
            get { return trackedDocument; }
            set
            {
				// A folder never reaches trackedDocument and does not raise
				// TrackedDocumentChanged; the previously tracked document stays in place and only
				// the collection changes.
				if (value is LFolder) {
					// track folders as collections
					TrackedCollection = value;
				} else {
					trackedDocument = value;
					if (TrackedDocumentChanged != null)
						TrackedDocumentChanged(this, new TrackedDocumentEventArgs(value));
				}
            }
        }

		public object TrackedCollection
		{
			get { return trackedCollection; }
			set
			{
				// Raises the event on every assignment, including null or a value equal to the
				// current one.
				trackedCollection = value;
				if (TrackedCollectionChanged != null)
					TrackedCollectionChanged(this, new TrackedDocumentColEventArgs(value));
			}
		}
		/// <summary>
		/// These members are plain storage: setting them raises no event.
		/// </summary>
		public object TrackedContext { get; set; }
		public List<object> TrackedContextData { get; set; }

		public List<object> IntraClipboardData { get; set; }

		public bool IsClipboardCut { get; set; }

		public string DataPath { get; set; }

		public EvratraSearch LSearch { get { return search; } }

		public EvratraOrganiser LOrganise { get { return organiser; } }

		public MonitorServiceAccess LMonitor { get { return monitor; } }

		public FloatCommonContext FloatContext { get; set; }

		public ViewPane ViewPane { get; set; }

		#region events

		public event TabChanged TabChanged;
		public event OrgAddedChanged OrgAddedChanged;
		public event TrackedDocumentChanged TrackedDocumentChanged;
		public event TrackedCollectionChanged TrackedCollectionChanged;
		public event ClipboardChanged ClipboardChanged;
		public event DocumentNewTab DocumentNewTabEvent;
		public event DocumentNewTabs DocumentNewTabsEvent;
		public event WhereEvent WhereEvent;
		public void DoWhere(object docContext)
		{
			if (WhereEvent!=null)
				WhereEvent(docContext);
		}
		public void DoTabChanged()
        {
			if (TabChanged != null)
				TabChanged(this, new EventArgs());
        }
		public void DoOrgAddedChanged()
        {
			if (OrgAddedChanged != null)
				OrgAddedChanged(this, new EventArgs());
        }
		public void DoDocumentNewTab(object document)
		{
			// Folders are dropped here to match TrackedDocument, which also keeps folders out of
			// the document slot.
			if (document is LFolder)
				return;

			if (DocumentNewTabEvent != null)
				DocumentNewTabEvent(document);
		}
		public void DoDocumentNewTabs(List<object> documents, List<object> trackedContexts)
		{
			// Both lists are handed to subscribers as they are, so changes a subscriber makes to
			// them are visible to the caller.
			if (DocumentNewTabsEvent != null)
				DocumentNewTabsEvent(documents, trackedContexts);
		}
		public void DoClipboardChanged()
		{
			if (ClipboardChanged != null)
				ClipboardChanged(this, new EventArgs());
		}
		#endregion

		#region LClipboard implementation

		void LClipboard_ClipboardChanged()
		{
			// An exception from any subscriber is logged instead of escaping into LClipboard's
			// notification. Because a multicast delegate stops at the first throwing handler,
			// subscribers after it miss that change.
			try
			{
				DoClipboardChanged();
			}
			catch (Exception e)
			{
				LLog.ErrorException(e.Message, e);
			}
		}

		#endregion
	}

	#region domain event delegates

	public delegate void TabChanged(object sender, EventArgs args);
	public delegate void OrgAddedChanged(object sender, EventArgs args);
	public delegate void TrackedDocumentChanged(object sender, TrackedDocumentEventArgs args);
	public delegate void TrackedCollectionChanged(object sender, TrackedDocumentColEventArgs args);
	public delegate void ClipboardChanged(object sender, EventArgs args);
	public delegate void DocumentNewTab(object document);
	public delegate void DocumentNewTabs(List<object> documents, List<object> contexts);
	public delegate void WhereEvent(object docContext);

	#endregion

	#region event specific arguments

	/// <summary>
	/// Document holds whatever was assigned to TrackedDocument, including null.
	/// </summary>
	public class TrackedDocumentEventArgs : EventArgs
	{
		public TrackedDocumentEventArgs(object document)
		{
			Document = document;
		}
		public object Document { get; set; }
	}

	/// <summary>
	/// DocumentCol holds whatever was assigned to TrackedCollection, including folders that were
	/// routed there from TrackedDocument.
	/// </summary>
	public class TrackedDocumentColEventArgs : EventArgs
	{
		public TrackedDocumentColEventArgs(object documentCol)
		{
			DocumentCol = documentCol;
		}
		public object DocumentCol { get; set; }
	}
	#endregion
}
