using System;
using UnityEngine;

namespace Fleece
{
	/// <summary>
	/// Keeps the story's variables, the game's locks and dialogue nodes, and the pronouns; it is the
	/// parser that the Fleece settings use.
	/// </summary>
	[CreateAssetMenu (fileName = "Default Parser", menuName = "Fleece/Default Parser", order = 1)]
	public class DefaultParser : Parser
	{
		[Serializable]
		public class IntData
		{
			public string name;
			public int data;
		}

		[Serializable]
		public class BoolData
		{
			public string name;
			public bool data;
		}

		[Serializable]
		public class NodeData
		{
			public string Name;
			/// <summary>
			/// Name of the passage the dialogue starts at.
			/// </summary>
			public string FirstNodeName;
			public bool IsUnlocked;
		}

		public enum Gender { Male, Female }

		public IntData[] ints;
		public BoolData[] bools;
		public BoolData[] LockedDialogues;
		public IntData[] LockedStats;
		public NodeData[] DialogueNodes;
		public int MySaveSlot;
		public string CurrentDialogueTree;
		public Gender yourGender;
		public Gender theirGender;

		/// <summary>
		/// The value of the named variable as text, "5" or "True"; negate flips a bool and negates an
		/// int. An unknown name gives an empty string.
		/// </summary>
		public override string StringValue(string arg0, bool negate)
		{
			if (arg0 == "yourGender")
				return yourGender.ToString();
			if (arg0 == "theirGender")
				return theirGender.ToString();
			IntData i = Array.Find(ints, x => x.name == arg0);
			if (i != null)
				return (negate ? -i.data : i.data).ToString();
			BoolData b = Array.Find(bools, x => x.name == arg0);
			if (b != null)
				return (b.data != negate).ToString();
			return string.Empty;
		}

		public override bool Evaluate(string arg0, bool negateArg0, Operator op, string arg1, bool negateArg1, bool arg1isVariable)
		{
			string left = StringValue(arg0, negateArg0);
			string right = arg1isVariable ? StringValue(arg1, negateArg1) : arg1;
			int l, r;
			bool lb, rb;
			bool numbers = int.TryParse(left, out l) & int.TryParse(right, out r);
			bool flags = bool.TryParse(left, out lb) & bool.TryParse(right, out rb);
			switch (op)
			{
				case Operator.Equal:
					return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
				case Operator.NotEqual:
					return !string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
				case Operator.Less:
					return numbers && l < r;
				case Operator.Greater:
					return numbers && l > r;
				case Operator.LEqual:
					return numbers && l <= r;
				case Operator.GEqual:
					return numbers && l >= r;
				case Operator.And:
					return flags && lb && rb;
				case Operator.Or:
					return flags && (lb || rb);
				default:
					return false;
			}
		}

		/// <summary>
		/// With To, stores the literal, or the other variable's value, into the named int or bool.
		/// </summary>
		public override void SetValue(string arg0, Operator op, string arg1, bool negateArg1, bool arg1isVariable)
		{
			if (op != Operator.To)
				return;
			string value = arg1isVariable ? StringValue(arg1, negateArg1) : arg1;
			IntData i = Array.Find(ints, x => x.name == arg0);
			BoolData b = Array.Find(bools, x => x.name == arg0);
			int n;
			bool flag;
			if (i != null && int.TryParse(value, out n))
				i.data = n;
			else if (i == null && b != null && bool.TryParse(value, out flag))
				b.data = flag;
		}
	}
}
