// Stand-in for the Unity engine's runtime services: Time, Screen, Application, Input (values the
// host sets), Physics (no colliders are hit), Debug (to standard output), JsonUtility (handed on
// to Newtonsoft.Json) and Resources (files under a folder the host names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum ScreenOrientation
    {
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    /// <summary>
    /// The device's screen: the host sets its size and orientation.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = ".";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>
    /// The touch screen and mouse: values hold until the host changes them; a button press counts
    /// as "down" for the one frame that follows it.
    /// </summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly List<Touch> touches = new List<Touch>();
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] pressed = new bool[3];

        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static bool GetMouseButton(int button)
        {
            return buttons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return pressed[button];
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void AddTouch(Touch touch)
        {
            touches.Add(touch);
        }

        public static void SetMouseButton(int button, bool down)
        {
            pressed[button] = down && !buttons[button];
            buttons[button] = down;
        }

        public static void Clear()
        {
            axes.Clear();
            touches.Clear();
            Array.Clear(buttons);
            Array.Clear(pressed);
        }

        internal static void EndFrame()
        {
            Array.Clear(pressed);
        }
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Nothing is simulated, so no collider is ever between the two points.
        /// </summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("log: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("error: " + message);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Assets by path: those the host registers, else a file under <see cref="folder"/> whose name
    /// without extension is the path. A file stands for a blank asset of the asked type (a
    /// TextAsset gets its bytes); no file gives null.
    /// </summary>
    public static class Resources
    {
        public static string folder = "Resources";
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> files = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (assets.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            string key = path + ":" + systemTypeInstance.Name;
            if (!files.TryGetValue(key, out asset))
            {
                string dir = Path.Combine(folder, Path.GetDirectoryName(path));
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                if (file == null)
                {
                    return null;
                }
                asset = systemTypeInstance == typeof(TextAsset) ? new TextAsset(File.ReadAllBytes(file))
                    : systemTypeInstance == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2())
                    : (Object)Activator.CreateInstance(systemTypeInstance);
                asset.name = Path.GetFileName(path);
                files[key] = asset;
            }
            return asset;
        }
    }
}
