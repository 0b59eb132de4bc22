/*
 * Static yes-or-no tests over one selected object or an array of them. They check whether items
 * are files or folders, whether they belong to an organiser group, their final organiser and tag
 * states, whether exactly one item is selected, whether all items share a parent directory, and
 * whether the task manager is busy. The array overloads apply the single-item test to each element
 * and stop at the first failure.
 */
using System;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.App;

namespace ShellExtServers
{
	class ShellPredicates
	{
		//
		// file system basic commands
		//

		public static bool IsAllFilesAndFolders(object obj)
		{
			return obj is LFile || obj is LFolder;
		}

		/// <summary>
		/// An empty array returns true, because no element fails the test.
		/// </summary>
		public static bool IsAllFilesAndFolders(object[] objs)
		{
			foreach (var obj in objs) {
				if (!(obj is LFile) && !(obj is LFolder))
					return false;
			}
			return true;
		}

		//
		// organiser commands
		//

		public static bool InOrg(object obj)
		{
			// The key comes from DataMapUtils; the && short-circuit means GetUnique is called only
			// after Exists confirms the key. The item also needs holding parents to count as in
			// the organiser.
			var key = DataMapUtils.ToData(obj);
			return OrgItem.Exists(key) && OrgItem.GetUnique(key).HasHoldingParents();
		}

		/// <summary>
		/// As with the file check, an empty array counts as all in the organiser.
		/// </summary>
		public static bool InOrg(object[] objs)
		{
			foreach (var obj in objs) {
				if (!InOrg(obj))
					return false;
			}
			return true;
		}

		public static bool IsFinalInOrg(object obj)
		{
			return FinalOrgStates.GetFinalInOrgState(obj);
		}

		public static bool IsFinalTag(object obj, int tag)
		{
			return FinalOrgStates.GetFinalTagState(obj, tag);
		}

		public static bool IsSingleItem(object[] objs)
		{
			return objs.Length == 1;
		}

		//
		// intramanager commands
		//

		public static bool IsSameDirectory(object[] objs)
		{
			// The first file or folder sets the reference parent, and each later parent is
			// compared case-insensitively with the invariant culture, so "Docs" and "docs" match.
			// Any object that is neither a file nor a folder returns false; an empty array returns
			// true.
			string parent = null;
			foreach (var obj in objs) {
				if (obj is LFile) {
					if (parent == null)
						parent = ((LFile)obj).ParentPath;
					else if(!parent.Equals(((LFile)obj).ParentPath, System.StringComparison.InvariantCultureIgnoreCase))
						return false;
				} else if (obj is LFolder) {
					if (parent == null)
						parent = ((LFolder)obj).ParentPath;
					else if (!parent.Equals(((LFolder)obj).ParentPath, System.StringComparison.InvariantCultureIgnoreCase))
						return false;
				} else {
					return false;
				}
			}
			return true;
		}

		//
		// general purpose
		//

		public static bool IsLsInProcessingState()
		{
			return TaskManager.InProcessing;
		}
	}
}
