/*
 * Declares an empty marker attribute, applicable once per method, property or field.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field, AllowMultiple = false)]
public class AssetIconAttribute : PropertyAttribute
{
}
