/*
 * Defines a prop asset that holds one sprite marked AssetIcon.
 */
using UnityEngine;

namespace AssetIcons.Example
{
    [CreateAssetMenu(menuName = "AssetIcons-Example/Prop")]
    public class Prop : ScriptableObject
    {
        [AssetIcon]
        public Sprite icon;
    }
}
