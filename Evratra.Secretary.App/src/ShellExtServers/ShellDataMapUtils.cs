/*
 * Maps shell paths to the domain's LFile or LFolder objects according to what exists on disk.
 */
using System;
using System.IO;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.IndexingService;

namespace ShellExtServers
{
	class ShellDataMapUtils
	{
		public static object[] PathsToDomainObjects(String[] paths)
		{
			// The result has one slot per path, in input order; a path that is neither an existing
			// file nor an existing folder leaves null in its slot.
			object[] pObjects = new object[paths.Length];
			for(int i=0; i< paths.Length; i++)
			{
				pObjects[i] = PathToDomainObject(paths[i]);
			}
			return pObjects;
		}

		public static object PathToDomainObject(String path)
		{
			if (File.Exists(path)) return new Evratra.Secretary.Common.LFile(path);
			if (Directory.Exists(path)) return new Evratra.Secretary.Common.LFolder(path);
			return null;
		}
	}
}
