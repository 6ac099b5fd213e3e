/*
 * Drives the game's MMEngine end to end through a GameScene built on the Resources folder beside
 * the test assembly and a temporary save folder. Each test instance creates that folder and
 * deletes it in Dispose. The constructor builds and starts the scene, so each test begins at the
 * main menu. Helpers press a button or call an engine method, then run scene.Frames() so that
 * coroutines and fades settle before the asserts read UI text, tab visibility, parser variables
 * and save files. ToChoices, Pick, Ok and Choose chain these presses along the Ballroom dialogue
 * that most tests share.
 */
using System;
using System.IO;
using System.Linq;
using Fleece;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's jobs through the example's scene, on the shipped Resources and a save folder of the
/// test's own.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder, which Dispose
    /// removes with its contents.
    /// </summary>
    readonly string saves = Directory.CreateTempSubdirectory("mm-tests").FullName;
    GameScene scene;
    MMEngine e => scene.engine;

    public GameTests()
    {
        // Start runs here without Frames. The start-up test replaces this scene with one started
        // through PlayerLoop, so it can watch the fade before any frame runs.
        scene = NewScene();
        scene.Start();
    }

    public void Dispose()
    {
        Directory.Delete(saves, true);
    }

    GameScene NewScene()
    {
        // Every new scene reads the same Resources and shares the saves folder, so a second scene
        // in one test sees what the first one wrote.
        return new GameScene(Path.Combine(AppContext.BaseDirectory, "Resources"), saves);
    }

    void Do(Action press)
    {
        // Frames runs after every press, so the coroutines a press starts finish before the caller
        // asserts.
        press();
        scene.Frames();
    }

    bool Saved(string path) => File.Exists(Path.Combine(saves, path));
    /// <summary>
    /// Reads an int variable by name from the engine's live parser data; First throws if no
    /// variable has that name.
    /// </summary>
    int Int(string name) => e.parserData.ints.First(i => i.name == name).data;
    /// <summary>
    /// Presses the nth visible grid button, which is an overmap node or a bookmark depending on the
    /// tab open.
    /// </summary>
    void Pick(int n) => Do(() => scene.VisibleGrid()[n].GetComponent<OvermapBtn>().SelectDial());
    void Ok() => Do(() => e.ProgressAttempt(false));
    void Choose(int n) => Do(() => scene.VisibleChoices()[n].GetComponent<ChoiceBtn>().SelectChoice());

    /// <summary>
    /// A new slot 1, the first node picked and entered, on to the Ball passage's choices.
    /// </summary>
    void ToChoices()
    {
        // Pick(0) queues the Start dialogue, as the overmap test shows, and Ok moves from its
        // opening line to Ball.
        Do(() => e.SelectSlot(1));
        Pick(0);
        Do(e.LaunchDialogue);
        Ok();
    }

    /// <summary>
    /// ChoiceState gives the state names the choice tests compare: pressable, not pressable, hidden
    /// or locked.
    /// </summary>
    string State(int n) => GameScene.ChoiceState(scene.VisibleChoices()[n]);

    [Fact]
    public void Start_resets_visited_fades_the_trees_in_and_shows_the_main_menu()
    {
        // A stale visited id is planted before StartScene, to show that starting the scene clears
        // it.
        scene = NewScene();
        Story.settings.visited.ids.Add(7);
        PlayerLoop.StartScene();
        // Right after StartScene the trees are almost transparent, and the frames run next bring
        // their alpha above 0.95.
        Assert.All(e.TreeSet, t => Assert.True(t.GetComponent<Image>().color.a < 0.1f));
        scene.Frames();

        Assert.Empty(Story.settings.visited.ids);
        Assert.All(e.TreeSet, t => Assert.True(t.GetComponent<Image>().color.a > 0.95f));
        Assert.True(e.MenuTab.activeSelf);
        Assert.False(e.OptionsTab.activeSelf || e.OverMapTab.activeSelf || e.DialogueTab.activeSelf);
        // Starting also writes BackupData.save into the save folder.
        Assert.True(Saved("BackupData.save"));
        // Brackets mark the current setting, so text size 45 and sound level 2 are the defaults.
        Assert.Equal("-OPTIONS-\n\nText Size: 40 - [45] - 50\n\nSound Level: 3 - [2] - 1 - 0", e.OptionsText.text);
    }

    [Fact]
    public void Options_cycle_text_size_sound_level_and_colour_scheme()
    {
        Do(e.tmpLaunchOptions);
        Assert.True(e.OptionsTab.activeSelf);
        // Text size cycles 40, 45, 50 and round again: one press from 45 gives 50, two more return
        // to 45, and the dialogue text size follows.
        Do(e.OptionsAdjustTextSize);
        Assert.Contains("40 - 45 - [50]", e.OptionsText.text);
        Do(e.OptionsAdjustTextSize);
        Do(e.OptionsAdjustTextSize);
        Assert.Contains("40 - [45] - 50", e.OptionsText.text);
        Assert.Equal(45, e.dialogueText.size);

        // From the default level 2, one press sets volume 1 on both the field and the SFX source,
        // and the next press brackets level 0 and mutes the source.
        Do(e.OptionsAdjustSound);
        Assert.Equal((1f, 1f), (e.sfxVolume, e.SFX.volume));
        Do(e.OptionsAdjustSound);
        Assert.Contains("3 - 2 - 1 - [0]", e.OptionsText.text);
        Assert.Equal(0f, e.SFX.volume);

        // ColorScheme is private, so it is read by reflection; one press from the start leaves it
        // false.
        var scheme = typeof(MMEngine).GetField("ColorScheme", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Do(e.OptionsAdjustColorScheme);
        Assert.False((bool)scheme.GetValue(e));
    }

    [Fact]
    public void Menus_open_credits_go_back_and_quit()
    {
        bool quit = false;
        // Quitting is detected through Application.quitting, so the test process keeps running.
        Application.quitting += () => quit = true;
        Do(e.tmpLaunchCredits);
        Assert.True(e.CreditsTab.activeSelf && !e.MenuTab.activeSelf);
        Do(e.tmpLaunchMainMenu);
        Assert.True(e.MenuTab.activeSelf && !e.CreditsTab.activeSelf);
        Do(e.quit);
        Assert.True(quit);
    }

    [Fact]
    public void Save_slots_write_load_list_and_delete()
    {
        // Choosing an empty slot writes slot1/slot1.data at once and opens the overmap.
        Do(() => e.SelectSlot(1));
        Assert.True(Saved("slot1/slot1.data"));
        Assert.True(e.OverMapTab.activeSelf);
        // ints[1] is Connection, as the later Int lookup shows. Only the overmap call comes
        // between this change and the restart, and the value is still there afterwards.
        e.parserData.ints[1].data = 7;
        Do(e.tmpLaunchOverMap);

        // A second scene over the same save folder stands in for a restart; only slot 1 shows a
        // delete button.
        scene = NewScene();
        scene.Start();
        Do(e.tmpLaunchSlotSelect);
        Assert.Equal((true, false), (e.Slot1DelBtn.gameObject.activeSelf, e.Slot2DelBtn.gameObject.activeSelf));
        Do(() => e.SelectSlot(1));
        Assert.Equal(7, Int("Connection"));

        // Deleting removes the slot's whole folder and hides its delete button.
        Do(() => e.DeleteSlotData(1));
        Assert.False(Directory.Exists(Path.Combine(saves, "slot1")));
        Assert.False(e.Slot1DelBtn.gameObject.activeSelf);
    }

    [Fact]
    public void Overmap_shows_a_button_per_node_and_a_pick_enables_enter_and_continue()
    {
        Do(() => e.SelectSlot(1));
        var nodes = scene.VisibleGrid();
        // Ballroom is the one open node; the second node shows ??? and cannot be pressed.
        Assert.Equal(new[] { "Ballroom", "???" }, nodes.Select(b => b.GetComponent<SuperTextMesh>().text));
        Assert.Equal(new[] { true, false }, nodes.Select(b => b.interactable));
        // The enter, continue and bookmark buttons stay off until a node is picked, and picking
        // Ballroom queues the Start dialogue.
        Assert.False(e.EnterTimelineBtn.interactable || e.ContinueLastBtn.interactable || e.BookMarkBtn.interactable);

        Pick(0);
        Assert.Equal("Start", e.queuedDial);
        Assert.True(e.EnterTimelineBtn.interactable && e.ContinueLastBtn.interactable);
    }

    [Fact]
    public void A_dialogue_plays_its_lines_through_OK_to_its_end()
    {
        Do(() => e.SelectSlot(1));
        Pick(0);
        Do(e.LaunchDialogue);
        // Entering shows the first line with an OK button. OK then shows Mala's two lines at once,
        // and with the four choices up the continue button is hidden.
        Assert.Equal("The ballroom glows. Mala waits by the stairs.", e.dialogueText.text);
        Assert.True(e.ContinueBtn.gameObject.activeSelf);
        Assert.Equal("OK", e.continueTxt.text);

        Ok();
        Assert.Equal("\"Good evening, stranger,\" says Mala.\n\"I don't think we've met.\"", e.dialogueText.text);
        Assert.False(e.ContinueBtn.gameObject.activeSelf);
        Assert.Equal(4, e.choices.Count);

        Choose(0);
        // The first choice leads to an ending: the text fills in Connection, still 0, and the back
        // button turns green with neither continue nor choices shown.
        Assert.Equal("She and Mala talk until dawn. Connection: 0", e.dialogueText.text);
        Assert.Equal(Color.green.ToString(), e.BackToOvermap.image.color.ToString());
        Assert.False(e.ContinueBtn.gameObject.activeSelf || e.choiceBox.activeSelf);
    }

    [Fact]
    public void Choices_hide_lock_cost_energy_hover_and_adjust_stats()
    {
        ToChoices();
        // Two of the four choices can be pressed, one is hidden and one is locked.
        Assert.Equal(new[] { "pressable", "pressable", "hidden", "locked" }, Enumerable.Range(0, 4).Select(State));
        Assert.Equal("Tell a joke", e.choices[1].transform.GetChild(0).GetComponent<SuperTextMesh>().text);
        // Hovering the second choice shows its energy cost in the mouseover box.
        Do(e.choices[1].GetComponent<ChoiceBtn>().HoverOverActivation);
        Assert.Equal("Costs 2 energy.", e.MouseoverContent.text);

        Choose(1);
        // Choosing it raises Connection by 2, lowers Patience by 1, takes 2 from Energy's 10000
        // and lists the changes on the left. The path is saved as slot1/Start/Ball.nav.
        Assert.Equal((2, -1, 9998), (Int("Connection"), Int("Patience"), Int("Energy")));
        Assert.Equal("+ Connection\n- Patience\n", e.LeftSTAT.text);
        Assert.True(Saved("slot1/Start/Ball.nav"));

        // With ints[0], Energy, down to 1, the 2-energy choice shows as not pressable when the
        // dialogue is entered again.
        e.parserData.ints[0].data = 1;
        Do(e.LaunchDialogue);
        Ok();
        Assert.Equal("not pressable", State(1));
    }

    [Fact]
    public void Story_commands_set_portraits_backgrounds_locks_nodes_stats_and_divine_messages()
    {
        var root = e.MyStory.folders[0];
        // Cmd runs one command per line, and its single link, which has an empty name, leads on to
        // Cmd2.
        var first = new Passage("Cmd", new Vector2(), 50, root) { text = "<<right(Mala.Happy)>>\n<<left(Nobody.Sad)>>\n<<BGdark()>>\n<<s(0)>> and <<s(1)>>\n<<unlock(Garden)>>\n<<unlockNode(Garden Party)>>\n<<resetStats()>>" };
        first.CreateLink("", 51);
        e.MyStory.passages.Add(first);
        e.MyStory.passages.Add(new Passage("Cmd2", new Vector2(), 51, root) { text = "<<clear()>>\n<<BGbedroom()>>\nDone" });
        Do(() => e.SelectSlot(1));
        // Values that differ from the defaults are set first, so resetStats can be seen putting
        // Energy back to 10000, Connection to 0 and bools[0] to false.
        e.parserData.ints[0].data = 3;
        e.parserData.ints[1].data = 4;
        e.parserData.bools[0].data = true;
        e.queuedDial = "Cmd";
        Do(e.LaunchDialogue);

        // Only the s() line prints text, with s(0) and s(1) giving "result" and "other result";
        // the command lines leave nothing.
        Assert.Equal("result and other result", e.dialogueText.text);
        // right(Mala.Happy) shows a Mala sprite on the right, and left() with an unknown character
        // hides the left portrait.
        Assert.Equal(("Mala", false), (e.RightCharacter.sprite.name, e.LeftCharacter.gameObject.activeSelf));
        Assert.Equal(Color.black.ToString(), e.LeftBG.color.ToString());
        // unlock and unlockNode write to both the live data and the backup.
        Assert.True(e.parserData.LockedDialogues[1].data && e.parserBackup.LockedDialogues[1].data);
        Assert.True(e.parserData.DialogueNodes[1].IsUnlocked && e.parserBackup.DialogueNodes[1].IsUnlocked);
        Assert.Equal((10000, 0, false), (Int("Energy"), Int("Connection"), e.parserData.bools[0].data));

        // OK follows the empty link to Cmd2, where clear() hides the right portrait and
        // BGbedroom() sets the bedroom sprite.
        Ok();
        Assert.False(e.RightCharacter.gameObject.activeSelf);
        Assert.Same(e.LeftBedroom, e.LeftBG.sprite);

        // Entering Start sets the ballroom background and puts Mala on the left.
        e.queuedDial = "Start";
        Do(e.LaunchDialogue);
        Assert.Same(e.LeftBallroom, e.LeftBG.sprite);
        Assert.Equal("Mala", e.LeftCharacter.sprite.name);
        Ok();
        // The first choice in Ball opens the divine message and sets LockedStats[1] to 1, and
        // three DivineSpeak presses page through the message and close the panel.
        Choose(0);
        Assert.True(e.DivineBlanket.transform.parent.gameObject.activeSelf);
        Assert.StartsWith("Don't worry.", e.DivineText.text);
        Assert.Equal(1, e.parserData.LockedStats[1].data);
        Do(e.DivineSpeak);
        Do(e.DivineSpeak);
        Do(e.DivineSpeak);
        Assert.False(e.DivineBlanket.transform.parent.gameObject.activeSelf);
        // Going back and making the same choice again does not reopen the panel.
        Do(e.GoBackToBranch);
        Choose(0);
        Assert.False(e.DivineBlanket.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void Rewind_restores_the_variables_saved_when_the_passage_was_left()
    {
        // Gate -> Fork (the branch) -> Walk (one link) -> Arrive: the branch is two steps back.
        var root = e.MyStory.folders[0];
        var gate = new Passage("Gate", new Vector2(), 60, root) { text = "At the gate." };
        var fork = new Passage("Fork", new Vector2(), 61, root) { text = "Which way?" };
        var walk = new Passage("Walk", new Vector2(), 62, root) { text = "You walk." };
        gate.CreateLink("", 61);
        // Left adds 2 to Connection through its bracketed stat text, and Right changes nothing.
        fork.CreateLink("[Left;0(Connection:2)]", 62);
        fork.CreateLink("[Right]", 62);
        walk.CreateLink("", 63);
        e.MyStory.passages.AddRange(new[] { gate, fork, walk, new Passage("Arrive", new Vector2(), 63, root) { text = "You arrive." } });
        Do(() => e.SelectSlot(1));
        e.queuedDial = "Gate";
        Do(e.LaunchDialogue);
        Ok();
        Choose(0);
        Ok();
        // The run goes Gate, OK, Left to Walk, OK, Arrive, so Connection is now 2.
        Assert.Equal(("You arrive.", 2), (e.dialogueText.text, Int("Connection")));

        // Going back to the branch restores Fork with the variables saved when it was left,
        // Connection 0, and with both choices again.
        Do(e.GoBackToBranch);
        Assert.Equal(("Which way?", 0, 2), (e.dialogueText.text, Int("Connection"), e.choices.Count));
        Choose(0);
        Ok();
        // Stepping back from Arrive restores Walk with the values saved on leaving it, Connection
        // 2, and the visited path now ends at Walk.
        Do(e.GoBackOneStep);
        Assert.Equal(("You walk.", 2), (e.dialogueText.text, Int("Connection")));
        Assert.Equal(new[] { "Gate", "Fork", "Walk" }, e.VisitedPassages.Select(p => p.name));

        // Fast forward from Gate runs through the single links and stops at Fork, the first
        // passage with choices.
        Do(e.LaunchDialogue);
        Do(e.FastForward);
        Assert.Equal(("Fork", 2), (e.VisitedPassages.Last().name, e.choices.Count));

        // A single link shown as a choice leaves nothing to press on, so fast forward stops there.
        gate.links[0].name = "[Open the gate]";
        Do(e.LaunchDialogue);
        Do(e.FastForward);
        Assert.Equal("At the gate.", e.dialogueText.text);
        // Choosing the lone gate choice goes on to Fork and its two choices.
        Choose(0);
        Assert.Equal(("Which way?", 2), (e.dialogueText.text, scene.VisibleChoices().Count));
    }

    [Fact]
    public void Continue_last_replays_the_saved_path_of_the_queued_dialogue()
    {
        ToChoices();
        Choose(0);
        // Another dialogue, Garden Party (unlocked at the end), is entered in between.
        Do(e.tmpLaunchOverMap);
        Pick(1);
        Do(e.LaunchDialogue);
        Do(e.tmpLaunchOverMap);
        Pick(0);
        // LaunchDialLastEntry replays Start and Ball from the saved path and lands on Ball's
        // choices, not on the Garden Party run entered in between.
        Do(e.LaunchDialLastEntry);

        Assert.True(e.DialogueTab.activeSelf);
        Assert.StartsWith("\"Good evening", e.dialogueText.text);
        Assert.Equal(new[] { "Start", "Ball" }, e.VisitedPassages.Select(p => p.name));
        // After the replay, a choice writes no Ball.nav under a slot1/Ball folder.
        Choose(1);
        Assert.False(Saved("slot1/Ball/Ball.nav"));
    }

    [Fact]
    public void Bookmarks_are_saved_listed_loaded_and_deleted()
    {
        ToChoices();
        // The save button stays disabled until the bookmark has a name.
        Do(() => e.LaunchBookmarkSaver(true));
        Assert.False(e.SaveBMBtn.interactable);
        e.BookmarkNameText.text = "Before the ball";
        Assert.True(e.SaveBMBtn.interactable);
        Do(e.SaveBookmark);
        // The first bookmark is number 1, saved as slot1/bookmarks/1.nav, and saving closes the
        // saver.
        Assert.True(Saved("slot1/bookmarks/1.nav"));
        Assert.False(e.BookmarkSaver.activeSelf);
        Choose(0);

        Do(e.tmpLaunchOverMap);
        // The overmap's bookmark button is on once a bookmark exists, and picking the listed
        // bookmark queues its number as the dialogue.
        Assert.True(e.BookMarkBtn.interactable);
        Do(e.tmpLaunchBookmark);
        Assert.Equal("Before the ball", scene.VisibleGrid().Single().GetComponent<SuperTextMesh>().text);
        Pick(0);
        Assert.Equal("1", e.queuedDial);
        // Loading returns to the saved point, Ball's opening lines, even though a choice was made
        // after saving.
        Do(e.LoadBookMark);
        Assert.True(e.DialogueTab.activeSelf);
        Assert.StartsWith("\"Good evening", e.dialogueText.text);

        Do(e.tmpLaunchBookmark);
        Pick(0);
        // Deleting removes the file and returns to the main menu.
        Do(e.DeleteBookMark);
        Assert.False(Saved("slot1/bookmarks/1.nav"));
        Assert.True(e.MenuTab.activeSelf);
    }

    [Fact]
    public void Bookmarks_take_the_lowest_free_number_of_twelve()
    {
        ToChoices();
        // Thirteen saves against a limit of twelve: the last one is refused and the saver stays
        // open.
        for (int i = 1; i <= 13; i++)
        {
            Do(() => e.LaunchBookmarkSaver(true));
            e.BookmarkNameText.text = "Mark " + i;
            Do(e.SaveBookmark);
        }
        Assert.True(e.BookmarkSaver.activeSelf);
        Assert.Equal(12, Directory.GetFiles(Path.Combine(saves, "slot1/bookmarks")).Length);

        // Deleting number 3 frees it, and the next save takes 3 rather than 13, the lowest free
        // number.
        e.queuedDial = "3";
        Do(e.DeleteBookMark);
        Do(() => e.LaunchBookmarkSaver(true));
        e.BookmarkNameText.text = "Again";
        Do(e.SaveBookmark);
        Assert.Contains("Again", File.ReadAllText(Path.Combine(saves, "slot1/bookmarks/3.nav")));
    }

    [Fact]
    public void An_outcome_is_saved_by_the_story_and_replayed()
    {
        ToChoices();
        Choose(0);
        // Choosing the ending saves an outcome named by the story as slot1/Start/1.nav, numbered 1
        // with its custom name.
        var outcome = new MMEngine.BookmarkData();
        SSL.LoadJSON(ref outcome, "slot1/Start/1.nav", true);
        Assert.Equal((1, "Talked until dawn"), (outcome.myNumber, outcome.CustomName));

        Do(e.tmpLaunchOverMap);
        // SkipToCustom replays that outcome's path and lands back on Ball's four choices.
        Do(() => e.SkipToCustom("1"));
        Assert.True(e.DialogueTab.activeSelf);
        Assert.StartsWith("\"Good evening", e.dialogueText.text);
        Assert.Equal(4, e.choices.Count);
    }

    [Fact]
    public void A_cheat_code_is_refused_and_retries_wait_half_a_second()
    {
        // A wrong code is refused with a message and starts a wait during which even another try
        // fails.
        e.CheatCodeInput.text = "abc";
        e.CheckCheatCode();
        Assert.Contains("didn't work", e.CheatConfirm.text);
        Assert.False(e.ActiveCheatPanel.activeSelf);
        Assert.True(e.Rewards.Waiting);
        Assert.False(e.Rewards.TryCheatCode("abc"));
        // The wait is one coroutine: 29 steps leave it running and the 30th ends it.
        Assert.Equal(1, PlayerLoop.coroutineCount);
        for (int i = 0; i < 29; i++)
            PlayerLoop.Step();
        Assert.True(e.Rewards.Waiting);
        PlayerLoop.Step();
        Assert.False(e.Rewards.Waiting);
        // With no cheat on, no cheats are listed and a special name is not applied.
        Assert.Equal("", e.Rewards.ActiveCheats());
        e.SpecialNameSet(e.SpecialName1A);
        Assert.Equal("", e.Rewards.pcName);
    }

    [Fact]
    public void Behind_the_check_cheats_are_listed_and_a_special_name_and_thoughts_reach_the_dialogue()
    {
        // The cheats are switched on directly on the GameVars asset the engine loads from
        // Resources, with no code entered.
        Resources.Load<GameVars>("MM Game Vars").EnableBasicCheats();
        Do(e.RefreshOptionsScreen);
        Assert.True(e.ActiveCheatPanel.activeSelf);
        Assert.Equal("Basic Cheats", e.ActiveCheatList.text);
        Resources.Load<GameVars>("MM Game Vars").EnableMidCheats();
        Assert.Equal("Basic Cheats\nSuper Cheats", e.Rewards.ActiveCheats());

        // With basic cheats on, a special name can be set: its button turns white, the default
        // button dims to half alpha, and Thomas becomes the player name the dialogue fills in.
        Do(() => e.SpecialNameSet(e.SpecialName1A));
        Assert.Equal((Color.white.ToString(), 0.5f), (e.SpecialName1A.color.ToString(), e.SpecialName1Default.color.a));
        Assert.Equal("Thomas", e.Rewards.pcName);
        // An image that is not a special-name button gives an empty result.
        Assert.Empty(e.Rewards.SetSpecialName(e.LeftBG));

        ToChoices();
        Assert.StartsWith("\"Good evening, Thomas,\"", e.dialogueText.text);
        Assert.True(e.LeftThoughtBubble.gameObject.activeSelf);
        Assert.Equal("Please ask me to dance.", e.LeftThoughtText.text);
        Assert.True(e.parserData.LockedDialogues[2].data && e.parserData.LockedDialogues[3].data);
        Assert.Equal(1, e.parserData.LockedStats[0].data);
    }

    [Fact]
    public void PlayBGM_cross_fades_to_the_clip_and_presses_play_the_press_sound()
    {
        // PlayBGM fades the new clip in on the second source while the first fades out; after the
        // frames the new source is at full volume and the old one near silent.
        Do(() => e.PlayBGM("Waltz"));
        Assert.Equal("Waltz", e.activeBgm.clip.name);
        Assert.Same(e.bgm2, e.activeBgm);
        Assert.True(e.activeBgm.volume >= e.bgmVolume);
        Assert.True(e.bgm.volume < 0.02f);
        // A clip name that Resources lacks leaves the playing clip as it was.
        Do(() => e.PlayBGM("Missing"));
        Assert.Equal("Waltz", e.activeBgm.clip.name);

        // A button press plays BtnPressSound as a one-shot.
        Do(e.tmpLaunchOptions);
        Assert.Same(e.BtnPressSound, e.SFX.lastOneShot);
    }

    [Fact]
    public void BackupLocks_and_LoadLocks_only_ever_unlock_and_raise()
    {
        DefaultParser data = e.parserData, backup = e.parserBackup;
        data.LockedDialogues[0].data = true;
        data.LockedStats[0].data = 2;
        backup.LockedStats[0].data = 5;
        data.LockedStats[1].data = 3;
        data.DialogueNodes[1].IsUnlocked = true;
        // BackupLocks merges data into the backup without lowering anything. The unlock and the
        // node carry over, LockedStats[0] keeps the backup's higher 5 over 2, and LockedStats[1]
        // takes data's 3.
        e.BackupLocks();
        Assert.Equal((true, 5, 3, true), (backup.LockedDialogues[0].data, backup.LockedStats[0].data, backup.LockedStats[1].data, backup.DialogueNodes[1].IsUnlocked));

        data.LockedDialogues[0].data = false;
        data.LockedStats[0].data = 1;
        data.LockedStats[1].data = 4;
        data.DialogueNodes[1].IsUnlocked = false;
        // After data drops everything, backing up again lowers nothing and only raises stat 1 to
        // 4. LoadLocks then raises data from the backup, so data ends at true, 5, 4 and unlocked.
        e.BackupLocks();
        e.LoadLocks();
        Assert.Equal((true, 5, 4, true), (data.LockedDialogues[0].data, data.LockedStats[0].data, data.LockedStats[1].data, data.DialogueNodes[1].IsUnlocked));
        Assert.Equal(4, backup.LockedStats[1].data);
    }

    [Fact]
    public void AdjustStats_matches_names_inside_keys_and_pronouns_need_a_known_value()
    {
        var choice = e.ChoiceListPrefab.GetComponent<ChoiceBtn>();
        choice.MMgr = e;
        // Keys match names whatever their case and also match names contained in a longer key.
        // connection sets Connection, MaxEnergy takes 5 from Energy's 10000, and metMala sets
        // bools[0] true. Ready:maybe leaves bools[1] false, and unknown or empty entries are
        // skipped.
        choice.adjustStats("connection:2,Patience:0,metMala:TRUE,Ready:maybe,bogus:1,,MaxEnergy:-5");
        Assert.Equal((2, 0, 9995), (Int("Connection"), Int("Patience"), Int("Energy")));
        Assert.Equal((true, false), (e.parserData.bools[0].data, e.parserData.bools[1].data));
        Assert.Equal("+ Connection\n- Patience\n- Energy\n", e.LeftSTAT.text);

        // An unknown value such as them makes adjustPronouns fail. Entries naming no gender, such
        // as Connection:1, are skipped, and She sets theirGender to Female while yourGender stays
        // Male.
        Assert.False(e.adjustPronouns("yourGender:them,Connection:1"));
        Assert.True(e.adjustPronouns("Connection:1,theirGender:She"));
        Assert.Equal((DefaultParser.Gender.Male, DefaultParser.Gender.Female), (e.parserData.yourGender, e.parserData.theirGender));
    }
}
