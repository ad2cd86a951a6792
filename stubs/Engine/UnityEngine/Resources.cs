// Stand-in for the Unity engine's Resources: text assets read from a folder, objects the host registers, blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>Host API: the folder standing for the project's Resources folders.</summary>
        public static string folder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Resources");

        /// <summary>Host API: makes an object loadable under a path (prefabs become prefab assets).</summary>
        public static void Register(string path, Object obj)
        {
            if (obj is GameObject) EngineLoop.MakePrefab(obj);
            registered[path] = obj;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object obj) && type.IsInstanceOfType(obj)) return obj;
            if (loaded.TryGetValue((path, type), out obj)) return obj;
            // For Sprite, Texture and AudioClip, a path with no asset still yields a new blank
            // object. Unity's Resources.Load returns null there.
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = new[] { ".txt", ".json", ".bytes" }.Select(e => Path.Combine(folder, path + e)).FirstOrDefault(File.Exists);
                if (file != null) obj = new TextAsset(File.ReadAllBytes(file));
            }
            else if (type == typeof(Sprite)) obj = new Sprite { texture = new Texture() };
            else if (type == typeof(Texture) || type == typeof(AudioClip)) obj = (Object)Activator.CreateInstance(type, true);
            if (obj == null) return null;
            obj.name = Path.GetFileName(path);
            return loaded[(path, type)] = obj;
        }

        public static T[] LoadAll<T>(string path) where T : Object =>
            registered.Where(p => p.Key.StartsWith(path + "/")).OrderBy(p => p.Key).Select(p => p.Value).OfType<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };

        internal static void Clear() { registered.Clear(); loaded.Clear(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => new System.IO.StreamReader(new System.IO.MemoryStream(data)).ReadToEnd();
        public byte[] bytes => data;
        public override string ToString() => text;
    }
}
