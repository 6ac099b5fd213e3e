// Stand-in for Unity's UI package (UnityEngine.UI): the parts the game's scripts set and read.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    /// <summary>
    /// Unlike Unity's Button, this one has no onClick event, and image is a plain field that is
    /// null until set.
    /// </summary>
    public class Button : Behaviour
    {
        public bool interactable = true;
        public Image image;
    }

    /// <summary>
    /// Unlike Unity's ScrollRect, this one has no members.
    /// </summary>
    public class ScrollRect : Behaviour { }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
    }

    public class InputField : Behaviour
    {
        public class OnChangeEvent
        {
            readonly List<Action<string>> listeners = new List<Action<string>>();

            public void AddListener(Action<string> listener)
            {
                listeners.Add(listener);
            }

            public void RemoveListener(Action<string> listener)
            {
                listeners.Remove(listener);
            }

            internal void Invoke(string value)
            {
                foreach (Action<string> listener in listeners.ToArray())
                {
                    listener(value);
                }
            }
        }

        string current = "";
        public readonly OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>
        /// Setting a different text calls onValueChanged, as typing does.
        /// </summary>
        public string text
        {
            get { return current; }
            set
            {
                if (current == value)
                {
                    return;
                }
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
