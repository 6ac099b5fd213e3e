/*
 * Names a portrait sprite, and lets a Character asset hold several of these alongside its icon.
 */
using UnityEngine;

[System.Serializable]
public class PortraitList
{
    public string pName;
    public Sprite Portrait;
}

  [CreateAssetMenu]
  public class Character : ScriptableObject {
      [Header("Default")]
      [AssetIcon] public Sprite icon;

      public PortraitList[] myPortraits;
  }
