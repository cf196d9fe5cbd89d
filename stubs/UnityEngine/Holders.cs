// Stand-in for the engine's physics, camera, animation, audio and particle types: plain holders of the
// values the code sets (nothing is simulated, drawn or played; Physics.Raycast hits nothing, while
// RaycastAll and Collider.Raycast test sphere and box colliders, see Colliders.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [Serializable]
    public partial struct LayerMask
    {
        /// <summary>
        /// Only the built-in layers have names here: any other layer, such as a user-named layer
        /// from 6 to 31, gives an empty string in this stub, while Unity returns the name set for
        /// it.
        /// </summary>
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int m) { return new LayerMask { mask = m }; }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
    }

    public partial struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + dir * distance; }
        public override string ToString() { return "Origin: " + origin + ", Dir: " + dir; }
    }
    public partial struct Ray2D
    {
        Vector2 dir;
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector2 origin { get; set; }
        public Vector2 direction { get { return dir; } set { dir = value.normalized; } }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// This stub never hits anything: it returns false with an empty hit, unlike Unity, which
        /// casts against the scene's colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default(RaycastHit); return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Colliders.RaycastAll(ray, maxDistance, layerMask); }
    }

    public enum ForceMode { Force, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>
        /// The force changes velocity at once in this stub, while Unity applies added forces during
        /// the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Colliders.Raycast(this, ray, out hitInfo, maxDistance); }
    }
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }
    public partial class Collider2D : Component { }
    public partial class Collision { }

    public partial class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>A ray through a screen point, from a perspective or orthographic camera.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector2 n = new Vector2(position.x / Screen.width * 2f - 1f, position.y / Screen.height * 2f - 1f);
            if (orthographic)
            {
                Vector3 local = new Vector3(n.x * orthographicSize * aspect, n.y * orthographicSize, nearClipPlane);
                return new Ray(transform.TransformPoint(local), transform.forward);
            }
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Ray(transform.position, transform.TransformDirection(new Vector3(n.x * h * aspect, n.y * h, 1f)));
        }
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool showCursor { get; set; } = true;
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// The Gizmos draw methods do nothing in this stub, while Unity draws these shapes and
        /// icons in the editor's scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    /// <summary>A curve of keys evaluated with cubic Hermite segments, as the engine does.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }

    public partial class AnimationEvent
    {
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        T Get<T>(string name) { return parameters.TryGetValue(name, out object v) && v is T t ? t : default(T); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
    }

    public partial class AudioClip : Object
    {
        public float length { get; set; }
    }
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; time = 0f; }
        public void Stop() { isPlaying = false; }
        /// <summary>The frame loop plays the clip on: time advances, and a source that does not loop stops at the clip's end.</summary>
        internal void Advance(float deltaTime)
        {
            if (!isPlaying || clip == null) return;
            time += deltaTime;
            if (time < clip.length) return;
            if (loop) time -= clip.length; else isPlaying = false;
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.Play();
            Destroy(go, clip != null ? Mathf.Max(clip.length, 0.01f) : 0.01f);
        }
    }

    public partial class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool loop { get; set; } = true;
        public void Play() { isPlaying = true; }
        /// <summary>
        /// withChildren is ignored in this stub, so child systems do not start, unlike Unity, which
        /// also plays children when it is true.
        /// </summary>
        public void Play(bool withChildren) { Play(); }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// withChildren is ignored here too, so child systems keep their state, while Unity stops
        /// them as well when it is true.
        /// </summary>
        public void Stop(bool withChildren) { Stop(); }
    }

    public partial class Mesh : Object { }
    public partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
    public partial class MeshRenderer : Renderer { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public partial class Component
    {
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    }
    public partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
