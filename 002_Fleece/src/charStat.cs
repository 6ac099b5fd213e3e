/*
 * Holds a character's name, portraits and two integer stats as one serializable record.
 */
using UnityEngine;

[System.Serializable]
public class charStat
{
    public string charName;
    public PortraitList[] myPortraits;

    [Header("Stats")]
    public int Connection;
    public int Patience;
}
