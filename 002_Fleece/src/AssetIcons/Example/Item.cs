/*
 * Defines an item asset, creatable from the asset menu, whose Icon sprite carries the AssetIcon
 * attribute.
 */
using UnityEngine;

namespace AssetIcons.Example
{
    [CreateAssetMenu (menuName="AssetIcons-Example/Item")]
    public class Item: ScriptableObject
    {
        [AssetIcon]
        public Sprite Icon;
        [Header("General")]
        public string Name="New Item";
        [Space]
        public int StackSize=1;
        public float Value=100;
    }
}
