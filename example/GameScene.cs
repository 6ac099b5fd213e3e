// Does Unity's part for the game: builds MMEngine's scene from its fields, wires it to the Fleece
// settings from Resources, starts it and steps its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fleece;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resets the static state left by any earlier session, then fills each public MMEngine field not
/// marked HideInInspector with a named placeholder of its type and adds the few parents and
/// components the engine expects. Start must follow the constructor to wake the behaviours. After
/// each action the caller runs Frames, which steps until no coroutine is left, then Show, which
/// reads back only what is active. VisibleChoices and VisibleGrid give buttons in child order, the
/// indices that commands use.
/// </summary>
public class GameScene
{
    public readonly MMEngine engine;

    /// <summary>
    /// Builds the scene as a fresh play session: no engine instance, reward or settings kept from an
    /// earlier one.
    /// </summary>
    public GameScene(string resourcesFolder, string saveFolder)
    {
        // Must come before any GameObject is made, since each one registers itself with
        // PlayerLoop; otherwise the old scene's objects would keep being stepped.
        PlayerLoop.Clear();
        // Setting the folder also empties the Resources cache of the earlier scene.
        Resources.folder = resourcesFolder;
        Application.persistentDataPath = saveFolder;
        Story.settings = null;
        MMEngine.Instance = null;
        // _rewards is private static, so only reflection reaches it; GetField gives null if there
        // is no such field, and SetValue then throws.
        typeof(MMEngine).GetField("_rewards", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        engine = new GameObject("MMEngine").AddComponent<MMEngine>();
        // Transform is tested before Component because a Transform is itself a Component, and Make
        // would add a second one; field types not matched here keep their defaults.
        foreach (FieldInfo f in typeof(MMEngine).GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsDefined(typeof(HideInInspector))))
        {
            Type t = f.FieldType;
            if (t == typeof(GameObject))
                f.SetValue(engine, new GameObject(f.Name));
            else if (t == typeof(Transform))
                f.SetValue(engine, new GameObject(f.Name).transform);
            else if (typeof(Component).IsAssignableFrom(t))
                f.SetValue(engine, Make(f.Name, t));
            else if (t == typeof(Sprite) || t == typeof(AudioClip))
            {
                var placeholder = (UnityEngine.Object)Activator.CreateInstance(t);
                placeholder.name = f.Name;
                f.SetValue(engine, placeholder);
            }
        }
        // Every public field ending in Tab is cast to GameObject, as is BookmarkSaver, so each
        // must hold one by now; only MenuTab stays active, so the scene opens on it.
        foreach (FieldInfo f in typeof(MMEngine).GetFields().Where(f => f.Name.EndsWith("Tab") || f.Name == "BookmarkSaver"))
            ((GameObject)f.GetValue(engine)).SetActive(f.Name == "MenuTab");

        engine.TreeSet = new[] { "TreeLeft", "TreeMiddle", "TreeRight" }.Select(n => Make(n, typeof(Image)).gameObject).ToArray();
        // No field keeps DivineOverlay: while it is inactive, the blanket and window under it are
        // inactive in the hierarchy, and Show finds it as DivineBlanket's parent.
        var divine = new GameObject("DivineOverlay");
        divine.SetActive(false);
        engine.DivineBlanket.transform.SetParent(divine.transform);
        engine.DivineWindow.transform.SetParent(divine.transform);
        engine.DivineText.transform.SetParent(engine.DivineWindow.transform);
        engine.choiceParent.SetParent(engine.choiceBox.transform);
        engine.OvermapGrid.AddComponent<GridLayoutGroup>();
        engine.ChoiceListPrefab.gameObject.AddComponent<ChoiceBtn>();
        // Button and text share the prefab's GameObject, as VisibleGrid and Show expect;
        // Instantiate remaps these references, so each clone's myBtn and myTxt are its own.
        engine.OvermapPrefab.myBtn = AddButton(engine.OvermapPrefab.gameObject);
        engine.OvermapPrefab.myTxt = engine.OvermapPrefab.gameObject.AddComponent<SuperTextMesh>();
        engine.OptionsText.size = 45;

        engine.MyStory = Story.settings.activeStory;
        engine.parserData = (DefaultParser)Story.settings.parser;
        engine.parserBackup = ScriptableObject.CreateInstance<DefaultParser>();
    }

    static Component Make(string name, Type type)
    {
        var go = new GameObject(name);
        return type == typeof(Button) ? AddButton(go) : go.AddComponent(type);
    }

    static Button AddButton(GameObject go)
    {
        Button b = go.AddComponent<Button>();
        b.image = go.AddComponent<Image>();
        return b;
    }

    /// <summary>
    /// Awake and OnEnable, then frames until the trees have faded in.
    /// </summary>
    public void Start()
    {
        PlayerLoop.StartScene();
        Frames();
    }

    /// <summary>
    /// Steps frames until no coroutine is left, at least one and at most 2000.
    /// </summary>
    public void Frames()
    {
        int n = 0;
        // At least one step runs even with no coroutine, so Start and Update still run after each
        // command. The loop stops once n reaches 2000, after 2000 steps, which is about 33 s of
        // game time at 1/60 s a frame.
        do
        {
            PlayerLoop.Step();
        } while (PlayerLoop.coroutineCount > 0 && ++n < 2000);
    }

    public List<Button> VisibleGrid()
    {
        GameObject grid = engine.OverMapTab.activeSelf ? engine.OvermapGrid : engine.BookmarkGrid;
        return grid.transform.Cast<Transform>().Select(t => t.GetComponent<OvermapBtn>().myBtn).ToList();
    }

    /// <summary>
    /// The choice buttons on screen: those under choiceParent while the choice box shows. MMEngine's
    /// choices list is emptied after a choice even when the next passage has put up its own.
    /// </summary>
    public List<Button> VisibleChoices()
    {
        // A hidden choiceBox gives an empty list, so no index is valid; otherwise indices follow
        // child order under choiceParent.
        return engine.choiceBox.activeSelf ? engine.choiceParent.Cast<Transform>().Select(t => t.GetComponent<Button>()).ToList() : new List<Button>();
    }

    /// <summary>
    /// What a player would see.
    /// </summary>
    public string Show()
    {
        var e = engine;
        var lines = new List<string>();
        var tabs = typeof(MMEngine).GetFields().Where(f => f.Name.EndsWith("Tab") && ((GameObject)f.GetValue(e)).activeSelf);
        lines.Add("tabs: " + string.Join(", ", tabs.Select(f => f.Name)));
        if (e.DialogueTab.activeSelf)
        {
            lines.Add("text: " + e.dialogueText.text);
            List<Button> choices = VisibleChoices();
            for (int i = 0; i < choices.Count; i++)
            {
                Button b = choices[i];
                lines.Add("choice " + i + ": " + b.transform.GetChild(0).GetComponent<SuperTextMesh>().text + " [" + ChoiceState(b) + "]");
            }
            if (e.ContinueBtn.gameObject.activeSelf)
                lines.Add("button: " + e.continueTxt.text);
            // Both stat texts become one line: "HP 3\nGold 5\n" and "" give "HP 3, Gold 5".
            Add(lines, "stats: ", (e.LeftSTAT.text + e.RightSTAT.text).Trim().Replace("\n", ", "));
            lines.Add("portraits: left " + Art(e.LeftCharacter) + ", right " + Art(e.RightCharacter) + "; background " + e.LeftBG.color + " " + e.LeftBG.sprite);
            if (e.LeftThoughtBubble.gameObject.activeSelf)
                lines.Add("left thinks: " + e.LeftThoughtText.text);
            if (e.RightThoughtBubble.gameObject.activeSelf)
                lines.Add("right thinks: " + e.RightThoughtText.text);
            Add(lines, "hover: ", e.MouseoverContent.text);
            lines.Add("back to overmap: " + (e.BackToOvermap.image.color.ToString() == Color.green.ToString() ? "green" : "white"));
        }
        if (e.DivineBlanket.transform.parent.gameObject.activeSelf)
            lines.Add("divine window: " + e.DivineText.text);
        if (e.OverMapTab.activeSelf || e.BookmarkTab.activeSelf)
        {
            List<Button> nodes = VisibleGrid();
            for (int i = 0; i < nodes.Count; i++)
                lines.Add("node " + i + ": " + nodes[i].GetComponent<SuperTextMesh>().text + " [" + Pressable(nodes[i]) + "]");
        }
        if (e.OverMapTab.activeSelf)
            lines.Add("enter " + Pressable(e.EnterTimelineBtn) + ", continue " + Pressable(e.ContinueLastBtn) + ", bookmarks " + Pressable(e.BookMarkBtn));
        if (e.BookmarkSaver.activeSelf)
            lines.Add("bookmark saver: \"" + e.BookmarkNameText.text + "\", save " + Pressable(e.SaveBMBtn));
        if (e.SlotTab.activeSelf)
            lines.Add("slot delete buttons: " + string.Join(" ", new[] { e.Slot1DelBtn, e.Slot2DelBtn, e.Slot3DelBtn }.Select(b => b.gameObject.activeSelf ? "shown" : "-")));
        if (e.OptionsTab.activeSelf)
        {
            lines.Add(e.OptionsText.text.Replace("\n\n", " | "));
            Add(lines, "cheat: ", e.CheatConfirm.text);
            if (e.ActiveCheatPanel.activeSelf)
                Add(lines, "active cheats: ", e.ActiveCheatList.text.Replace("\n", ", "));
        }
        // Each one-shot is reported once and then cleared, so it appears only in the Show after it
        // played; a second Show with no frames between leaves it out.
        if (e.SFX.lastOneShot != null)
            lines.Add("sound: " + e.SFX.lastOneShot);
        e.SFX.lastOneShot = null;
        // Volume prints with two decimals, so 0.5 shows as "0.50"; with no activeBgm the line is
        // left out.
        Add(lines, "music: ", e.activeBgm == null ? "" : e.activeBgm.clip + " at " + e.activeBgm.volume.ToString("0.00"));
        return string.Join("\n", lines);
    }

    /// <summary>
    /// A choice button is hidden, locked (disabled, with the lock shown), not pressable or pressable.
    /// </summary>
    public static string ChoiceState(Button b)
    {
        if (!b.gameObject.activeSelf)
            return "hidden";
        // Child 0 holds the text, and that child's own child 0 is the lock; the lock is tested
        // before interactable, so a locked choice reads locked either way.
        if (b.transform.GetChild(0).GetChild(0).gameObject.activeSelf)
            return "locked";
        return Pressable(b);
    }

    static void Add(List<string> lines, string label, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            lines.Add(label + value);
    }

    static string Art(Image image)
    {
        return image.gameObject.activeSelf ? image.sprite + "" : "-";
    }

    static string Pressable(Button b)
    {
        return b.interactable ? "pressable" : "not pressable";
    }
}
