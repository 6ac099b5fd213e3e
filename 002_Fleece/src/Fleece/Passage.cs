/*
 * Holds one story passage for Unity serialization: its text, notes, editor position, folder,
 * links, color index and the flags for imported passages. The color, parsed text and editor text
 * views are computed from Story.settings on each read. fullName and rect are not serialized;
 * SetFullName and UpdateRect rebuild them. The copy constructors make either an imported copy that
 * keeps the id or a duplicate with a new id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Fleece
{
	[Serializable]
	public class Passage
	{
		public bool imported;
		public bool overridePosition;
		public bool overrideName;
		public bool overrideText;
		public bool overrideNotes;
		public bool overrideLinks;
		public bool overrideColor;
		/// <summary>
		/// True only for imported passages with at least one of the position, name, text, links or
		/// color overrides set.
		/// </summary>
		public bool hasOverrides
		{
			get
			{
				return imported && (overridePosition || overrideName || overrideText || overrideLinks || overrideColor);
			}
		}
		public string name;
		[NonSerialized]
		public string fullName;
		public int id;
		public int folderId;
		[TextArea(3, 10)]
		[FormerlySerializedAs("_text")]
		public string text = "";
		public string notes = string.Empty;
		public Vector2 position;
		[NonSerialized]
		public Rect rect;
		public List<Link> links = new List<Link>();
		public int colorIndex;

		public string title
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}
		/// <summary>
		/// Prepends each ancestor folder's name while that folder has a parent id of zero or more.
		/// So, with a folder "Act1" directly under a root whose parent id is -1, passage "End" gets
		/// "Act1/End", and the root's name is never added.
		/// </summary>
		public void SetFullName(Story story)
		{
			fullName = name;
			Folder curFold = story.FindFolder(folderId);
			while (curFold != null && curFold.folderId > -1)
			{
				fullName = curFold.name + "/" + fullName;
				curFold = story.FindFolder(curFold.folderId);
			}
		}
		/// <summary>
		/// The rect is the position and size scaled by zoom and shifted by pan; each link also gets
		/// its index and the link count, along with zoom, pan, position and the configured passage
		/// size.
		/// </summary>
		public void UpdateRect(Vector2 size, float zoom, Vector2 pan)
		{
			rect.Set(position.x * zoom + pan.x, position.y * zoom + pan.y, size.x * zoom, size.y * zoom);
			for (int i = 0; i < links.Count; i++)
			{
				links[i].SetRects(zoom, Story.settings.passageSize, pan, position, i, links.Count);
			}
		}
		private Color tmpColor;
		/// <summary>
		/// The color index wraps modulo the palette length, and imported passages with none of the
		/// checked overrides are faded by multiplying alpha.
		/// </summary>
		public Color color
		{
			get
			{
				tmpColor = Story.settings.passageColors[colorIndex % Story.settings.passageColors.Length];
				if (imported && !overridePosition && !overrideName && !overrideText && !overrideLinks && !overrideColor)
				{
					tmpColor.a *= Story.settings.importedPassageOpacityMulti;
				}
				return tmpColor;
			}
		}
		/// <summary>
		/// Parses without executing and starts a fresh embedding chain, giving a placeholder when
		/// there is no parser or no text.
		/// </summary>
		public string parsedText
		{
			get
			{
				if (Story.settings.parser != null && text != null)
				{
					return Story.settings.parser.Parse(text, false, this, true);
				}
				else
				{
					return "[NO DEFINED PARSER]";
				}
			}
		}

		/// <summary>
		/// Shows a ⏎ before each newline and strips that pair again on set, so a ⏎ not followed by
		/// a newline is kept as typed.
		/// </summary>
		internal string editorRawText
		{
			get
			{
				if (Story.settings.showLineBreaksInRawText)
				{
					return text.Replace("\n", "⏎\n");
				}
				return text;
			}
			set
			{
				if (Story.settings.showLineBreaksInRawText)
				{
					text = value.Replace("⏎\n", "\n");

				}
				else
				{
					text = value;
				}
			}
		}
		internal string editorParsedText
		{
			get
			{
				if (Story.settings.showLineBreaksInParsedText)
				{
					return parsedText.Replace("\n", "⏎\n");
				}
				else
				{
					return parsedText;
				}
			}
		}

		/// <summary>
		/// parentFolder must not be null, since its id is read.
		/// </summary>
		public Passage(string title, Vector2 position, int id, Folder parentFolder)
		{
			this.title = title;
			this.position = position;
			this.id = id;
			this.folderId = parentFolder.id;
		}

		/// <summary>
		/// Marks the copy imported and keeps the id; links are rebuilt through Link's copy
		/// constructor, while notes and override flags are not copied.
		/// </summary>
		public Passage(Passage otherPassage)
		{
			this.imported = true;
			this.position = otherPassage.position;
			this.name = otherPassage.name;
			this.text = otherPassage.text;
			this.id = otherPassage.id;
			this.folderId = otherPassage.folderId;
			for (int i = 0; i < otherPassage.links.Count; i++)
			{
				this.links.Add(new Link(otherPassage.links[i]));
			}
			this.colorIndex = otherPassage.colorIndex;
		}
		/// <summary>
		/// Places the duplicate 50 units down and right of the source, with the new id and not
		/// marked imported.
		/// </summary>
		public Passage(Passage otherPassage, int newId)
		{
			this.position = otherPassage.position + Vector2.one * 50;
			this.name = otherPassage.name;
			this.text = otherPassage.text;
			this.id = newId;
			this.folderId = otherPassage.folderId;
			for (int i = 0; i < otherPassage.links.Count; i++)
			{
				this.links.Add(new Link(otherPassage.links[i]));
			}
			this.colorIndex = otherPassage.colorIndex;
		}

		public void CreateLink(string name, int id)
		{
			links.Add(new Link(name, id));
		}
		public void RemoveLink(int i)
		{
			links.RemoveAt(i);
		}
	}

}
