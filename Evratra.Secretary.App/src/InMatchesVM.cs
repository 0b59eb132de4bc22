/*
 * Static set of objects currently in the search matches list. The static constructor, run on first
 * use of the class, subscribes to the search model's match events so that adding, removing or
 * clearing phrases empties the set.
 */
using System.Collections.Generic;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// An object in Search Matches list.
	/// </summary>
	internal static class InMatchesVM
	{
		/// <summary>
		/// AddInMatches does not check for duplicates, so one object can be held twice;
		/// RemoveInMatches then drops only the first copy.
		/// </summary>
		private static List<object> inMatches = new List<object>();//OrgItems and UView's

		//Constructor
		static InMatchesVM ()
		{
			Domain.Model.LSearch.Matches.PhraseAdded += new PhraseAdded(Matches_PhraseAddedOrRemoved);
			Domain.Model.LSearch.Matches.PhraseRemoved += new PhraseRemoved(Matches_PhraseAddedOrRemoved);
			Domain.Model.LSearch.Matches.PhrasesCleared += new PhrasesCleared(Matches_PhrasesCleared);
		}

		private static void Matches_PhrasesCleared(object sender, SearchPhraseCriteriasEventArgs args)
		{
			Clear();
		}
		
		private static void Matches_PhraseAddedOrRemoved(object sender, SearchPhraseCriteriaEventArgs args)
		{
			Clear();
		}
		
		public static void Clear()
		{
			inMatches.Clear();
		}
		
		public static void AddInMatches(object o)
		{
            inMatches.Add(o);
		}
		
		public static void RemoveInMatches(object o)
		{
			if (inMatches.Contains(o)){
				inMatches.Remove(o);
			}
		}
		
		public static bool IsInMatches(object o)
		{
			return inMatches.Contains(o);		
		}
		
	}
}
