// Stand-in for the rest of Unity that the game touches: time, input, PlayerPrefs, the camera's
// projection, box colliders and rigidbodies, and plain records of animators, particles, audio,
// materials and render settings. No rendering or sound is produced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble, unscaled;
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            unscaledDeltaTime = Host.FrameTime;
            deltaTime = Host.FrameTime * timeScale;
            timeAsDouble += deltaTime;
            unscaled += Host.FrameTime;
        }

        internal static void Reset() { timeAsDouble = unscaled = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1f; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>Mouse state set by the host; Down and Up hold for the one frame of the change.</summary>
    public static class Input
    {
        static bool held, heldBefore, setHeld;
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// No touch ever exists in this stub: touchCount is fixed at 0 whatever the host does,
        /// unlike Unity on a touch screen.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "no touches here");
        public static void SetMouseButton(bool down) { setHeld = down; }
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read as not held, while Unity
        /// reports the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !heldBefore;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && heldBefore;
        internal static void BeginFrame() { heldBefore = held; held = setHeld; }
        internal static void Reset() { held = heldBefore = setHeld = false; mousePosition = Vector3.zero; }
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1080 by 1920 here, whereas Unity gives the size of the
        /// actual window or display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("[vibrate]");
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color fogColor { get; set; }
    }

    public static class Shader
    {
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static void SetGlobalFloat(string name, float value) => floats[name] = value;
        public static float GetGlobalFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
    }

    /// <summary>Keys kept in one text file (path set by the host) that survives between runs.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tunnel-game", "playerprefs.txt");

        public static string FilePath
        {
            get => path;
            set { path = value; values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path).Where(l => l.Contains('\t')))
                        values[Uri.UnescapeDataString(line.Substring(0, line.IndexOf('\t')))] = Uri.UnescapeDataString(line.Substring(line.IndexOf('\t') + 1));
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = value;
        /// <summary>
        /// Every value is kept as text, so a key also reads back through another type when its text
        /// parses. For example, SetString("k", "5") followed by GetInt("k") gives 5 here. Unity
        /// keeps ints, floats and strings apart and would return the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;


        /// <summary>
        /// Nothing reaches the file until Save is called, whereas Unity also writes the keys on its
        /// own when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer owner;
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name + " (Instance)"; foreach (var p in source.colors) colors[p.Key] = p.Value; }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        Material shared;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared; set => shared = value; }

        /// <summary>The first read gives this renderer its own copy, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (shared != null && shared.owner != this) shared = new Material(shared) { owner = this };
                return shared;
            }
            set => shared = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// A camera counts as main here if its object is active and tagged MainCamera, even with
        /// the component disabled; Unity only returns an enabled camera.
        /// </summary>
        public static Camera main =>
            Host.liveObjects.FirstOrDefault(g => g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() != null)?.GetComponent<Camera>();

        float Focal => Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (Math.Abs(l.z) < 1e-5f) l.z = 1e-5f;
            return new Vector3(Screen.width * 0.5f + l.x / l.z * Focal, Screen.height * 0.5f + l.y / l.z * Focal, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var l = new Vector3((s.x - Screen.width * 0.5f) / Focal * s.z, (s.y - Screen.height * 0.5f) / Focal * s.z, s.z);
            return transform.position + transform.rotation * l;
        }
    }

    public class AnimationClip : Object { public float length; }

    public struct AnimatorClipInfo { public AnimationClip clip; }

    /// <summary>Records what the game asks of it; while enabled, its current clip is the one a scene gives it, if any.</summary>
    public class Animator : Behaviour
    {
        public AnimationClip clip;
        public float speed { get; set; } = 1f;
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void Play(string state, int layer = -1, float normalizedTime = 0f) { }
        public void Play(int stateHash) { }
        public void StopPlayback() { }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) =>
            enabled && clip != null ? new[] { new AnimatorClipInfo { clip = clip } } : new AnimatorClipInfo[0];
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        float rate = 10f;
        /// <summary>
        /// Only this system's flag changes and withChildren is ignored, whereas Unity also plays or
        /// stops the child particle systems.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true) => isPlaying = false;
        public EmissionModule emission => new EmissionModule { system = this };

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(system.rate); set => system.rate = value.constant; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing; it counts as playing until Stop or until its clip's length has passed.</summary>
    public class AudioSource : Behaviour
    {
        double end = -1;
        public AudioClip clip { get; set; }
        public bool isPlaying => end >= 0 && Time.unscaled < end;
        public void Play() => end = Time.unscaled + (clip ? clip.length : 0);
        public void Stop() => end = -1;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal void WorldBox(out Vector3 c, out Vector3[] axes, out float[] half)
        {
            var s = transform.lossyScale;
            c = transform.TransformPoint(center);
            var r = transform.rotation;
            axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            half = new[] { Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2, Math.Abs(size.z * s.z) / 2 };
        }
    }

    public class Rigidbody : Component
    {
        bool kinematic;
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public bool isKinematic
        {
            get => kinematic;
            set { kinematic = value; if (value) velocity = Vector3.zero; }
        }
        public void WakeUp() { }
    }

    public class Collision
    {
        public Collision(Collider other) { collider = other; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between keys, clamped at both ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }
}
