using UnityEngine;
using Febucci.UI;
using System.Text.RegularExpressions; // for regex

public class ChoiceBtn : MonoBehaviour
{
    //for calling
    public int choiceNmbr;
    public string HoverData;
    
    //for pressing
    public string onCompleteFunction;
    public int energyCost;
    public MMEngine MMgr;
    //call when button is pressed on the game
    public void SelectChoice()
    {
        // The choice is recorded before the attempt progresses, so ProgressAttempt can read it.
        MMgr.selectedChoice = choiceNmbr;
        // Clears the hover hint so it doesn't stay on screen after the button is used.
        MMgr.MouseoverContent.text = null;
        MMgr.MouseoverContent.Rebuild();
        spendEnergy(energyCost);
        // if something like "Pro=She" was pressed
        if(MMgr.adjustPronouns(onCompleteFunction))
            MMgr.ProgressAttempt(true);
        else
        {
            MMgr.ProgressAttempt(true);
            adjustStats(onCompleteFunction);
        }
    }

    // calculate energy once we're free to
    public void spendEnergy(int amt)
    {
        // A cost of zero or less spends nothing and shows no notice.
        if(amt>0)
        {
            //nice for loop. I like these don't you?
            foreach (Fleece.DefaultParser.IntData myIntData in MMgr.parserData.ints)
            {
                // Only the first int named exactly "Energy" is reduced.
                if(myIntData.name=="Energy")
                {
                    myIntData.data-=energyCost;
                    PopupText(true,"- Energy");
                    break;
                }
            }
        }
    }

    // Notifies the player
    // that a character has gained/lost a stat
    public void PopupText(bool LeftNotif, string notifText)
    {
        if(LeftNotif)
        {
            MMgr.LeftSTAT.text+=notifText + "\n";
            MMgr.LeftSTAT.Rebuild();
        }
        else
        {
            MMgr.RightSTAT.text+=notifText + "\n";
            MMgr.RightSTAT.Rebuild();
        }
    }

    /// <summary>
    /// Expects "stat:amount" pairs separated by commas, e.g. "Connection:2,Patience:-1". Each pair
    /// needs a colon, and int amounts must parse as integers or int.Parse throws.
    /// </summary>
    public void adjustStats(string commandList)
    {
        // first step is to be able to sort all
        // of the individual commands
        string[] commands = commandList.Split(',');
        // once that's been sorted out
        // we'll loop through each of those so we can calculate how much to change things
        // and it's probably easier to loop through what needs to be changed
        // BCUZ I dOnT WaNnA RuN ThRoUGh All OF ThE ViD vAriAblES +_+
        for (int i = 0; i < commands.Length; i++)
        {
            /// split each command
            /// stat:amount
            string[] breakMod = commands[i].Split(':');
            bool found = false;

            // nice for loop, I do like these.
            // Let me know what you like about 'em, OwO
            foreach (Fleece.DefaultParser.IntData myIntData in MMgr.parserData.ints)
            {
                // The variable name is used as the regex pattern, so it matches anywhere inside
                // the key, ignoring case. "Energy" would also match "MaxEnergy"; where a longer
                // name matches too, that one is meant and this one is passed over.
                if (Regex.IsMatch(breakMod[0], myIntData.name,RegexOptions.IgnoreCase) && !System.Array.Exists(MMgr.parserData.ints, other => other.name.Length > myIntData.name.Length && Regex.IsMatch(breakMod[0], other.name, RegexOptions.IgnoreCase)))
                {
                    found = true;
                    int amount = int.Parse(breakMod[1]);
                    myIntData.data+=amount;

                    string notif="";
                    // An amount of zero shows "- ", the same as a loss.
                    if(amount>0)
                        notif = "+ ";
                    else
                        notif = "- ";
                    PopupText(true,notif+myIntData.name);
                    break;
                }
            }

            
            // This loop also runs when an int already matched, so a key can set both an int and a
            // bool.
            foreach (Fleece.DefaultParser.BoolData myBoolData in MMgr.parserData.bools)
            {
                if (Regex.IsMatch(breakMod[0], myBoolData.name,RegexOptions.IgnoreCase) && !System.Array.Exists(MMgr.parserData.bools, other => other.name.Length > myBoolData.name.Length && Regex.IsMatch(breakMod[0], other.name, RegexOptions.IgnoreCase)))
                {
                    found = true;
                    // A value other than true or false leaves the bool unchanged.
                    if(Regex.IsMatch(breakMod[1], "true",RegexOptions.IgnoreCase))
                    {
                        myBoolData.data=true;
                        break;
                    }
                    else if (Regex.IsMatch(breakMod[1], "false",RegexOptions.IgnoreCase))
                    {
                        myBoolData.data=false;
                        break;
                    }
                    break;
                }
            }

            //if an errar is activated
            if(!found && breakMod[0]!="")
            {
                Debug.Log("the variable " + breakMod[0] + " is invalid, please make sure it uses the right case");
            }
        }
    }
    public void HoverOverActivation()
    {
        MMgr.MouseoverContent.text=HoverData;
        MMgr.MouseoverContent.Rebuild();
    }
}
