// Stand-in for the Unity player (the host's part of the engine): it holds the registered scenes and
// assets, runs the frames, switches scenes and sends the app's pause and quit to the scripts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        static int frameCount;
        internal static AsyncOperation sceneLoad;

        public static string sceneName { get; private set; }

        /// <summary>
        /// Destroys every object, forgets scenes and assets and sets the clock back to 0.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                DestroyNow(go);
            }
            destroyQueue.Clear();
            coroutines.Clear();
            behaviours.Clear();
            assets.Clear();
            scenes.Clear();
            sceneLoad = null;
            sceneName = null;
            frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
        }

        /// <summary>
        /// A GameObject asset is a prefab: it leaves the scene and is never woken.
        /// </summary>
        public static void AddAsset(string path, Object asset)
        {
            if (asset is GameObject prefab)
            {
                objects.RemoveAll(go => go.transform.IsUnder(prefab.transform));
                behaviours.RemoveAll(b => b.transform.IsUnder(prefab.transform));
            }
            assets[path] = asset;
        }

        public static void AddScene(string name, System.Action build)
        {
            scenes[name] = build;
        }

        /// <summary>
        /// Destroys all that isn't kept across loads, builds the scene and wakes its objects in the
        /// order they were made.
        /// </summary>
        public static void SwitchScene(string name)
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent is null && !o.keep).ToList())
            {
                DestroyNow(go);
            }
            sceneName = name;
            sceneLoad = null;
            scenes[name]();
            Wake(behaviours.ToList());
        }

        /// <summary>
        /// One frame of 1/60 s: Start of new behaviours, Update, coroutines that are due, destroys,
        /// then a scene switch.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.time = frameCount / 60f;
            Time.deltaTime = 1f / 60f;
            Wake(behaviours.ToList());
            foreach (MonoBehaviour b in Running())
            {
                if (!b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
            foreach (MonoBehaviour b in Running())
            {
                if (b.started)
                {
                    b.Send("Update");
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (Time.time + 0.0001f >= c.wakeTime)
                {
                    c.Step();
                }
            }
            foreach (Object o in destroyQueue.ToList())
            {
                DestroyNow(o);
            }
            destroyQueue.Clear();
            if (sceneLoad != null)
            {
                sceneLoad.progress = 0.9f;
                if (sceneLoad.allowSceneActivation)
                {
                    sceneLoad.progress = 1f;
                    SwitchScene(sceneLoad.sceneName);
                }
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < System.Math.Round(seconds * 60f); i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// The app goes to the background (true) or comes back (false).
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Running())
            {
                b.Send("OnApplicationPause", paused);
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in Running())
            {
                b.Send("OnApplicationQuit");
            }
        }

        /// <summary>
        /// Wakes those behaviours of the list that are active and in the scene: Awake and OnEnable
        /// the first time; with reenable (an activation) OnEnable again for those already awake.
        /// </summary>
        internal static void Wake(List<MonoBehaviour> list, bool reenable = false)
        {
            foreach (MonoBehaviour b in list)
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy || b.awoken && !reenable)
                {
                    continue;
                }
                if (!b.awoken)
                {
                    b.awoken = true;
                    b.Send("Awake");
                }
                if (b.enabled)
                {
                    b.Send("OnEnable");
                }
            }
        }

        static List<MonoBehaviour> Running()
        {
            return behaviours.Where(b => b.awoken && b.enabled && b.gameObject.activeInHierarchy).ToList();
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            o.destroyed = true;
            if (o is Component component)
            {
                component.gameObject.components.Remove(component);
                behaviours.Remove(component as MonoBehaviour);
                return;
            }
            GameObject go = (GameObject)o;
            foreach (Transform child in go.transform.children.ToList())
            {
                DestroyNow(child.gameObject);
            }
            go.transform.parent = null;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
            }
            objects.Remove(go);
            coroutines.RemoveAll(c => c.owner.destroyed);
        }
    }
}
