// Stand-in for the rest of UnityEngine that the game calls: time, screen, application, log, input,
// PlayerPrefs (a file under Application.persistentDataPath), Random, camera, colliders, renderers,
// audio (prints what plays), IMGUI labels, and the Android bridge as a phone stand-in that prints
// toasts and the settings request instead of calling Java.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>Where PlayerPrefs and the other stand-ins keep their files: GAME_DATA_DIR, or ./savedata.</summary>
        public static string persistentDataPath { get; set; } = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "savedata";

        public static string identifier => "com.example.rusharound";
        public static int targetFrameRate { get; set; }
        public static bool isQuitting => quitRequested;

        /// <summary>
        /// Prints the address only; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[phone] open URL " + url);

        /// <summary>
        /// Only logs and sets the flag behind isQuitting; Unity's Quit ends the player.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("[phone] application quit");
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>
        /// Never more than one: SetTouch replaces the last finger, where Unity reports every finger
        /// on the screen.
        /// </summary>
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>Host's part: a finger for the coming frame.</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            touches.Clear();
            touches.Add(new Touch { phase = phase, position = position });
        }

        /// <summary>Host's part: a key pressed down in the coming frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame()
        {
            touches.Clear();
            keysDown.Clear();
        }

        internal static void Clear() => EndFrame();
    }

    /// <summary>Kept in one text file, a key per line; written on each change so a second run reads it.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                        }
                }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value.Replace("\n", "\\n")));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : string.Empty;
        public static int GetInt(string key) => int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        public static float GetFloat(string key) => float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned, unlike Unity's
        /// inclusive float range.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main =>
            Engine.Walk().Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal bool Contains(Vector3 world)
        {
            Vector3 p = transform.InverseTransformPoint(world) - center;
            return Math.Abs(p.x) <= size.x / 2 && Math.Abs(p.y) <= size.y / 2 && Math.Abs(p.z) <= size.z / 2;
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        Material[] shared = new Material[0];
        bool instanced;

        /// <summary>The first read makes this renderer's own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => new Material { name = m.name + " (Instance)", color = m.color }).ToArray();
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = false;
            }
        }

        internal override void Copied() => instanced = false;
    }

    public class MeshRenderer : Renderer { }

    public class Sprite : Object { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPaused { get; private set; }
        public void Pause() => isPaused = true;
    }

    public class AudioClip : Object { }

    /// <summary>Plays nothing; it keeps the playing state and prints what starts, marked when the listener is paused.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        /// <summary>
        /// Turns false only through Stop, since no clip is timed; in Unity it also turns false when
        /// a non-looping clip ends.
        /// </summary>
        public bool isPlaying { get; private set; }
        public bool playOnAwake { get; set; }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[sound] " + name + (clip != null ? ": " + clip.name : "") + (AudioListener.pause ? " (muted)" : ""));
        }

        public void Stop() => isPlaying = false;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The labels drawn in the last OnGUI pass, for the host's screen print.</summary>
        public static readonly Dictionary<string, string> labels = new Dictionary<string, string>();

        /// <summary>
        /// Keeps the text under its x,y position, so a later label at the same spot replaces an
        /// earlier one; width, height and style are ignored, where Unity draws the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels[position.x + "," + position.y] = text;
    }

    public delegate void AndroidJavaRunnable();

    /// <summary>The phone stand-in: the few Android calls the game makes, answered in-process and printed.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args ?? new object[0];
        }

        /// <summary>
        /// Answers getPackageName with Application.identifier and any other method with this object
        /// itself, with no Java call.
        /// </summary>
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = methodName == "getPackageName" ? Application.identifier : (object)this;
            return (ReturnType)result;
        }

        /// <summary>
        /// Acts only on runOnUiThread, whose callback runs at once on the calling thread, and on
        /// Toast.show and startActivity, which are printed; any other method is ignored.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            if (methodName == "runOnUiThread" && args[0] is AndroidJavaRunnable run) run();
            else if (methodName == "show" && className == "android.widget.Toast") Debug.Log("[phone] toast: " + this.args[1]);
            else if (methodName == "startActivity" && args[0] is AndroidJavaObject intent)
                Debug.Log("[phone] start activity " + intent.args[0] + " " + intent.args[1]);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            object result = null;
            if (className == "android.net.Uri" && methodName == "fromParts") result = new AndroidJavaObject("android.net.Uri", args[0] + ":" + args[1]);
            else if (className == "android.widget.Toast" && methodName == "makeText") result = new AndroidJavaObject("android.widget.Toast", args);
            return (ReturnType)result;
        }

        public FieldType GetStatic<FieldType>(string fieldName) => (FieldType)(object)new AndroidJavaObject("android.app.Activity");

        /// <summary>
        /// Releases nothing; Unity frees the Java reference here.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => args.Length > 0 ? string.Join(" ", args) : className;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public struct NetworkPlayer
    {
        /// <summary>This machine's address on the LAN stand-in: LAN_ADDRESS, or the loopback address.</summary>
        public string ipAddress => Environment.GetEnvironmentVariable("LAN_ADDRESS") ?? "127.0.0.1";
    }

    public static class Network
    {
        public static NetworkPlayer player => new NetworkPlayer();
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Equals the local position and ignores anchors, unlike Unity, where it is measured from
        /// the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        /// <summary>
        /// Always centred on the local origin, as Unity gives only for a pivot of (0.5, 0.5).
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        /// <summary>For an overlay canvas: the screen point in the rectangle's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and the answer is always true; Unity projects through cam when one is
            // given and returns false when the point misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
