using System;
using UnityEngine;

namespace Fleece
{
	[Serializable]
	public class Link
	{
		/// <summary>
		/// The text of the choice.
		/// </summary>
		public string name;
		/// <summary>
		/// Id of the passage this link leads to.
		/// </summary>
		public int passageId;
		[NonSerialized]
		public Rect rect;

		public Link(string name, int id)
		{
			this.name = name;
			this.passageId = id;
		}

		public Link(Link otherLink)
		{
			this.name = otherLink.name;
			this.passageId = otherLink.passageId;
		}

		/// <summary>
		/// The passage's links are stacked down to the bottom of its box in order, each
		/// Settings.linkSize high, scaled and panned as the passage's own rect.
		/// </summary>
		public void SetRects(float zoom, Vector2 passageSize, Vector2 pan, Vector2 position, int index, int count)
		{
			float top = position.y + passageSize.y - (count - index) * Story.settings.linkSize.y;
			rect.Set(position.x * zoom + pan.x, top * zoom + pan.y, passageSize.x * zoom, Story.settings.linkSize.y * zoom);
		}
	}
}
