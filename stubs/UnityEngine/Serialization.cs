// Stand-in for Unity's serializer (UnityEngine and UnityEngine.Serialization): which fields Unity keeps,
// the defaults it gives them, and JSON by Unity's rules, handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is dropped here. Unity keeps it and loads data saved under that name into
        /// this field, so with this stub a renamed field found under its old key keeps the value it
        /// was created with.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    internal static class SerializedFields
    {
        /// <summary>
        /// Public fields and [SerializeField] ones, not static, readonly or [NonSerialized].
        /// </summary>
        public static IEnumerable<FieldInfo> Of(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Any field type passes here. Unity also skips fields whose type it cannot
                    // serialize, such as dictionaries.
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>
        /// Unity never leaves a serialized string, list or array null.
        /// </summary>
        public static void ApplyDefaults(object target)
        {
            foreach (FieldInfo f in Of(target.GetType()))
            {
                if (f.GetValue(target) != null)
                {
                    continue;
                }
                // Null fields of other serializable classes stay null here, whereas Unity gives
                // them a new instance.
                if (f.FieldType == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (f.FieldType.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
                }
            }
        }

        /// <summary>
        /// A plain serializable object as Unity makes it: by its parameterless constructor where it
        /// has one, else without a constructor; then the defaults above.
        /// </summary>
        public static object New(Type type)
        {
            object o = type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            ApplyDefaults(o);
            return o;
        }

        /// <summary>
        /// Copies the serialized fields of a cloned component; references found in map are pointed
        /// at their clones, and lists and arrays are copied.
        /// </summary>
        public static void Copy(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Of(from.GetType()))
            {
                object value = f.GetValue(from);
                if (value is IList list && f.FieldType != typeof(string))
                {
                    var items = list.Cast<object>().Select(v => Remap(v, map)).ToList();
                    IList copy = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), items.Count) : (IList)Activator.CreateInstance(f.FieldType);
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (copy.IsFixedSize) copy[i] = items[i]; else copy.Add(items[i]);
                    }
                    value = copy;
                }
                f.SetValue(to, Remap(value, map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            return value is Object o && map.TryGetValue(o, out Object clone) ? clone : value;
        }
    }

    /// <summary>
    /// JSON by Unity's rules: the serialized fields only, no properties; a field that holds an asset
    /// gives that asset's Resources path.
    /// </summary>
    internal static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        /// <summary>
        /// Output is always indented, whereas Unity's ToJson is compact unless prettyPrint is
        /// passed as true.
        /// </summary>
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public static object FromJson(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static void FromJsonOverwrite(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, settings);
        }

        class FieldsResolver : DefaultContractResolver
        {
            static readonly AssetReference assetReference = new AssetReference();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializedFields.Of(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                if (typeof(Object).IsAssignableFrom(p.PropertyType))
                {
                    p.Converter = assetReference;
                }
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.DefaultCreatorNonPublic = false;
                if (typeof(ScriptableObject).IsAssignableFrom(objectType))
                {
                    // ScriptableObject types are created here, whereas Unity's FromJson refuses
                    // types derived from MonoBehaviour or ScriptableObject and needs
                    // FromJsonOverwrite for them.
                    c.DefaultCreator = () => ScriptableObject.CreateInstance(objectType);
                }
                else
                {
                    c.DefaultCreator = () => SerializedFields.New(objectType);
                }
                return c;
            }
        }

        class AssetReference : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.Value is string path && path.Length > 0 ? Resources.Load(path, objectType) : null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(Resources.PathOf((Object)value));
            }
        }
    }
}
