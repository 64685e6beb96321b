// Stand-in for the Unity engine (UnityEngine): values, assets, renderers, audio, time, randomness,
// PlayerPrefs and scene loading, as far as the game's scripts use them. Unity can't be had here.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get
            {
                return new Vector2(0f, 0f);
            }
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get
            {
                return new Vector3(0f, 0f, 0f);
            }
        }

        public static Vector3 one
        {
            get
            {
                return new Vector3(1f, 1f, 1f);
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get
            {
                return new Color(1f, 1f, 1f);
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The Camera on the active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                return Player.objects.Where(go => go.CompareTag("MainCamera") && go.activeInHierarchy)
                    .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null);
            }
        }
    }

    /// <summary>
    /// No sound device here: each clip played is noted by name in playedClips.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public readonly List<string> playedClips = new List<string>();

        public void PlayOneShot(AudioClip clip)
        {
            playedClips.Add(clip.name);
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class AsyncOperation
    {
        internal string sceneName;
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// min to max - 1; min when max is not above it.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }

        /// <summary>
        /// min to max, both included.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * random.Next(0, 16777217) / 16777216f;
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// The assets registered with Player.AddAsset, by path.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path, System.Type systemTypeInstance)
        {
            return Player.assets.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>
        /// The assets right inside the folder, in name order.
        /// </summary>
        public static Object[] LoadAll(string path, System.Type systemTypeInstance)
        {
            return Player.assets.Where(a => a.Key.StartsWith(path + "/") && a.Key.IndexOf('/', path.Length + 1) < 0 && systemTypeInstance.IsInstanceOfType(a.Value))
                .OrderBy(a => a.Key, System.StringComparer.Ordinal).Select(a => a.Value).ToArray();
        }
    }

    /// <summary>
    /// Kept as "key=value" lines in one plain file; path sets where.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.txt");

        public static int GetInt(string key)
        {
            return Read().TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
        }

        static Dictionary<string, int> Read()
        {
            return File.Exists(path)
                ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                : new Dictionary<string, int>();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The switch comes at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Player.sceneLoad = new AsyncOperation { sceneName = sceneName };
        }

        /// <summary>
        /// Loads in the background: progress stops at 0.9 while allowSceneActivation is false.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return Player.sceneLoad;
        }
    }
}
