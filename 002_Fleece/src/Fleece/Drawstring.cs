using System;

namespace Fleece
{
	/// <summary>
	/// Plays a passage line by line, parsing each line as it is shown, and gives the game the first
	/// chance to run each command.
	/// </summary>
	public class Drawstring
	{
		private const string END_OF_PASSAGE = "[ENDOFPASSAGE]";

		public Passage passage;
		/// <summary>
		/// The passage text not yet shown; Parser.Parse takes the next line from it into text.
		/// </summary>
		public string leftover = string.Empty;
		public string text = string.Empty;
		public int lineEnd;
		/// <summary>
		/// Inserted by the pcName command; while empty the command's own argument is the name.
		/// </summary>
		public string pcName = string.Empty;
		public event Func<string, string[], Parser, Passage, bool> RunCommandEvent;
		private bool endShown;

		/// <summary>
		/// Marks the passage visited and returns its first line.
		/// </summary>
		public string Begin(Passage passage)
		{
			this.passage = passage;
			Story.settings.visited.MarkVisited(passage);
			leftover = passage.text;
			endShown = false;
			return Continue();
		}

		/// <summary>
		/// The next line; once the lines are used up "[ENDOFPASSAGE]" once, and after that the first
		/// line of the passage that the first link leads to, or an empty string with no link.
		/// </summary>
		public string Continue()
		{
			Story.settings.parser.Parse(this, true, passage);
			if (text.Length > 0)
			{
				return text;
			}
			if (!endShown)
			{
				endShown = true;
				return END_OF_PASSAGE;
			}
			return passage.links.Count > 0 ? MakeChoice(0) : string.Empty;
		}

		/// <summary>
		/// The name of each link, parsed without executing, in link order.
		/// </summary>
		public string[] GetChoices()
		{
			string[] choices = new string[passage.links.Count];
			for (int i = 0; i < choices.Length; i++)
			{
				choices[i] = Story.settings.parser.Parse(passage.links[i].name, false, passage, true);
			}
			return choices;
		}

		public string MakeChoice(int i)
		{
			return Begin(Story.active.Find(passage.links[i].passageId));
		}

		/// <summary>
		/// Handles pcName itself and hands any other command to RunCommandEvent; false when nothing
		/// handled it.
		/// </summary>
		public bool RunCommand(string command, string[] args, Parser parser, Passage passage)
		{
			if (command == "pcName")
			{
				parser.commandInsertString = string.IsNullOrEmpty(pcName) ? args[args.Length - 1] : pcName;
				return true;
			}
			return RunCommandEvent != null && RunCommandEvent(command, args, parser, passage);
		}
	}
}
