// Stand-in for Unity's AssetBundle (UnityEngine.AssetBundleModule). Real bundles are built by the
// Unity editor; this stand-in reads only files made by its own writer (AssetBundle.Write): a header
// line, then the named assets and every object they reach, serialized with Unity's field rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private const string Header = "UnityStandInAssetBundle/1";
        private Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private readonly List<Object> loaded = new List<Object>();

        /// <summary>
        /// Reads and parses the whole file before returning, so the request is already complete
        /// when handed back, whereas Unity loads the bundle in the background.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            if (!File.Exists(path)) return request;
            using (StreamReader reader = new StreamReader(path))
            {
                if (reader.ReadLine() != Header) return request;
                AssetBundle bundle = new AssetBundle();
                bundle.name = Path.GetFileName(path);
                bundle.assets = JsonConvert.DeserializeObject<Dictionary<string, Object>>(reader.ReadToEnd(), UnityFieldResolver.Settings(true));
                Collect(bundle.assets, bundle.loaded, new HashSet<object>(new IdentityComparer()));
                request.assetBundle = bundle;
            }
            return request;
        }

        /// <summary>The stand-in's bundle writer, doing the editor's build step for a theme's author.</summary>
        public static void Write(string path, Dictionary<string, Object> assets)
        {
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.WriteLine(Header);
                writer.Write(JsonConvert.SerializeObject(assets, Formatting.None, UnityFieldResolver.Settings(true)));
            }
        }

        /// <summary>
        /// Only the named asset comes back, with no sub-assets, unlike Unity, whose request also
        /// lists them in allAssets.
        /// </summary>
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object
        {
            Object asset;
            assets.TryGetValue(name, out asset);
            return new AssetBundleRequest { asset = asset as T };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loaded) o.destroyed = true;
            assets.Clear();
            destroyed = true;
        }

        private static void Collect(object value, List<Object> into, HashSet<object> seen)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || !seen.Add(value)) return;
            Object unityObject = value as Object;
            if (unityObject != null) into.Add(unityObject);
            IDictionary dictionary = value as IDictionary;
            IEnumerable items = dictionary != null ? dictionary.Values : value as IEnumerable;
            if (items != null)
            {
                foreach (object item in items) Collect(item, into, seen);
                return;
            }
            foreach (FieldInfo f in SerializedFields.Of(value.GetType())) Collect(f.GetValue(value), into, seen);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
