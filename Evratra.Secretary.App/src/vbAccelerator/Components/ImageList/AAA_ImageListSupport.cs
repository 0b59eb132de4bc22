/*
 * Enumerations for shell icon states, system image list sizes and image list draw states.
 */
using System;
using Evratra.Secretary.BlackBox;
using System.Windows.Forms;
using Image = System.Drawing.Image;
using Bitmap = System.Drawing.Bitmap;

namespace vbAccelerator.Components.ImageList
{
	#region Constants

	/// <summary>
	/// A Flags enum, so values combine with bitwise OR; for example ShellIconStateSelected |
	/// ShellIconStateOpen is 0x10002.
	/// </summary>
	[Flags()]
	public enum ShellIconStateConstants
	{
		ShellIconStateNormal = 0x0,
		ShellIconStateLinkOverlay = 0x8000,
		ShellIconStateSelected = 0x10000,
		ShellIconStateOpen = 0x2,
		ShellIconAddOverlays = 0x20,
	}
    
	public enum SysImageListSize
	{
		largeIcons = 0,
		smallIcons = 1,
		extraLargeIcons = 2,
		jumbo = 4
	}

	[Flags()]
	public enum ImageListDrawStateConstants
	{
		ILS_NORMAL = 0,
		ILS_GLOW = 1
			,
		ILS_SHADOW = 2
			,
		ILS_SATURATE = 4
			,
		ILS_ALPHA = 8
	}

	#endregion
}
