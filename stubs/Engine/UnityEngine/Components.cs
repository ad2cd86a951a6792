// Stand-in for the Unity engine's rendering, animation and particle components and assets: plain, they keep their state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Sprite : Object
    {
        public Texture texture { get; internal set; }
    }

    public sealed class AudioClip : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => textures.TryGetValue("_MainTex", out Texture t) ? t : null; set => textures["_MainTex"] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        /// <summary>
        /// The id's number is used as the key, so it never matches a name set through
        /// SetTexture(string) or mainTexture. In Unity, an id from Shader.PropertyToID and its name
        /// address the same property.
        /// </summary>
        public void SetTexture(int nameID, Texture value) => textures[nameID.ToString()] = value;

        // Instantiate gives each copy its own material, as Renderer.material does in Unity.
        internal Material Copy()
        {
            var m = new Material { name = name };
            foreach (var p in colors) m.colors[p.Key] = p.Value;
            foreach (var p in textures) m.textures[p.Key] = p.Value;
            return m;
        }
    }

    public class Renderer : Component
    {
        Material[] _materials = { new Material() };
        /// <summary>
        /// Returns the stored material without copying, unlike Unity, where reading
        /// Renderer.material first gives the renderer its own copy.
        /// </summary>
        public Material material { get => _materials[0]; set => _materials[0] = value; }
        public Material[] materials { get => _materials; set => _materials = value; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The getter hands back the stored array itself, so editing it changes the mesh, and the
        /// other arrays behave alike. Unity's Mesh arrays return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Mesh() { name = ""; }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; colors = new Color[0]; uv = new Vector2[0]; }
        public void RecalculateNormals() { } // normals only matter to rendering
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Collider : Component { }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Returns the first active, enabled camera in creation order, whatever its tag, whereas
        /// Unity's Camera.main looks for an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.AllObjects)
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        // Orthographic: orthographicSize is half the screen's height in world units.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float k = 2 * orthographicSize / Screen.height;
            return new Ray(transform.position + transform.rotation * new Vector3((pos.x - Screen.width / 2f) * k, (pos.y - Screen.height / 2f) * k, 0), transform.forward);
        }
    }

    public sealed class Canvas : Behaviour { }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Parameters are stored; a trigger counts as one state left on the next frame, which its StateMachineBehaviours hear as OnStateExit;
    // a looping clip (of clipLength seconds, when set) leaves its state at each loop's end.
    public sealed class Animator : Behaviour
    {
        internal static readonly List<Animator> pending = new List<Animator>();
        internal List<StateMachineBehaviour> stateBehaviours = new List<StateMachineBehaviour>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal float clipLength, played;

        void Update()
        {
            if (clipLength > 0 && (played += Time.deltaTime) >= clipLength) { played -= clipLength; SetTrigger(null); }
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) { if (!pending.Contains(this)) pending.Add(this); }

        internal static void Tick()
        {
            foreach (Animator a in pending.ToArray())
            {
                pending.Remove(a);
                if (a == null || !a.isActiveAndEnabled) continue;
                foreach (StateMachineBehaviour b in a.stateBehaviours.ToArray()) b.OnStateExit(a, default, 0);
            }
        }
    }

    // Plays for `duration` seconds of game time (not looping), then stops by itself.
    public sealed class ParticleSystem : Component
    {
        internal float duration = 1f;
        bool playing;
        float started;
        public float startSize { get; set; } = 1f;
        public float time { get => playing ? Mathf.Clamp(Time.time - started, 0f, duration) : 0f; set => started = Time.time - value; }
        public bool isPlaying => playing && Time.time - started < duration;
        public void Play() { if (!isPlaying) started = Time.time; playing = true; }
        public void Stop() => playing = false;
    }
}
