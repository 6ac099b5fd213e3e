/*
 * Unit tests of the Fleece story model, its text parser and the line-by-line Drawstring player,
 * run against stories built in memory. P makes passages with named links, and Use wraps them in a
 * Story and installs fresh static Settings holding a DefaultParser with four variables and an
 * empty VisitedArray. Every test calls Use first because the parser, the visited list and the
 * active story are all reached through the static Story.settings, so each test sees only what its
 * own Use installed. The asserted strings pin the parser's exact output, including its bracketed
 * error markers.
 */
using System.Collections.Generic;
using System.Linq;
using Fleece;
using UnityEngine;
using Xunit;

// The code keeps static state (Story.settings, MMEngine.Instance), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FleeceTests
{
    /// <summary>
    /// Parent folder of every passage P builds. The Folder calls below show the arguments as name,
    /// id and parent id, so this folder is id 0 with parent -1. It is shared by all tests and never
    /// added to a story's folders.
    /// </summary>
    static readonly Folder root = new Folder(" ", 0, -1);

    /// <summary>
    /// Links are named "&lt;name&gt; to &lt;id&gt;", so a passage listing the same target three
    /// times, as One does in the model test, gets three links to it.
    /// </summary>
    internal static Passage P(int id, string name, string text, params int[] links)
    {
        var p = new Passage(name, new Vector2(10, 20), id, root) { text = text };
        foreach (int to in links)
            p.CreateLink(name + " to " + to, to);
        return p;
    }

    /// <summary>
    /// Makes the story the active one of fresh settings, with Energy 10, Gold 5, met true and
    /// shy false as its variables.
    /// </summary>
    internal static Story Use(params Passage[] passages)
    {
        // A fresh Story is made on each call, and passages keep the order given, so passages[i] in
        // a test is the i-th argument.
        var story = ScriptableObject.CreateInstance<Story>();
        story.passages.AddRange(passages);
        var vars = ScriptableObject.CreateInstance<DefaultParser>();
        // Energy and Gold sit at ints[0] and ints[1], and met and shy at bools[0] and bools[1].
        // The parser tests assert against these starting values: Energy 10, Gold 5, met true and
        // shy false.
        vars.ints = new[] { new DefaultParser.IntData { name = "Energy", data = 10 }, new DefaultParser.IntData { name = "Gold", data = 5 } };
        vars.bools = new[] { new DefaultParser.BoolData { name = "met", data = true }, new DefaultParser.BoolData { name = "shy", data = false } };
        var settings = ScriptableObject.CreateInstance<Settings>();
        settings.activeStory = story;
        settings.parser = vars;
        settings.visited = ScriptableObject.CreateInstance<VisitedArray>();
        // Assigning the static settings last makes this story, parser and visited list the ones
        // every later call in the test reaches, until the next Use replaces them.
        Story.settings = settings;
        return story;
    }

    /// <summary>
    /// Reads the parser back from the static settings, so it is always the DefaultParser of the
    /// latest Use.
    /// </summary>
    static DefaultParser Vars => (DefaultParser)Story.settings.parser;

    [Fact]
    public void Story_finds_passages_by_path_title_and_id_through_its_folders()
    {
        Story story = Use(P(1, "Intro", "", 2), P(2, "Deep", ""), P(3, "Top", ""));
        story.folders.Add(new Folder("Act 1", 1, 0));
        story.folders.Add(new Folder("Scene", 2, 1));
        story.passages[0].folderId = 1;
        story.passages[1].folderId = 2;

        // A path is the folder names joined by '/' followed by the title. An empty segment between
        // two slashes is skipped, and a leading '/' reaches Top, whose folder was left as P set
        // it.
        Assert.Same(story.passages[0], story.Find("Act 1/Intro"));
        Assert.Same(story.passages[0], story.Find("Act 1//Intro"));
        Assert.Same(story.passages[1], story.Find("Act 1/Scene/Deep"));
        Assert.Same(story.passages[2], story.Find("/Top"));
        // A wrong folder name, or a real title under the wrong folder, gives null rather than
        // falling back to the title. A bare title such as Deep is found wherever it sits.
        Assert.Null(story.Find("Act 2/Intro"));
        Assert.Null(story.Find("Act 1/Top"));
        Assert.Same(story.passages[1], story.Find("Deep"));
        // Find(int) goes by passage id, not by list index: id 3 is passages[2], and an unknown id
        // gives null.
        Assert.Same(story.passages[2], story.Find(3));
        Assert.Null(story.Find(9));
        Assert.Equal("Scene", story.FindFolder(2).name);

        // fullName is built from the folder chain, Act 1 then Scene, ahead of the title.
        story.passages[1].SetFullName(story);
        Assert.Equal("Act 1/Scene/Deep", story.passages[1].fullName);
        Assert.Same(story.folders[0], Story.settings.activeFolder);
        Story.settings.activeFolder = story.folders[1];
        Assert.Equal(new[] { "Intro" }, story.folders[1].passages.Select(p => p.title));
        Assert.Equal(new[] { "Scene" }, story.folders[1].folders.Select(f => f.name));
    }

    [Fact]
    public void Story_model_rules_base_story_links_panel_and_colour()
    {
        Story a = Use(P(1, "One", "", 1, 1, 1), P(2, "Two", "", 1));
        Story b = ScriptableObject.CreateInstance<Story>();
        // A story set as its own base is refused and reads null. Making b's base a while a's base
        // is b is refused too, leaving b's base null.
        a.baseStory = a;
        Assert.Null(a.baseStory);
        a.baseStory = b;
        b.baseStory = a;
        Assert.Same(b, a.baseStory);
        Assert.Null(b.baseStory);
        // maxLinks is the largest link count of any passage: One has three links and Two has one,
        // giving 3.
        Assert.Equal(3, a.maxLinks);

        // The width reads back as set only while useLeftPanel is on; once it is turned off the
        // width reads 0.
        Story.settings.sidepanelWidth = 300f;
        Assert.Equal(300f, Story.settings.sidepanelWidth);
        Story.settings.useLeftPanel = false;
        Assert.Equal(0f, Story.settings.sidepanelWidth);

        Passage p = a.passages[0];
        // An index past the palette wraps round: with a palette of length n, index n + 1 gives the
        // colour at index 1.
        p.colorIndex = Story.settings.passageColors.Length + 1;
        Assert.Equal(Story.settings.passageColors[1].ToString(), p.color.ToString());
        // An imported passage keeps its colour, but its alpha is multiplied by
        // importedPassageOpacityMulti.
        p.imported = true;
        Assert.Equal(Story.settings.passageColors[1].a * Story.settings.importedPassageOpacityMulti, p.color.a);
    }

    [Fact]
    public void UpdateRect_stacks_the_links_down_to_the_bottom_of_the_passage()
    {
        Passage p = Use(P(1, "One", "", 1, 1)).passages[0];
        // The passage sits at (10, 20) with size (150, 120), zoom 2 and offset (5, 7), so its rect
        // is (10*2+5, 20*2+7, 150*2, 120*2) = (25, 47, 300, 240).
        p.UpdateRect(new Vector2(150, 120), 2f, new Vector2(5, 7));

        Assert.Equal((25f, 47f, 300f, 240f), (p.rect.x, p.rect.y, p.rect.width, p.rect.height));
        // Each link row is 14 units tall before zoom (28 after) and as wide as the passage. The
        // last link sits on the bottom edge at (20+120-14)*2+7 = 259, and the first sits one row
        // above it at (20+120-28)*2+7 = 231.
        Assert.Equal((25f, (20 + 120 - 28) * 2 + 7f, 300f, 28f), (p.links[0].rect.x, p.links[0].rect.y, p.links[0].rect.width, p.links[0].rect.height));
        Assert.Equal((20 + 120 - 14) * 2 + 7f, p.links[1].rect.y);
    }

    [Fact]
    public void Visited_passages_are_known_by_passage_id_and_name()
    {
        Story story = Use(P(1, "One", ""), P(2, "Two", ""));
        VisitedArray visited = Story.settings.visited;
        // Marking the same passage twice keeps one id, and a null passage is ignored, so ids holds
        // a single entry. A name that no passage has gives false rather than failing.
        visited.MarkVisited(story.passages[0]);
        visited.MarkVisited(story.passages[0]);
        visited.MarkVisited(null);

        Assert.Single(visited.ids);
        Assert.True(visited.HasVisited(story.passages[0]));
        Assert.True(visited.HasVisited("One"));
        Assert.False(visited.HasVisited("Two"));
        Assert.False(visited.HasVisited("Nowhere"));
    }

    [Fact]
    public void Parser_fills_variables_conditions_inserts_and_visited()
    {
        // Loop inserts itself by id and Echo inserts itself twice by name, to show a passage is
        // never expanded inside its own insert. Greeting is marked visited so that the #Greeting
        // conditions hold.
        Story story = Use(P(1, "Main", ""), P(2, "Greeting", "Hello <<$Gold>>"), P(3, "Loop", "x<<#3>>"), P(4, "Named", "named<<#Loop>>"), P(5, "Echo", "a<<#Echo>>b<<#Echo>>"));
        Story.settings.visited.MarkVisited(story.passages[1]);
        Passage main = story.passages[0];
        string Parse(string text) => Story.settings.parser.Parse(text, true, main, true);

        // <<$Gold>> prints 5. A leading '-' negates a number (-10), a leading '!' negates a bool
        // (met gives False), and a comparison prints its result, so Gold 5 > 4 prints True.
        Assert.Equal("5 -10 False True", Parse("<<$Gold>> <<$-Energy>> <<$!met>> <<$Gold > 4>>"));
        Assert.Equal("yes", Parse("<<if $met>>yes<<else>>no<<endif>>"));
        // Branches are tried in order and the first true one wins. With Gold 5 the elseif body is
        // kept, and when both the if and the elseif hold, only the if body is kept.
        Assert.Equal("b end", Parse("<<if $Gold is 1>>a<<elseif $Gold is 5>>b<<else>>c<<endif>> end"));
        Assert.Equal("b end", Parse("<<if $Gold is 1>>a<<elseif $Gold is 5>>b<<endif>> end"));
        Assert.Equal("a end", Parse("<<if $Gold is 5>>a<<elseif $Gold is 5>>b<<endif>> end"));
        Assert.Equal("c", Parse("<<if $Gold is 1>>a<<elseif $Gold is 2>>b<<else>>c<<endif>>"));
        // A false if with no else leaves nothing, but the text after endif, leading space
        // included, stays.
        Assert.Equal(" end", Parse("<<if $shy>>hidden<<endif>> end"));
        // #Title in a condition tests whether that passage was visited, and #!Title tests that it
        // was not.
        Assert.Equal("seen", Parse("<<if #Greeting>>seen<<endif>><<if #!Greeting>>unseen<<endif>>"));
        // visited() takes a title or an id: Greeting was marked, but Named (id 4) was not.
        Assert.Equal("True False", Parse("<<visited(Greeting)>> <<visited(4)>>"));
        // An insert by title or by id gives the parsed text of that passage, so Greeting's own
        // variable is filled in as well.
        Assert.Equal("[Hello 5][Hello 5]", Parse("[<<#Greeting>>][<<#2>>]"));
        // Each self-insert in Loop and Echo is replaced by the loop marker wherever it occurs, and
        // the text around it stays.
        Assert.Equal("x[PASSAGE NOT INSERTED TO PREVENT LOOP]", story.passages[2].parsedText);
        Assert.Equal("a[PASSAGE NOT INSERTED TO PREVENT LOOP]b[PASSAGE NOT INSERTED TO PREVENT LOOP]", story.passages[4].parsedText);
        // An unknown id gives a fixed marker, while an unknown title gives a message that names
        // it.
        Assert.Equal("[PASSAGE ID NOT FOUND]", Parse("<<#9>>"));
        Assert.Contains("Nowhere", Parse("<<#Nowhere>>"));

        // A set prints nothing. Parsing here applies it, so Gold reads 8 afterwards, unlike the
        // parsedText preview in the next test.
        Assert.Equal("", Parse("<<set $Gold to 8>>"));
        Assert.Equal("8", Vars.StringValue("Gold", false));

        // An endif alone on the passage's last line, played line by line as the game plays it.
        main.text = "You wait.\n<<if $shy>>\nThe lamp burns.\n<<else>>\nThe lamp is dark.\n<<endif>>";
        // The lines holding if, else and endif produce no output of their own. Each Continue
        // returns the next line of the branch taken, then the end marker, so an endif alone on the
        // last line still closes the block.
        var d = new Drawstring();
        Assert.Equal(("You wait.", "The lamp is dark.", "[ENDOFPASSAGE]"), (d.Begin(main), d.Continue(), d.Continue()));
        // Changing shy through the parser flips the branch taken on the next Begin, which restarts
        // the passage.
        Vars.SetValue("shy", Parser.Operator.To, "True", false, false);
        Assert.Equal(("You wait.", "The lamp burns.", "[ENDOFPASSAGE]"), (d.Begin(main), d.Continue(), d.Continue()));
    }

    [Fact]
    public void ParsedText_previews_without_changing_variables()
    {
        // Main's set would make Gold 9 and the inserted Shy passage would set shy. The preview
        // shows Gold 5 and both variables keep their values, so parsedText evaluates text without
        // applying sets.
        Story story = Use(P(1, "Main", "<<set $Gold to 9>>Gold <<$Gold>><<#Shy>>"), P(2, "Shy", "<<set $shy to true>>"));

        Assert.Equal("Gold 5", story.passages[0].parsedText);
        Assert.Equal(("5", "False"), (Vars.StringValue("Gold", false), Vars.StringValue("shy", false)));
        // With no parser in the settings, parsedText gives a fixed marker instead of throwing.
        Story.settings.parser = null;
        Assert.Equal("[NO DEFINED PARSER]", story.passages[0].parsedText);
    }

    [Fact]
    public void Drawstring_reads_line_by_line_then_moves_on_through_the_single_link()
    {
        // The set line and the blank line print nothing, so Continue goes from First straight to
        // Second, which already sees Gold 7.
        Story story = Use(P(1, "One", "First\n<<set $Gold to 7>>\n\nSecond <<$Gold>>", 2), P(2, "Two", "Next"));
        story.passages[1].CreateLink("[Go;locked(x)]hover <<$Gold>>", 1);
        story.passages[1].CreateLink("Stay", 2);
        var d = new Drawstring();

        Assert.Equal("First", d.Begin(story.passages[0]));
        Assert.Equal("Second 7", d.Continue());
        // The end marker comes once. The next Continue follows One's single link into Two, and by
        // then One is marked visited.
        Assert.Equal("[ENDOFPASSAGE]", d.Continue());
        Assert.True(Story.settings.visited.HasVisited(1));
        Assert.Equal("Next", d.Continue());
        Assert.Same(story.passages[1], d.passage);
        // Two has two links, so play stops at choices. Their names are parsed, filling in
        // <<$Gold>>, while the bracketed part is kept as text.
        Assert.Equal(new[] { "[Go;locked(x)]hover 7", "Stay" }, d.GetChoices());
        // MakeChoice(0) follows the first link, back to One, and returns its first line.
        Assert.Equal("First", d.MakeChoice(0));
        d.Begin(story.passages[1]);
        // With the links cleared there is nowhere to go after the end marker, so Continue returns
        // an empty string.
        d.passage.links.Clear();
        Assert.Equal("[ENDOFPASSAGE]", d.Continue());
        Assert.Equal("", d.Continue());
    }

    [Fact]
    public void Drawstring_hands_commands_to_its_handler_and_inserts_the_player_name()
    {
        Story story = Use(P(1, "One", "Hi <<pcName(Alex)>>. <<wave(left, slowly)>>\n<<visited(One)>>"));
        var d = new Drawstring();
        var seen = new List<string>();
        // Each command reaches the handler with its arguments split on commas and trimmed,
        // followed by the whole argument text as one more entry. Returning true, as for wave,
        // leaves nothing in the line; visited is answered false and is left to the built-in code,
        // which prints True.
        d.RunCommandEvent += (command, args, parser, passage) =>
        {
            seen.Add(command + ":" + string.Join("|", args) + ":" + passage.title);
            return command == "wave";
        };

        // The pcName argument is shown while the Drawstring has no pcName of its own, and once
        // pcName is set that name is used instead. pcName never reaches the handler, since seen
        // holds only wave and visited.
        Assert.Equal("Hi Alex. ", d.Begin(story.passages[0]));
        Assert.Equal("True", d.Continue());
        Assert.Equal(new[] { "wave:left|slowly|left, slowly:One", "visited:One|One:One" }, seen);
        d.pcName = "Thomas";
        Assert.Equal("Hi Thomas. ", d.Begin(story.passages[0]));
    }

    [Fact]
    public void DefaultParser_operators_negation_and_unknown_names()
    {
        Use();
        DefaultParser v = Vars;
        v.yourGender = DefaultParser.Gender.Female;

        // StringValue's second argument negates: Energy gives -10 and met gives False. yourGender
        // is read by its enum name, and an unknown name gives an empty string.
        Assert.Equal(("10", "-10", "True", "False", "Female", ""), (v.StringValue("Energy", false), v.StringValue("Energy", true), v.StringValue("met", false), v.StringValue("met", true), v.StringValue("yourGender", false), v.StringValue("nobody", false)));
        // In Evaluate, the fifth argument negates the right side and the last one reads the right
        // side as a variable name rather than a literal. A literal TRUE matches met whatever its
        // case, and Gold 5 > -Energy (-10) holds.
        Assert.True(v.Evaluate("met", false, Parser.Operator.Equal, "TRUE", false, false));
        Assert.True(v.Evaluate("Gold", false, Parser.Operator.NotEqual, "Energy", false, true));
        Assert.True(v.Evaluate("Gold", false, Parser.Operator.Less, "Energy", false, true));
        Assert.False(v.Evaluate("Gold", false, Parser.Operator.Greater, "Energy", false, true));
        Assert.True(v.Evaluate("Gold", false, Parser.Operator.Greater, "Energy", true, true));
        Assert.True(v.Evaluate("Gold", false, Parser.Operator.LEqual, "5", false, false));
        Assert.True(v.Evaluate("Gold", false, Parser.Operator.GEqual, "5", false, false));
        // Ordering a bool against a number is false, And between an int and a bool is false, To is
        // not a comparison and gives false, and an unknown name fails the comparison.
        Assert.False(v.Evaluate("met", false, Parser.Operator.Less, "5", false, false));
        Assert.False(v.Evaluate("met", false, Parser.Operator.And, "shy", false, true));
        Assert.True(v.Evaluate("met", false, Parser.Operator.Or, "shy", false, true));
        Assert.True(v.Evaluate("met", false, Parser.Operator.And, "shy", true, true));
        Assert.False(v.Evaluate("Gold", false, Parser.Operator.And, "met", false, true));
        Assert.False(v.Evaluate("Gold", false, Parser.Operator.To, "5", false, false));
        Assert.False(v.Evaluate("nobody", false, Parser.Operator.Equal, "True", false, false));

        // SetValue takes the same argument layout. Gold set To -Energy becomes -10, and shy set To
        // !shy flips to True. Equal assigns nothing, so met stays True. A non-numeric value leaves
        // Energy at 10, and an unknown name is not created.
        v.SetValue("Gold", Parser.Operator.To, "Energy", true, true);
        v.SetValue("shy", Parser.Operator.To, "shy", true, true);
        v.SetValue("met", Parser.Operator.Equal, "False", false, false);
        v.SetValue("Energy", Parser.Operator.To, "lots", false, false);
        v.SetValue("nobody", Parser.Operator.To, "1", false, false);
        Assert.Equal(("-10", "True", "True", "10", ""), (v.StringValue("Gold", false), v.StringValue("shy", false), v.StringValue("met", false), v.StringValue("Energy", false), v.StringValue("nobody", false)));
    }
}
