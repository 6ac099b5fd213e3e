// Stand-in for Unity's assets, Resources, audio and application services, Debug, Screen, Canvas and
// the inspector attributes (UnityEngine). Art and sound are blank placeholders named after their
// files; audio is silent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture2D : Object { }
    public class Font : Object { }
    public class TextAsset : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        /// <summary>
        /// The clip last played with PlayOneShot.
        /// </summary>
        public AudioClip lastOneShot;

        /// <summary>
        /// Play and Stop do nothing here, unlike Unity's AudioSource, which starts and stops the
        /// clip; volume and clip are only stored.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            lastOneShot = oneShot;
        }
    }

    /// <summary>
    /// Reads a Resources folder: a ScriptableObject asset is a JSON file, path.json, that names its
    /// class in m_Script; any other file is a blank placeholder named after it. One path always
    /// gives the same object.
    /// </summary>
    public static class Resources
    {
        static string root = "";
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// The Resources folder; setting it forgets what was loaded.
        /// </summary>
        public static string folder
        {
            set
            {
                root = value;
                loaded.Clear();
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(root, Clean(path));
            if (!Directory.Exists(dir))
            {
                return new T[0];
            }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(root, f))
                .Select(f => Path.ChangeExtension(f, null).Replace('\\', '/'))
                .Distinct().OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(f, typeof(T))).OfType<T>().ToArray();
        }

        internal static Object Load(string path, Type type)
        {
            path = Clean(path);
            if (loaded.TryGetValue(path, out Object known))
            {
                return type.IsInstanceOfType(known) ? known : null;
            }
            string file = Path.Combine(root, path);
            string dir = Path.GetDirectoryName(file);
            Object asset = null;
            if (File.Exists(file + ".json"))
            {
                string json = File.ReadAllText(file + ".json");
                string script = (string)JObject.Parse(json)["m_Script"];
                Type scriptType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).FirstOrDefault(t => t != null);
                asset = ScriptableObject.CreateInstance(scriptType);
                Remember(path, asset);
                JsonUtility.FromJsonOverwrite(json, asset);
            }
            else if (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0 && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = (Object)Activator.CreateInstance(type);
                Remember(path, asset);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        internal static string PathOf(Object asset)
        {
            return asset == null ? null : loaded.FirstOrDefault(p => p.Value == asset).Key;
        }

        static void Remember(string path, Object asset)
        {
            asset.name = Path.GetFileName(path);
            loaded[path] = asset;
        }

        static string Clean(string path)
        {
            return string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        /// <summary>
        /// Always the same version here, unlike Unity, where Application.version gives the version
        /// set in the project.
        /// </summary>
        public static string version => "1.0";
        /// <summary>
        /// Where SSL keeps the saves; the example and the tests set it.
        /// </summary>
        public static string persistentDataPath { get; set; } = "";
        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("log: " + message);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1080 here, unlike Unity, where Screen.height is the current screen height in
        /// pixels.
        /// </summary>
        public static int height => 1080;
    }

    public static class Canvas
    {
        /// <summary>
        /// Does nothing here; Unity's ForceUpdateCanvases brings the layout of every canvas up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class PropertyAttribute : Attribute { }
    /// <summary>
    /// These attributes drop their arguments, unlike Unity's, which keep them in fields such as
    /// header and tooltip.
    /// </summary>
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class SpaceAttribute : PropertyAttribute { }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public class HideInInspector : Attribute { }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
