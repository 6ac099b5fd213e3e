// Stand-in for the Super Text Mesh asset: a text with its size. There is no typewriter here, so
// reading stays false and a text is whole as soon as it is set.
using UnityEngine;

public class SuperTextMesh : Behaviour
{
    public string text = "";
    public float size = 32f;
    public bool reading;

    /// <summary>
    /// The bottom right corner of the laid out text, one size per line below the top.
    /// </summary>
    public Vector3 rawBottomRightTextBounds => new Vector3(0f, -size * ((text ?? "").Split('\n').Length), 0f);

    public void Rebuild()
    {
    }

    public void SkipToEnd()
    {
        reading = false;
    }
}
