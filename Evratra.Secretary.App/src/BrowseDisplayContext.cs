/*
 * Serializable browse-mode display context that holds a file path and its folder path.
 */
using System;

namespace Evratra.Secretary.App
{
	// serializable
	[Serializable]
	internal class BrowseDisplayContext: IDataDisplayContext
	{
		//Constructor
		public BrowseDisplayContext(string path, string folderPath)
		{
			Path = path;
			FolderPath = folderPath;
		}
		
		//
		// Public properties
		//
		public string Path
		{
			get;
			set;
		}
		
		public string FolderPath
		{
			get;
			set;			
		}
		
		public object Display
		{
			get 
			{
				// Path is not shown; a null FolderPath formats as "Browse - " with nothing after
				// it.
				return string.Format("Browse - {0}", FolderPath);
			}
		}
	}
	
}
