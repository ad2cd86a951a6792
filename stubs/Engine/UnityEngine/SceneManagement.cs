// Stand-in for the Unity engine's SceneManagement: scenes are registered by the host as builder actions; loading runs in EngineLoop.Frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here. Unity also offers Additive, which keeps the open scenes loaded.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public class SceneManager
    {
        sealed class Entry { public int index; public string name; public Action build; }
        sealed class Load { public Entry entry; public AsyncOperation op; }

        static readonly List<Entry> scenes = new List<Entry>();
        static readonly Queue<Load> queue = new Queue<Load>();
        static Scene active = new Scene { name = "", buildIndex = -1 };

        /// <summary>Host API: registers a scene of the build settings; <paramref name="build"/> creates its objects.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes.RemoveAll(s => s.index == buildIndex);
            scenes.Add(new Entry { index = buildIndex, name = name, build = build });
        }

        public static Scene GetActiveScene() => active;

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Enqueue(scenes.FirstOrDefault(s => s.index == sceneBuildIndex), sceneBuildIndex.ToString());
        public static AsyncOperation LoadSceneAsync(string sceneName) => Enqueue(scenes.FirstOrDefault(s => s.name == sceneName), sceneName);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex);

        static AsyncOperation Enqueue(Entry entry, string what)
        {
            if (entry == null)
            {
                Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var load = new Load { entry = entry, op = new AsyncOperation() };
            queue.Enqueue(load);
            return load.op;
        }

        // Loading reaches 0.9 on the first frame; activation waits for allowSceneActivation, as in Unity.
        internal static void Tick()
        {
            if (queue.Count == 0) return;
            Load load = queue.Peek();
            load.op.progress = 0.9f;
            if (!load.op.allowSceneActivation) return;
            queue.Dequeue();
            foreach (GameObject go in EngineLoop.objects.ToArray())
                if (go.transform.parent == null && !go.keep && !go.asset) EngineLoop.DestroyImmediate(go);
            active = new Scene { name = load.entry.name, buildIndex = load.entry.index };
            EngineLoop.Build(load.entry.build);
            load.op.progress = 1f;
            load.op.isDone = true;
        }

        internal static void Clear()
        {
            scenes.Clear();
            queue.Clear();
            active = new Scene { name = "", buildIndex = -1 };
        }
    }
}
