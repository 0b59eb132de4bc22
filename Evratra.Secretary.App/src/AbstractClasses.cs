/*
 * Declares the delegate types that the application's events use, plus one interface for data that
 * can supply something to display. Events about panes, clipboards, drives, organiser groups, tree
 * folders, function tips, progress and task cancellation each get their own signature, so
 * subscribers of one kind cannot be attached to another. Nothing here holds state or runs logic.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System;

namespace Evratra.Secretary.App
{
	/****************************** STATIC SOURCE PROPERTIES ***********************************/

	/// <summary>
	/// Properties from anywhere in the application
	/// </summary>
	public delegate void StaticPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e); 
	
	
	/// <summary>
	/// Static document changed delegate
	/// </summary>
	internal delegate void StaticDocChangedEventHandler(DocDataVM docDataVM);

	/****************************** END STATIC SOURCE PROPERTIES ***********************************/

	internal delegate void ADelegate();
	/// <summary>
	/// These three pane delegates carry only the pane whose state changed, so a handler must read
	/// anything else it needs from that pane.
	/// </summary>
	public delegate void Activated(Pane pane);
	public delegate void Focused(Pane pane);
	public delegate void Greened(Pane pane);
	public delegate void CancelAllTasks();
	public delegate void ClipboardChangedEvent();
	public delegate void WindowsClipboardChanged();
	public delegate void ColumnsSet();
	public delegate void DiskEvent();
	/// <summary>
	/// Unlike most of the parameterless delegates here, this one and the four below follow the
	/// sender plus event-arguments pattern, with a dedicated arguments class for each.
	/// </summary>
	public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
	public delegate void ExpandOrgGroup(object sender, ExpandOrgGroupEventArgs args);
	public delegate void ExpandTreeFolder(object sender, ExpandTreeFolderEventArgs args);
	public delegate void SelectOrgGroup(object sender, SelectOrgGroupEventArgs args);
	public delegate void SelectTreeFolder(object sender, SelectTreeFolderEventArgs args);
	public delegate void FunctionTipClosed();
	internal delegate void FunctionTipTriggered();
	public delegate void UpdateProgress(int progress);
	public delegate void UpdateProgressStatus(string progressstatus);
	public delegate void UpdateProgressText(string progresstext);
	/// <summary>
	/// Has the shape of a Win32 window procedure: window handle, message, and two message
	/// parameters, all passed as IntPtr, returning an int result.
	/// </summary>
	public delegate int WindowProcDelegate(IntPtr hw, IntPtr uMsg, IntPtr wParam, IntPtr lParam);

	/// <summary>
	/// Data that can provide an object for display
	/// </summary>
	public interface IDataDisplayContext
	{
		/// <summary>
		/// Typed as object, so each consumer decides how to render whatever the implementer
		/// returns.
		/// </summary>
		object Display { get; }
	}
}
