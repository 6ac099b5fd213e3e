/*
 * A story asset that holds passages, folders, an optional base story and unsaved alphabetical
 * lookup lists. The static settings property loads the shared Settings asset from Resources on
 * first use, and active reads and writes that asset's activeStory. Find locates passages by title,
 * by slash-separated folder path, or by id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fleece
{
	[CreateAssetMenu (fileName = "New Story", menuName = "Fleece/Story", order = 1)]
	public class Story : ScriptableObject
	{
		[HideInInspector]
		public Story _baseStory;
		[System.NonSerialized]
		static Settings _settings;
		public TextAsset json;
		public TextAsset csv;

		public Story baseStory
		{
			get
			{
				return _baseStory;
			}
			set
			{
				// Refuses the story itself, or a story whose base is already this one, and leaves
				// the current base unchanged.
				if (value == this)
				{
					Debug.Log ("Please don't set a Story's Base Story story to be itself.");
					return;
				}
				else if (value != null && value.baseStory == this)
				{
					Debug.Log ("This will make your computer catch fire.");
					return;
				}
				_baseStory = value;
			}
		}

		public List<Passage> passages;
		public List<Folder> folders;
		[System.NonSerialized]
		public List<string> alphaPassages;
		[System.NonSerialized]
		public List<string> alphaFullPassages;
		[System.NonSerialized]
		public List<int> alphaFullPassageIds;
		[System.NonSerialized]
		public List<int> alphaFolderIds;
		[System.NonSerialized]
		public List<string> alphaFolders;

		public static Settings settings
		{
			get
			{
				if (_settings == null)
				{
					// The as cast gives null if the resource is missing or is not Settings, and a
					// null result is retried on the next read.
					_settings = Resources.Load("Fleece/FleeceSettings") as Settings;
				}
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}
		public static Story active
		{
			get
			{
				return settings.activeStory;
			}
			set
			{
				settings.activeStory = value;
			}
		}

		string[] s;
		public Passage Find(string name)
		{
			s = name.Split('/');
			// Paths are walked from folders[0], rebuilding each folder and skipping empty
			// segments; "Intro/Start" looks up Start in subfolder Intro, "/Start" searches the
			// root folder, and a missing folder gives null. A plain name matches the first exact
			// title anywhere in the story.
			if (s.Length > 1)
			{
				Folder current = folders[0];
				for (int i = 0; i < s.Length; i++)
				{
					current.Rebuild(this);
					if (i == s.Length - 1)
					{
						return current.Find(s[i]);
					}
					else
					{
						if (s[i].Length > 0)
						{
							current = current.FindFolder(s[i]);
							if (current == null)
								break;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < passages.Count; i++)
				{
					if (passages[i].title == name)
						return passages[i];
				}
			}
			return null;
		}


		public Passage Find (int id)
		{
			for (int i = 0; i < passages.Count; i++)
			{
				if (passages[i].id == id)
					return passages[i];
			}
			return null;
		}

		public Folder FindFolder (int id)
		{
			for (int i = 0; i < folders.Count; i++)
			{
				if (folders[i].id == id)
					return folders[i];
			}
			return null;
		}

		int _maxLinks;
		public int maxLinks
		{
			get
			{
				// Recomputed on every read, and 0 when there are no passages.
				_maxLinks = 0;
				for (int i = 0; i < passages.Count; i++)
				{
					_maxLinks = Mathf.Max(_maxLinks, passages[i].links.Count);
				}
				return _maxLinks;
			}
		}

		public Story()
		{
			passages = new List<Passage>();
			// Seeds the root folder that Find and Settings.activeFolder take as folders[0].
			folders = new List<Folder>()
			{
				new Folder(" ", 0, -1)
			};
			alphaPassages = new List<string>();
			alphaFullPassages = new List<string>();
			alphaFullPassageIds = new List<int>();
			alphaFolderIds = new List<int>();
			alphaFolders = new List<string>();
		}
	}
}
