using System;
using System.Collections.Generic;

namespace Fleece
{
	[Serializable]
	public class Folder
	{
		public string name;
		public int id;
		/// <summary>
		/// Id of the folder this one sits in; the root has -1.
		/// </summary>
		public int folderId;
		[NonSerialized]
		public List<Passage> passages;
		[NonSerialized]
		public List<Folder> folders;

		public Folder(string name, int id, int folderId)
		{
			this.name = name;
			this.id = id;
			this.folderId = folderId;
		}

		/// <summary>
		/// Refreshes the child lists from the story: its passages and folders that sit in this one.
		/// </summary>
		public void Rebuild(Story story)
		{
			passages = story.passages.FindAll(p => p.folderId == id);
			folders = story.folders.FindAll(f => f.folderId == id);
		}

		public Passage Find(string title)
		{
			return passages.Find(p => p.title == title);
		}

		public Folder FindFolder(string name)
		{
			return folders.Find(f => f.name == name);
		}
	}
}
