// Stand-in for the Unity engine's services: time, input, screen, camera, animation, sound, assets,
// resources, the log and PlayerPrefs. Nothing is drawn or heard; the state the game reads is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)Engine.now;
        /// <summary>
        /// Always fixedDeltaTime in this stub, unlike Unity, where deltaTime outside FixedUpdate is
        /// the length of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public static class Input
    {
        internal static bool down;
        public static Vector3 mousePosition;
        /// <summary>True for the one frame of a touch.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
    }

    public static class Screen
    {
        // a portrait phone
        public static int width = 1080, height = 1920;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>The active camera tagged "MainCamera".</summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.tag == "MainCamera" && c.enabled && c.gameObject.activeInHierarchy);
        /// <summary>
        /// In this stub the direction is just the point's offset from the screen centre with z of
        /// 1, and orthographicSize and the camera's rotation are ignored, unlike Unity, which
        /// projects the point through the camera.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 point) => new Ray(transform.position, new Vector3(point.x / Screen.width - 0.5f, point.y / Screen.height - 0.5f, 1));
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        internal List<AnimationEvent> events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent e) { events.Add(e); events.Sort((a, b) => a.time.CompareTo(b.time)); }
    }

    /// <summary>Plays clips in time; a clip's events call that method on the components of its own GameObject.</summary>
    public class Animation : Behaviour
    {
        public WrapMode wrapMode;
        public AnimationClip clip;
        internal List<AnimationClip> clips = new List<AnimationClip>();
        AnimationClip playing;
        double start;
        int nextEvent;

        public bool isPlaying => playing != null;
        public void AddClip(AnimationClip c, string newName)
        {
            c.name = newName;
            clips.Add(c);
            if (clip == null) clip = c;
        }
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>Starts the clip, unless it is already playing; false if there is no such clip.</summary>
        public bool Play(string animation)
        {
            var c = clips.FirstOrDefault(x => x.name == animation);
            if (c == null) return false;
            if (playing == c) return true;
            playing = c;
            start = Engine.now;
            nextEvent = 0;
            return true;
        }
        public void Stop() => playing = null;

        internal void Advance()
        {
            if (playing == null) return;
            var c = playing;
            double s = start;
            while (playing == c && start == s && nextEvent < c.events.Count && c.events[nextEvent].time <= Engine.now - start + 1e-7)
            {
                string function = c.events[nextEvent++].functionName;
                foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(mb, function);
            }
            if (playing != c || start != s || Engine.now - start + 1e-7 < c.length) return;
            if (wrapMode == WrapMode.Loop) { start = Engine.now; nextEvent = 0; }
            else if (wrapMode != WrapMode.ClampForever) playing = null;
        }
    }

    public class AudioClip : Object { }

    /// <summary>The sound device's stand-in: keeps what is played; plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// The clip and volumeScale are ignored here, unlike Unity, which plays the clip once at
        /// that volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Texture2D : Object { }
    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
        internal override Component Copy()
        {
            var copy = (MeshRenderer)base.Copy();
            copy.material = new Material { color = material.color };
            return copy;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public static class Resources
    {
        /// <summary>Reads Resources/PATH.* beside the program, as a TextAsset; null if there is none.</summary>
        public static Object Load(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            // Every file found becomes a TextAsset in this stub, unlike Unity, which gives the
            // asset as its own type, such as a Texture2D for an image.
            return file == null ? null : new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Kept in a file so progress stays between runs: CONGA_PLAYERPREFS names it, or ~/.conga-zombies/playerprefs.</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("CONGA_PLAYERPREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".conga-zombies", "playerprefs");
        internal static Dictionary<string, object> values;
        static string loadedFrom;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var p = line.Split('\t');
                        if (p.Length == 3) values[p[1]] = p[0] == "i" ? int.Parse(p[2]) : (object)p[2];
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        /// <summary>
        /// This stub writes the whole file on every SetInt, SetString and DeleteAll, unlike Unity,
        /// which writes preferences to disk only on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.Select(kv => (kv.Value is int ? "i" : "s") + "\t" + kv.Key + "\t" + kv.Value));
        }
    }
}
