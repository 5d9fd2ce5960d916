// Stand-in for the Unity engine (UnityEngine): the frame loop that the host drives, time, input,
// the camera, Application and PlayerPrefs. Not Unity's code: only what the game and its host call.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: the one scene, and the call that runs a frame.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Start for each new active MonoBehaviour, then Update, then each running coroutine
        /// resumes. The input set for this frame is cleared at its end.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> unstarted;
            while ((unstarted = Behaviours().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (var behaviour in unstarted.Where(b => b.isActiveAndEnabled))
                {
                    behaviour.started = true;
                    behaviour.SendMessage("Start");
                }
            }
            foreach (var behaviour in Behaviours().Where(b => b.isActiveAndEnabled))
                behaviour.SendMessage("Update");
            foreach (var behaviour in Behaviours().Where(b => b.isActiveAndEnabled))
                behaviour.ResumeCoroutines();
            Input.mouseButtonUp = false;
            Input.touches = new Touch[0];
        }

        static List<MonoBehaviour> Behaviours()
        {
            return Active<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        /// <summary>
        /// Takes a prefab template out of the scene: it gets no Start or Update, and physics never
        /// finds it. Its copies are in the scene.
        /// </summary>
        public static void KeepAside(GameObject prefab)
        {
            foreach (var part in prefab.Tree())
                objects.Remove(part);
        }

        /// <summary>
        /// Destroys the scene and starts over as a new run would: PlayerPrefs are read again from
        /// their file.
        /// </summary>
        public static void Reset()
        {
            foreach (var part in objects)
            {
                part.destroyed = true;
                part.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            Input.mouseButtonUp = false;
            Input.touches = new Touch[0];
            Application.quitRequested = false;
            PlayerPrefs.values = null;
        }

        internal static IEnumerable<T> Active<T>()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum TouchPhase
    {
        Began,
        Ended
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>
    /// The host sets the input of a frame; the mouse release and the touches last that frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButtonUp;
        public static Touch[] touches = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseButtonUp;
        }
    }

    /// <summary>
    /// One screen pixel is one world unit, counted from the camera's position.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Engine.Active<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position + transform.position;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Set by Quit; the host stops when it sees it.
        /// </summary>
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    /// <summary>
    /// Kept in a plain key=value text file in the working folder, so progress lasts from one run
    /// to the next once Save is called.
    /// </summary>
    public static class PlayerPrefs
    {
        const string path = "playerprefs.txt";
        internal static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path).Where(l => l.Contains('=')))
                            values[line.Substring(0, line.LastIndexOf('='))] = int.Parse(line.Substring(line.LastIndexOf('=') + 1));
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value));
        }

        public static void DeleteAll()
        {
            values = new Dictionary<string, int>();
            File.Delete(path);
        }
    }
}
