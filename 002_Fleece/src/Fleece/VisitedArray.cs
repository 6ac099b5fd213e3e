/*
 * Tracks visited passages as a list of ids in an asset. MarkVisited adds each id once, and
 * HasVisited checks by passage, by id or by name, resolving names, including folder paths, through
 * Story.active.Find.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fleece
{
	[CreateAssetMenu (fileName = "Visited Array", menuName = "Fleece/Visited Array", order = 1)]
	public class VisitedArray: ScriptableObject
	{
		public List<int> ids = new List<int>();
		public void Reset()
		{
			ids.Clear();
		}

		public void MarkVisited(Passage passage)
		{
			if (passage != null)
			{
				if (!ids.Contains (passage.id))
				{
					ids.Add(passage.id);
				}
			}
			else
			{
				Debug.Log ("Trying to mark a null passage as visited.");
			}
		}

		public bool HasVisited(Passage passage)
		{
			return ids.Contains(passage.id);
		}
		
		public bool HasVisited(int passageId)
		{
			return ids.Contains(passageId);
		}
			
		Passage tempPassage;
		public bool HasVisited(string passageName)
		{
			// Names that do not resolve are logged and count as unvisited.
			tempPassage = Story.active.Find (passageName);
			if (tempPassage != null)
			{
				return ids.Contains(tempPassage.id);
			}
			else
			{			
				Debug.Log ("Passage named '" + passageName + "' not found.");
				return false;
			}
		}	
	}
}
