using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Supporter rewards: the cheat tiers unlocked in GameVars and the special names they allow. No code
/// is accepted here; a tier is unlocked only through GameVars.
/// </summary>
public class SupporterRewards
{
    public string pcName = "";
    public bool Waiting;

    List<Dictionary<Image, string>> specialNames;
    MMEngine engine;
    GameVars vars;

    public SupporterRewards(List<Dictionary<Image, string>> specialNames, MMEngine engine)
    {
        this.specialNames = specialNames;
        this.engine = engine;
        vars = Resources.Load<GameVars>("MM Game Vars");
    }

    public bool BasicCheats { get { return vars.BasicCheats(); } }
    public bool SuperCheats { get { return vars.MidCheats(); } }

    /// <summary>
    /// The supporter check: the project holds no supporter code, so every code is refused, and a
    /// retry within half a second is refused at once.
    /// </summary>
    public bool TryCheatCode(string code)
    {
        if (Waiting)
            return false;
        engine.StartCoroutine(engine.PreventCheatOverload());
        return false;
    }

    public string ActiveCheats()
    {
        var lines = new List<string>();
        if (BasicCheats)
            lines.Add("Basic Cheats");
        if (SuperCheats)
            lines.Add("Super Cheats");
        return string.Join("\n", lines);
    }

    /// <summary>
    /// While a tier is unlocked, takes the name that the button's group gives it and returns the
    /// group's buttons; otherwise changes nothing and returns none.
    /// </summary>
    public IEnumerable<Image> SetSpecialName(Image button)
    {
        if (!BasicCheats && !SuperCheats)
            return new Image[0];
        foreach (Dictionary<Image, string> group in specialNames)
        {
            if (group.ContainsKey(button))
            {
                pcName = group[button];
                return group.Keys.ToList();
            }
        }
        return new Image[0];
    }
}
