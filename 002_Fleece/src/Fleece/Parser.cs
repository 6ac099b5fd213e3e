/*
 * Expands story markup in passage text in a fixed order: conditional blocks first, then inline
 * values, then passages embedded by id and then by name, then set statements, then commands. Each
 * stage finds matches with a regex from Story.settings within the span up to the current line end.
 * It removes each match and inserts the replacement text in place, then returns the shifted line
 * end so the next stage searches the right span. A stage whose regex setting is empty is skipped.
 * Storing and comparing variables is left to overrides of Evaluate, StringValue and SetValue. The
 * fields commandInsertString, debugStringValue and insertedPassages carry state between stages and
 * through nested Parse calls.
 */
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Fleece
{
    public class Parser : ScriptableObject
    {
        /// <summary>
        /// StringToOp returns Invalid for text it does not know; To is the assignment form used by
        /// set statements.
        /// </summary>
        public enum Operator { Invalid, To, Equal, NotEqual, Less, Greater, LEqual, GEqual, And, Or }
        /// <summary>
        /// Argument array for the command being handled: the pieces split out by the argument
        /// regex, followed by the whole raw argument text as the last element.
        /// </summary>
        private string[] tmpVars;
        /// <summary>
        /// Reset at the start of every ParseCommand; when the Drawstring handles a command, this is
        /// true and the virtual RunCommand is skipped for it.
        /// </summary>
        private bool ranDrawstringCommand;

        private const string INSERT_LOOP_ERROR_MESSAGE_PID = "[PASSAGE NOT INSERTED TO PREVENT LOOP]";
        private const string INSERT_MISSING_PID_ERROR_MESSAGE = "[PASSAGE ID NOT FOUND]";
        private const string INSERT_LOOP_ERROR_MESSAGE_PNAME = "[PASSAGE NOT INSERTED TO PREVENT LOOP]";
        /// <summary>
        /// The missing-name message is joined as part 1, then the unresolved name, then part 2.
        /// </summary>
        private const string INSERT_MISSING_PNAME_ERROR_MESSAGE_1 = "[PASSAGE NAMED + '";
        private const string INSERT_MISSING_PNAME_ERROR_MESSAGE_2 = "' NOT FOUND]";

        /// <summary>
        /// Symbol and word forms map to the same operator, so "is" and "==" both give Equal; any
        /// other text, including an empty string, gives Invalid.
        /// </summary>
        private static Operator StringToOp(string op)
        {
            switch (op)
            {
                case "=":
                case "to": return Operator.To;
                case "==":
                case "is": return Operator.Equal;
                case "!=": return Operator.NotEqual;
                case "<": return Operator.Less;
                case ">": return Operator.Greater;
                case "<=": return Operator.LEqual;
                case ">=": return Operator.GEqual;
                case "&&":
                case "and": return Operator.And;
                case "||":
                case "or": return Operator.Or;
                default: return Operator.Invalid;
            }
        }

        /// <summary>
        /// The base version returns false for every input, so without an override every condition
        /// takes its else branch and an inline comparison prints "False".
        /// </summary>
        public virtual bool Evaluate(string arg0, bool negateArg0, Operator op, string arg1, bool negateArg1, bool arg1isVariable)
        {
            return false;
        }
        /// <summary>
        /// The base version returns an empty string, so inline value markers are replaced by
        /// nothing unless this is overridden.
        /// </summary>
        public virtual string StringValue(string arg0, bool negate)
        {
            return string.Empty;
        }
        /// <summary>
        /// The base version ignores set statements; ParseCommand and SetVariable still strip the
        /// markup either way.
        /// </summary>
        public virtual void SetValue(string arg0, Operator op, string arg1, bool negateArg1, bool arg1isVariable)
        {
        }

        /// <summary>
        /// Handles "visited" and its negated forms by storing "True" or "False" in
        /// commandInsertString, which ParseCommand inserts where the command stood. The execute
        /// flag is not checked here. When called from ParseCommand, args has at least one element
        /// because the raw argument text is always appended, so args[0] exists.
        /// </summary>
        public virtual void RunCommand(string command, string[] args, bool appIsPlayingAndExecute, Passage passage)
        {
            switch (command)
            {
                case "visited":
                    commandInsertString = Visited(args[0]).ToString();
                    break;
                case "!visited":
                case "notvisited":
                    commandInsertString = (!Visited(args[0])).ToString();
                    break;

            }
        }
        /// <summary>
        /// The Drawstring decides whether it handled the command; a true result stops ParseCommand
        /// from also calling the virtual overload.
        /// </summary>
        public bool RunCommand(string command, string[] args, Drawstring drawString, Passage passage)
        {
            return drawString.RunCommand(command, args, this, passage);
        }

        /// <summary>
        /// Each stage gets the full current length as its line end, so the line ends the stages
        /// return are not used here. clearInsertedPassages is true for a top-level call and false
        /// for a nested insert, so the embedding chain keeps its ancestors. The current passage id,
        /// or -1 when there is none, is added before InsertPassage so that a passage embedding
        /// itself is caught as a loop.
        /// </summary>
        internal string Parse(string x, bool execute, Passage currentPassage, bool clearInsertedPassages)
        {
            ParseIf(ref x, x.Length);
            ParseVariable(ref x, x.Length);
            if (clearInsertedPassages)
            {
                insertedPassages.Clear();
            }
            if (currentPassage != null)
            {
                insertedPassages.Add(currentPassage.id);
            }
            else
            {
                insertedPassages.Add(-1);
            }
            InsertPassage(ref x, x.Length, execute);

            SetVariable(ref x, x.Length, execute);
            ParseCommand(ref x, x.Length, execute, null, currentPassage);
            return x;
        }
        /// <summary>
        /// Produces one output line per call. leftover holds the text not yet used, and lineEnd
        /// starts at its first newline or its end. Each stage adjusts lineEnd as it edits leftover.
        /// Then text takes the processed line and leftover drops that line and its newline. For
        /// example, leftover "A\nB" gives text "A" and leftover "B", while "A\n" leaves leftover
        /// empty. An empty result line makes the method call itself for the next line, which stops
        /// once leftover is empty.
        /// </summary>
        internal void Parse(Drawstring drawString, bool execute, Passage currentPassage)
        {
            if (drawString.leftover.Length == 0)
            {
                drawString.text = string.Empty;
                return;
            }
            drawString.lineEnd = drawString.leftover.IndexOf('\n');
            if (drawString.lineEnd < 0)
            {
                drawString.lineEnd = drawString.leftover.Length;
            }
            drawString.lineEnd = ParseIf(ref drawString.leftover, drawString.lineEnd);
            drawString.lineEnd = ParseVariable(ref drawString.leftover, drawString.lineEnd);
            // Unlike the string overload, the chain is always cleared, since each line starts a
            // fresh top-level expansion.
            insertedPassages.Clear();
            if (currentPassage != null)
            {
                insertedPassages.Add(currentPassage.id);
            }
            else
            {
                insertedPassages.Add(-1);
            }
            drawString.lineEnd = InsertPassage(ref drawString.leftover, drawString.lineEnd, execute);

            drawString.lineEnd = SetVariable(ref drawString.leftover, drawString.lineEnd, execute);
            drawString.lineEnd = ParseCommand(ref drawString.leftover, drawString.lineEnd, execute, drawString, currentPassage);
            drawString.text = drawString.leftover.Substring(0, drawString.lineEnd);
            if (drawString.lineEnd < drawString.leftover.Length - 1)
            {
                drawString.leftover = drawString.leftover.Substring(drawString.lineEnd + 1, drawString.leftover.Length - drawString.lineEnd - 1);
            }
            else
            {
                drawString.leftover = string.Empty;
            }
            if (drawString.text.Length == 0)
            {
                Parse(drawString, execute, currentPassage);
            }
        }

        /// <summary>
        /// Ids of the passages on the current embedding chain, outermost first, with -1 standing
        /// for no passage; InsertPassage trims it back after each nested insert.
        /// </summary>
        private List<int> insertedPassages = new List<int>();
        private string InsertPassage_string = string.Empty;
        /// <summary>
        /// Group 1 of each regex gives the passage id or the passage name. Each match is removed
        /// and replaced by that passage's fully parsed text, or by a loop or not-found message. The
        /// search then restarts at index 0 within the shifted line end. Nested Parse calls run with
        /// execute passed through, so commands and set statements in embedded passages take effect
        /// too.
        /// </summary>
        private int InsertPassage(ref string x, int lineEnd, bool execute)
        {
            if (Story.settings.passageIdRegex.Length > 0)
            {
                Regex regex = new Regex(Story.settings.passageIdRegex);
                Match m = regex.Match(x, 0, lineEnd);
                while (m.Success)
                {
                    int passageID = -100;
                    Passage p = null;
                    int chainLength = insertedPassages.Count;
                    // Text in group 1 that is not a number leaves p null, so the missing-id
                    // message is used.
                    if (int.TryParse(m.Groups[1].ToString(), out passageID))
                    {
                        p = Story.active.Find(passageID);
                    }
                    // Removing and then inserting at m.Index shifts lineEnd by the length
                    // difference; an 8-character match replaced by 20 characters moves it by +12.
                    lineEnd += RemoveBlock(ref x, m.Index, m.Length, false);
                    if (p != null)
                    {
                        // The whole chain is checked, so A embedding B embedding A yields the loop
                        // message for the inner A.
                        if (!insertedPassages.Contains(p.id))
                        {
                            InsertPassage_string = Story.settings.parser.Parse(p.text, execute, p, false);
                        }
                        else
                        {
                            InsertPassage_string = INSERT_LOOP_ERROR_MESSAGE_PID;
                        }
                    }
                    else
                    {
                        InsertPassage_string = INSERT_MISSING_PID_ERROR_MESSAGE;
                    }
                    x = x.Insert(m.Index, InsertPassage_string);
                    lineEnd += InsertPassage_string.Length;
                    // As with names below, the chain goes back to what it was before this insert.
                    insertedPassages.RemoveRange(chainLength, insertedPassages.Count - chainLength);

                    m = regex.Match(x, 0, lineEnd);
                }
            }
            if (Story.settings.passageNameRegex.Length > 0)
            {
                Regex regex = new Regex(Story.settings.passageNameRegex);
                Match m = regex.Match(x, 0, lineEnd);
                while (m.Success)
                {
                    Passage p = Story.active.Find(m.Groups[1].ToString());
                    int chainLength = insertedPassages.Count;
                    lineEnd += RemoveBlock(ref x, m.Index, m.Length, false);
                    if (p != null)
                    {
                        if (!insertedPassages.Contains(p.id))
                        {
                            InsertPassage_string = Story.settings.parser.Parse(p.text, execute, p, false);
                        }
                        else
                        {
                            InsertPassage_string = INSERT_LOOP_ERROR_MESSAGE_PNAME;
                        }
                    }
                    else
                    {
                        InsertPassage_string = INSERT_MISSING_PNAME_ERROR_MESSAGE_1 + m.Groups[1].ToString() + INSERT_MISSING_PNAME_ERROR_MESSAGE_2;
                    }
                    x = x.Insert(m.Index, InsertPassage_string);
                    lineEnd += InsertPassage_string.Length;
                    // The chain goes back to what it was before this insert, so the same passage
                    // can be embedded again beside it while its own callers still count as a loop.
                    insertedPassages.RemoveRange(chainLength, insertedPassages.Count - chainLength);

                    m = regex.Match(x, 0, lineEnd);
                }
            }
            return lineEnd;
        }

        /// <summary>
        /// Group 1 is the command name and group 2 its raw argument text. When playing and
        /// executing with a Drawstring, the Drawstring gets the first try. Otherwise, or when it
        /// declines, the virtual RunCommand runs with the combined play-and-execute flag. Empty
        /// lines left by removed commands are cleared only when not executing.
        /// </summary>
        private int ParseCommand(ref string x, int lineEnd, bool execute, Drawstring drawString, Passage passage)
        {
            ranDrawstringCommand = false;
            if (Story.settings.commandRegex.Length > 0 && Story.settings.commandArgRegex.Length > 0)
            {
                Regex regex = new Regex(Story.settings.commandRegex);
                Match m = regex.Match(x, 0, lineEnd);
                while (m.Success)
                {
                    Regex regexArgs = new Regex(Story.settings.commandArgRegex);
                    MatchCollection spaceList = regexArgs.Matches(m.Groups[2].ToString());
                    tmpVars = spaceList.Cast<Match>().Select(match => match.Value).ToArray();
                    // The raw argument text is appended after the split pieces; if the argument
                    // regex yields "a" and "b" from "a b", args becomes ["a", "b", "a b"].
                    System.Array.Resize(ref tmpVars, tmpVars.Length + 1);
                    tmpVars[tmpVars.Length - 1] = m.Groups[2].ToString();
                    if (Application.isPlaying & execute && drawString != null)
                    {
                        ranDrawstringCommand = RunCommand(m.Groups[1].ToString(), tmpVars, drawString, passage);
                    }
                    if (!ranDrawstringCommand)
                    {
                        RunCommand(m.Groups[1].ToString(), tmpVars, Application.isPlaying & execute, passage);
                    }
                    if (commandInsertString.Length > 0)
                    {
                        // Any result text is put in front of the command, so the command itself
                        // now starts after it.
                        x = x.Insert(m.Index, commandInsertString);
                        lineEnd += commandInsertString.Length;
                    }
                    // The removal offset skips the inserted result, so only the command markup is
                    // deleted.
                    lineEnd += RemoveBlock(ref x, m.Index + commandInsertString.Length, m.Length, !execute); //Remove the <<command>>
                    commandInsertString = string.Empty;
                    // debugStringValue is inserted at the match position and then emptied, so each
                    // message appears once, before the output of the markup that produced it.
                    if (debugStringValue.Length > 0)
                    {
                        x = x.Insert(m.Index, debugStringValue);
                        lineEnd += debugStringValue.Length;
                        debugStringValue = string.Empty;
                    }
                    m = regex.Match(x, 0, lineEnd);
                }

            }
            return lineEnd;
        }
        /// <summary>
        /// Group 1 is the target, group 2 the operator and group 3 the value. The markup is always
        /// removed, but the value is applied only when playing and executing. A value such as "$!x"
        /// reaches SetValue as name "x", negated and a variable, while "5" reaches it as "5", not
        /// negated and not a variable.
        /// </summary>
        private int SetVariable(ref string x, int lineEnd, bool execute)
        {
            if (Story.settings.setRegex.Length > 0)
            {
                Regex regex = new Regex(Story.settings.setRegex);
                Match m = regex.Match(x, 0, lineEnd);
                while (m.Success)
                {
                    lineEnd += RemoveBlock(ref x, m.Index, m.Length, !execute); //Remove the <<set blah blah>>
                    if (Application.isPlaying & execute)
                    {
                        SetValue(VariableName(m.Groups[1].ToString()), StringToOp(m.Groups[2].ToString()), VariableName(m.Groups[3].ToString()), IsNegatedVariable(m.Groups[3].ToString()), IsVariable(m.Groups[3].ToString()));
                    }
                    if (debugStringValue.Length > 0)
                    {
                        x = x.Insert(m.Index, debugStringValue);
                        lineEnd += debugStringValue.Length;
                        debugStringValue = string.Empty;
                    }
                    m = regex.Match(x, 0, lineEnd);
                }
            }
            return lineEnd;
        }
        private string insertStringValue = string.Empty;
        /// <summary>
        /// With an operator in group 2, the comparison result "True" or "False" is inserted.
        /// Otherwise StringValue of group 1 is inserted, so "$!flag" becomes StringValue("flag",
        /// true). Evaluation runs before the markup is removed and does not depend on execute.
        /// </summary>
        private int ParseVariable(ref string x, int lineEnd)
        {
            if (Story.settings.insertRegex.Length > 0)
            {
                Regex regex = new Regex(Story.settings.insertRegex);
                Match m = regex.Match(x, 0, lineEnd);
                while (m.Success)
                {
                    insertStringValue = string.Empty;

                    if (m.Groups[2].ToString() != string.Empty)
                    {
                        insertStringValue = Evaluate(VariableName(m.Groups[1].ToString()), IsNegatedVariable(m.Groups[1].ToString()), StringToOp(m.Groups[2].ToString()), VariableName(m.Groups[3].ToString()), IsNegatedVariable(m.Groups[3].ToString()), IsVariable(m.Groups[3].ToString())).ToString();
                    }
                    else
                    {
                        insertStringValue = StringValue(VariableName(m.Groups[1].ToString()), IsNegatedVariable(m.Groups[1].ToString()));
                    }
                    lineEnd += RemoveBlock(ref x, m.Index, m.Length, false); //Remove the ${varaiable}
                    x = x.Insert(m.Index, insertStringValue);
                    lineEnd += insertStringValue.Length;
                    if (debugStringValue.Length > 0)
                    {
                        x = x.Insert(m.Index, debugStringValue);
                        lineEnd += debugStringValue.Length;
                        debugStringValue = string.Empty;
                    }
                    m = regex.Match(x, 0, lineEnd);
                }
            }
            return lineEnd;
        }

        /// <summary>
        /// Runs only when all four regexes are set. For each if tag, the first endif anywhere in
        /// the text closes the block. Whichever of the first else and first elseif comes earlier
        /// inside the block marks where the true branch ends. Then the true branch, or everything
        /// from the if up to that boundary, is deleted. For example, "&lt;&lt;if
        /// $a&gt;&gt;X&lt;&lt;else&gt;&gt;Y&lt;&lt;endif&gt;&gt;" becomes "X" when true. When
        /// false, the else tag is removed to give "XY", then the text before it, giving "Y".
        /// </summary>
        private int ParseIf(ref string x, int lineEnd)
        {
            if (Story.settings.ifRegex.Length > 0 && Story.settings.elseRegex.Length > 0 && Story.settings.endifRegex.Length > 0 && Story.settings.elseifRegex.Length > 0)
            {
                Regex ifRegex = new Regex(Story.settings.ifRegex);
                Regex elseRegex = new Regex(Story.settings.elseRegex);
                Regex endRegex = new Regex(Story.settings.endifRegex);
                Regex elseifRegex = new Regex(Story.settings.elseifRegex);
                Match m = ifRegex.Match(x, 0, lineEnd);

                int contentEnd = -1;
                int firstElse = -1;
                // <<if (true == true)>><<else>><<endif>></n>
                while (m.Success)
                {
                    lineEnd += RemoveBlock(ref x, m.Index, m.Length, true); //Remove the if

                    // Find the <<endif>> after our if
                    contentEnd = x.Length;
                    Match end = endRegex.Match(x, 0);

                    if (end.Success)
                    {
                        lineEnd += RemoveBlock(ref x, end.Index, end.Length, true); //Remove the endif
                        // contentEnd points at where the endif stood, or at the end of the text when
                        // the newline before it went with it, so the text kept in a branch stops
                        // just before it.
                        contentEnd = System.Math.Min(end.Index, x.Length);
                    }

                    // lineEnd grows to cover the whole block, so a multi-line block counts as part
                    // of the current line.
                    if (contentEnd > lineEnd)
                    {
                        lineEnd = contentEnd;
                    }
                    // if either evaluates to false, remove chunk of string for not initially visible text


                    bool evaluateResult = false;
                    // A "#" condition with no operator tests whether the passage was visited,
                    // flipped for "#!"; a variable with no operator is compared Equal to "True".
                    if (IsPassage(m.Groups[1].ToString()))
                    {
                        if (m.Groups[2].ToString() == string.Empty)
                        {
                            evaluateResult = Visited(PassageName(m.Groups[1].ToString())) != IsNegatedPassage(m.Groups[1].ToString());
                        }
                    }
                    else
                    {
                        if (m.Groups[2].ToString() == string.Empty)
                        {
                            evaluateResult = Evaluate(VariableName(m.Groups[1].ToString()), IsNegatedVariable(m.Groups[1].ToString()), Operator.Equal, "True", false, false);
                        }
                        else
                        {
                            evaluateResult = Evaluate(
                            VariableName(m.Groups[1].ToString()),
                            IsNegatedVariable(m.Groups[1].ToString()),
                            StringToOp(m.Groups[2].ToString()),
                            VariableName(m.Groups[3].ToString()),
                            IsNegatedVariable(m.Groups[3].ToString()),
                            IsVariable(m.Groups[3].ToString()));
                        }
                    }

                    // When the endif lies before the if or the positions fall outside the text,
                    // the loop stops and the remaining tags stay in the text.
                    if (m.Index >= x.Length || contentEnd < m.Index || contentEnd > x.Length)
                    {
                        break;
                    }
                    Match elseifMatch = elseifRegex.Match(x, m.Index, contentEnd - m.Index);
                    Match elseMatch = elseRegex.Match(x, m.Index, contentEnd - m.Index);
                    firstElse = elseMatch.Success ? elseMatch.Index : -1;

                    // An elseif wins when it comes before the first else, or when there is no else.
                    if (elseifMatch.Success && (firstElse < 0 || elseifMatch.Index < firstElse))
                    {
                        firstElse = elseifMatch.Index;
                    }

                    //Remove the if, or else part depending on result
                    if (firstElse > -1)
                    {
                        if (evaluateResult)
                        {
                            lineEnd += RemoveBlock(ref x, firstElse, contentEnd - firstElse, true); // remove else, endif if result is true.
                        }
                        else
                        {
                            if (elseifMatch.Success)
                            {
                                // Only group 1 of the elseif match is removed; the text left
                                // behind is read as a new if by the next pass, which is how an
                                // elseif chain continues. The endif goes back where it stood to
                                // close that if, so the text after it is kept.
                                x = x.Insert(contentEnd, end.Value);
                                lineEnd += end.Length;
                                lineEnd += RemoveBlock(ref x, elseifMatch.Groups[1].Index, elseifMatch.Groups[1].Length, true);
                            }
                            else if (elseMatch.Success)
                            {
                                lineEnd += RemoveBlock(ref x, elseMatch.Index, elseMatch.Length, true);
                            }
                            // Deletes the true branch from the if position up to the boundary, so
                            // the false branch's text is what remains.
                            lineEnd += RemoveBlock(ref x, m.Index, firstElse - m.Index, true);
                        }
                    }
                    else
                    {
                        // With no else or elseif, a true result keeps the block's content as it
                        // is, since both tags are already gone.
                        if (!evaluateResult)
                        {
                            lineEnd += RemoveBlock(ref x, m.Index, contentEnd - m.Index, true); //Remove the <<if>> <<endif>> tag and everything in between
                        }
                    }

                    if (debugStringValue.Length > 0)
                    {
                        x = x.Insert(m.Index, debugStringValue);
                        lineEnd += debugStringValue.Length;
                        debugStringValue = string.Empty;
                    }

                    // Removals can take lineEnd below zero, and a negative length would make the
                    // next regex call throw.
                    if (lineEnd < 0)
                    {
                        lineEnd = 0;
                    }

                    m = ifRegex.Match(x, 0, lineEnd);

                    // Once no if is left, lineEnd is set to the first newline at or after the
                    // failed match's index, or the text end, which undoes the widening done for
                    // the blocks.
                    if (!m.Success)
                    {
                        lineEnd = x.IndexOf('\n', m.Index);
                        if (lineEnd < 0)
                        {
                            lineEnd = x.Length;
                        }
                    }
                }
            }
            return lineEnd;
        }

        /// <summary>
        /// Returns a zero or negative change to add to lineEnd. With clearEmptyRow set, a newline
        /// now at index is also removed when it opens the text, ends it, or follows another
        /// newline. For example, removing index 2, length 5 from "a\n&lt;&lt;x&gt;&gt;\nb" gives
        /// "a\n\nb", then "a\nb", returning -6. When index is past the end, the last character is
        /// checked instead.
        /// </summary>
        private int RemoveBlock(ref string x, int index, int length, bool clearEmptyRow)
        {
            int change = 0;
            x = x.Remove(index, length);
            change -= length;
            if (clearEmptyRow)
            {
                int ch = ((x.Length > index) ? index : x.Length - 1);
                if (x.Length > 0 && ch < x.Length && x[ch] == '\n')
                {
                    if (ch == 0 || ch == x.Length - 1 || x[ch - 1] == '\n')
                    { //If we have removed a block of text and the leftover text is empty, the newline is removed
                        x = x.Remove(ch, 1);
                        change--;
                    }
                }
            }
            return change;
        }
        /// <summary>
        /// Filled by RunCommand with text to insert where the command stood; ParseCommand empties
        /// it after every command.
        /// </summary>
        internal string commandInsertString = string.Empty;
        /// <summary>
        /// When non-empty, each stage inserts it where the match it just handled stood and then
        /// empties it.
        /// </summary>
        internal string debugStringValue = string.Empty;


        /// <summary>
        /// Requires a "$" followed by at least one character, so "$" alone is not a variable.
        /// </summary>
        internal bool IsVariable(string x)
        {
            return x.Length > 1 && x.Substring(0, 1) == "$";
        }
        /// <summary>
        /// "$!" and "$-" both mark negation and need at least one character after them.
        /// </summary>
        internal bool IsNegatedVariable(string x)
        {
            return x.Length > 2 && (x.Substring(0, 2) == "$!" || x.Substring(0, 2) == "$-");
        }
        /// <summary>
        /// Strips "$", "$!" or "$-", so "$-hp" gives "hp"; text that is not a variable comes back
        /// unchanged.
        /// </summary>
        internal string VariableName(string x)
        {
            int cutStart = 0;
            if (IsVariable(x))
            {
                cutStart = IsNegatedVariable(x) ? 2 : 1;
            }
            return x.Substring(cutStart, x.Length - cutStart);
        }
        private bool IsPassage(string x)
        {
            return x.Length > 1 && x.Substring(0, 1) == "#";
        }
        private bool IsNegatedPassage(string x)
        {
            return x.Length > 2 && x.Substring(0, 2) == "#!";
        }
        /// <summary>
        /// Strips "#" or "#!" the same way; only "!" negates passages, so "#-x" gives "-x".
        /// </summary>
        private string PassageName(string x)
        {
            int cutStart = 0;
            if (IsPassage(x))
            {
                cutStart = IsNegatedPassage(x) ? 2 : 1;
            }
            return x.Substring(cutStart, x.Length - cutStart);
        }

        private int visitedInt;
        /// <summary>
        /// Numeric text is looked up as a passage id, so "12" checks id 12; any other text is
        /// looked up by name.
        /// </summary>
        private bool Visited(string arg)
        {
            if (int.TryParse(arg, out visitedInt))
            {
                return Story.settings.visited.HasVisited(visitedInt);
            }
            else
            {
                return Story.settings.visited.HasVisited(arg);
            }
        }
    }
}
