// Stand-in for Unity's serializer: which fields Unity keeps (public or [SerializeField], not static,
// not [NonSerialized], no delegates), used to clone hierarchies for Instantiate, to write and read
// the stand-in's asset bundles, and by JsonUtility (which hands on to Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type type)
        {
            FieldInfo[] fields;
            if (cache.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // The field's type is not checked, so fields such as a Dictionary, or a class
                    // without [Serializable], are kept here. Unity's serializer leaves them out.
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            fields = list.ToArray();
            cache[type] = fields;
            return fields;
        }
    }

    internal class IdentityComparer : IEqualityComparer<object>
    {
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    /// <summary>Instantiate: clones the whole hierarchy and points references inside it at the clones.</summary>
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject root = original is Component ? ((Component)(Object)original).gameObject : original as GameObject;
            if (root == null)
            {
                T copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(new IdentityComparer()));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(new IdentityComparer());
            List<GameObject> originals = new List<GameObject>();
            Collect(root.transform, originals);
            foreach (GameObject go in originals)
            {
                map[go] = new GameObject(true);
                foreach (Component c in go.Components) map[c] = Activator.CreateInstance(c.GetType(), true);
            }
            foreach (KeyValuePair<object, object> pair in map.ToArray()) CopyFields(pair.Key, pair.Value, map);

            GameObject clone = (GameObject)map[root];
            clone.name = root.name + "(Clone)";
            Transform t = clone.transform;
            t.SetParent(null, false);
            t.SetParent(parent, false);
            if (worldPose) t.SetPositionAndRotation(position, rotation);
            foreach (GameObject go in originals) EngineLoop.AddToScene((GameObject)map[go]);
            Lifecycle.AwakeHierarchy(clone);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform child in t.children) Collect(child, into);
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields.Of(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        private static object Copy(object value, Dictionary<object, object> map)
        {
            // A null array, list or [Serializable] class field stays null in the clone. Unity's
            // serializer gives such fields an empty collection or a new default instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            object mapped;
            if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(Copy(source.GetValue(i), map), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            if (type.IsValueType) return value;
            // A field of a type without [Serializable] is set to null in the clone. Unity leaves
            // it as the new object's own construction made it.
            if (!type.IsSerializable) return null;
            object nested = Activator.CreateInstance(type, true);
            CopyFields(value, nested, map);
            return nested;
        }
    }

    /// <summary>Newtonsoft contracts that follow Unity's field rule.</summary>
    internal class UnityFieldResolver : DefaultContractResolver
    {
        private readonly bool assets;

        internal UnityFieldResolver(bool assets) { this.assets = assets; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return SerializedFields.Of(objectType).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (objectType == typeof(GameObject)) contract.DefaultCreator = () => new GameObject(true);
            else if (assets && typeof(Object).IsAssignableFrom(objectType))
                contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
            return contract;
        }

        internal static JsonSerializerSettings Settings(bool assets)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new UnityFieldResolver(assets),
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            if (assets)
            {
                settings.TypeNameHandling = TypeNameHandling.Auto;
                settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
            }
            return settings;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, UnityFieldResolver.Settings(false));
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, UnityFieldResolver.Settings(false));
        }
    }
}
