// The start: builds the game's scene and plays it from standard input, one command a line (see the
// README). After each command it runs the frames and prints what a player would see.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each command names either a special action (choose, hover, pick, type) or a public MMEngine
/// method, found by its name and by whether it takes one argument or none. Before a method runs,
/// the button listed for it in buttons must be shown and pressable, as must any choice or grid
/// button pressed. Otherwise Press returns a reason, which Main prints without running frames.
/// Argument parses the argument by parameter type, and an exception from the game's method is
/// printed while the command still counts as done.
/// </summary>
static class Program
{
    // The button that calls each method, where the game's code makes that button hidden or unpressable.
    static readonly (string method, string button)[] buttons =
    {
        ("LaunchDialogue", "EnterTimelineBtn"), ("LaunchDialLastEntry", "ContinueLastBtn"), ("tmpLaunchBookmark", "BookMarkBtn"),
        ("SaveBookmark", "SaveBMBtn"), ("ProgressAttempt", "ContinueBtn"), ("DeleteSlotData", "Slot{0}DelBtn"),
    };

    static int Main(string[] args)
    {
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        string saves = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MMEngine");
        // Options come in pairs. A trailing option with no value is ignored, so a lone --saves
        // keeps the default, and an unknown option exits with code 2.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--resources") resources = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--saves") saves = Path.GetFullPath(args[i + 1]);
            else
            {
                Console.Error.WriteLine("usage: [--resources FOLDER] [--saves FOLDER]");
                return 2;
            }
        }
        bool quit = false;
        // Application.Quit raises quitting, which sets quit; the loop then stops before reading
        // another line.
        Application.quitting += () => quit = true;
        var scene = new GameScene(resources, saves);
        scene.Start();
        Console.WriteLine(scene.Show());
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
                continue;
            Console.WriteLine("> " + line);
            string refusal = Press(scene, line.Trim());
            // A refused command runs no frames, so nothing moves and no new screen is printed.
            if (refusal != null)
            {
                Console.WriteLine("refused: " + refusal);
                continue;
            }
            scene.Frames();
            Console.WriteLine(scene.Show());
        }
        return 0;
    }

    /// <summary>
    /// Presses what the command names; gives the reason when it can't be pressed.
    /// </summary>
    static string Press(GameScene scene, string line)
    {
        MMEngine e = scene.engine;
        // The line splits into at most two parts: "type BookmarkNameText My name" gives "type" and
        // "BookmarkNameText My name".
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : null;
        int n;
        switch (words[0])
        {
            case "choose":
            case "hover":
                var choices = scene.VisibleChoices();
                if (!int.TryParse(arg, out n) || n < 0 || n >= choices.Count)
                    return "there is no choice " + arg;
                Button choice = choices[n];
                // A hover reaches a shown choice even where it can't be pressed.
                string refusedChoice = words[0] == "hover" && choice.gameObject.activeSelf ? null : Refusal(choice, "choice " + n);
                if (refusedChoice == null && words[0] == "hover")
                    choice.GetComponent<ChoiceBtn>().HoverOverActivation();
                else if (refusedChoice == null)
                    choice.GetComponent<ChoiceBtn>().SelectChoice();
                return refusedChoice;
            case "pick":
                var grid = scene.VisibleGrid();
                if (!int.TryParse(arg, out n) || n < 0 || n >= grid.Count)
                    return "there is no button " + arg + " on this page";
                Button node = grid[n];
                string refused = Refusal(node, "button " + n);
                if (refused == null)
                    node.GetComponent<OvermapBtn>().SelectDial();
                return refused;
            case "type":
                // The argument is split again into a field name and text, with empty text if none
                // is given. The field must be an InputField or TMP_InputField, and no visibility
                // check is made.
                string[] field = (arg ?? "").Split(' ', 2);
                object input = typeof(MMEngine).GetField(field[0])?.GetValue(e);
                string text = field.Length > 1 ? field[1] : "";
                if (input is InputField inputField)
                    inputField.text = text;
                else if (input is TMP_InputField tmpInput)
                    tmpInput.text = text;
                else
                    return field[0] + " is not an input field";
                return null;
        }
        // A command with an argument finds a one-parameter method, and one without finds a
        // parameterless method; among same-named methods with that count, the first is taken.
        MethodInfo method = typeof(MMEngine).GetMethods().FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == (arg == null ? 0 : 1));
        if (method == null)
            return "no button calls " + line;
        if (method.Name == "SetPCName")
            return "no button calls SetPCName: the special name is a supporter reward, chosen through SpecialNameSet";
        string button = buttons.FirstOrDefault(b => b.method == method.Name).button;
        FieldInfo buttonField = button == null ? null : typeof(MMEngine).GetField(string.Format(button, arg));
        string refusal = buttonField == null ? null : Refusal((Button)buttonField.GetValue(e), buttonField.Name);
        if (refusal != null)
            return refusal;
        object[] values;
        try
        {
            // A parse failure becomes a refusal; Argument runs only for a one-parameter method, so
            // arg is never null here.
            values = method.GetParameters().Select(p => Argument(p.ParameterType, arg, e)).ToArray();
        }
        catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
        {
            return method.Name + " can't take " + arg;
        }
        try
        {
            method.Invoke(e, values);
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine("error: " + ex.InnerException);
        }
        return null;
    }

    static object Argument(Type type, string arg, MMEngine e)
    {
        if (type == typeof(int)) return int.Parse(arg);
        if (type == typeof(bool)) return bool.Parse(arg);
        if (type.IsEnum) return Enum.Parse(type, arg);
        // An Image parameter takes the name of an MMEngine field, such as LeftCharacter; any other
        // name throws ArgumentException, which Press turns into a refusal.
        if (type == typeof(Image)) return typeof(MMEngine).GetField(arg)?.GetValue(e) as Image ?? throw new ArgumentException(arg);
        return arg;
    }

    static string Refusal(Button b, string name)
    {
        // Hidden is tested first, and only activeSelf is read, so an inactive parent causes no
        // refusal.
        if (!b.gameObject.activeSelf)
            return name + " is hidden";
        if (!b.interactable)
            return name + " is not pressable";
        return null;
    }
}
