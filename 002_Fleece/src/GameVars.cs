/*
 * Records and checks two levels of supporter cheats on a ScriptableObject asset. Enabling a level
 * stores the MD5 hex digest of that level's ID, which is a fixed prefix joined with
 * Application.version. Checking a level recomputes the digest and compares it with the stored one.
 * The stored strings start empty and a digest is never empty, so a level reads as enabled only
 * after its Enable call under the same version.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

[CreateAssetMenu(order=1,menuName = ("Matchmaker/GameVars"),fileName="MM Game Vars")]
public class GameVars : ScriptableObject
{
    //Support
    [Header("Supporter Tracking")]
    private string BasicSupport = "";
    private string MidSupport = "";

    public void EnableBasicCheats()
    {
        BasicSupport = Md5Sum(GetBasicID());
    }

    public bool BasicCheats()
    {
        return BasicSupport == Md5Sum(GetBasicID());
    }

    public void EnableMidCheats()
    {
        MidSupport = Md5Sum(GetMidID());
    }

    public bool MidCheats()
    {
        return MidSupport == Md5Sum(GetMidID());
    }

    private string GetBasicID()
    {
        string basicID = "buttle"+Application.version;
        return basicID; 
    }

    private string GetMidID()
    {
        string midID = "stampig"+Application.version;
        return midID;
    }

    /// <summary>
    /// Each hash byte becomes two lowercase hex digits, giving a 32-character string.
    /// </summary>
    public string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
        string retrn ="";
        for(int i = 0; i < hashBytes.Length; i++)
            retrn+=Convert.ToString(hashBytes[i], 16).PadLeft(2,'0');
        return retrn.PadLeft(32,'0');
    }
}
