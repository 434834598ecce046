using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Does the engine's part for the AR app's scripts: builds the scene and sets the inspector fields
/// from its files, runs the frame loop (30 frames a second) and takes a user's actions, one a line:
/// call, click, input, wait, screen, quit.
/// </summary>
public sealed class Host
{
    public const float FrameTime = 1f / 30f;
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    private readonly TextWriter output;
    private readonly bool realtime;
    private readonly Dictionary<string, Type> components = new Dictionary<string, Type>();
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private readonly string configDir;
    private float waitUntil;

    /// <summary>
    /// A new scene; with realtime false the frames run as fast as they can and a missing line is
    /// waited for, so a run is the same every time.
    /// </summary>
    public Host(TextWriter output, string baseDir, bool realtime)
    {
        this.output = output;
        this.realtime = realtime;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PlayerLoop.Reset();
        UnityEngine.Resources.folder = Path.Combine(baseDir, "Resources");
        configDir = Path.Combine(baseDir, "Config");
        foreach (Assembly a in new[] { typeof(CoreController).Assembly, typeof(GameObject).Assembly, typeof(TrackableBehaviour).Assembly, typeof(UniWebView).Assembly, typeof(UnityMainThreadDispatcher).Assembly })
        {
            foreach (Type t in a.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t)))
            {
                components[t.Name] = t;
            }
        }
    }

    /// <summary>
    /// Reads a scene or settings file: its objects first, then its values, so a value may name an
    /// object made further down. A value naming a file that can't be read (a certificate not made
    /// yet) is printed as an error and left unset.
    /// </summary>
    public void Read(string file)
    {
        string[] lines = File.ReadAllLines(file);
        foreach (string line in lines.Where(l => !l.Contains('=')).Concat(lines.Where(l => l.Contains('='))))
        {
            try
            {
                Apply(line);
            }
            catch (IOException e)
            {
                output.WriteLine("error: " + line.Trim() + ": " + e.Message);
            }
        }
    }

    /// <summary>
    /// One line of a scene or settings file: "[!]path [Component ...]" makes the object (and its
    /// parents) with those components, inactive after "!"; "path Component.member = value" sets an
    /// inspector field; "Type.member = value" sets an engine value. '#' starts a comment. Objects
    /// under "Prefabs/" are the assets Resources.Load gives by their path below it; "path
    /// Button.onClick = object Component.Method [args]" binds a button as the inspector does.
    /// </summary>
    public void Apply(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line[0] == '#')
        {
            return;
        }
        int eq = line.IndexOf('=');
        string[] words = Split(eq < 0 ? line : line.Substring(0, eq));
        if (eq < 0)
        {
            bool inactive = words[0].StartsWith("!");
            GameObject go = Make(words[0].TrimStart('!'));
            if (words[0].TrimStart('!').StartsWith("Prefabs/"))
            {
                UnityEngine.Resources.assets[words[0].TrimStart('!').Substring("Prefabs/".Length)] = go;
            }
            foreach (string name in words.Skip(1))
            {
                go.AddComponent(ComponentType(name));
            }
            go.SetActive(!inactive);
            return;
        }
        string value = line.Substring(eq + 1).Trim();
        if (words.Length == 1)
        {
            string[] tm = words[0].Split('.');
            Type type = typeof(GameObject).Assembly.GetType("UnityEngine." + tm[0]) ?? ComponentType(tm[0]);
            if (words[0] == "Application.persistentDataPath")
            {
                value = Directory.CreateDirectory(value).FullName;
                InstallConfig(value);
            }
            SetMember(type, null, tm[1], value);
            return;
        }
        string[] cm = words[1].Split('.');
        Component c = Part(Find(words[0]), cm[0]);
        if (c is Button button && cm[1] == "onClick")
        {
            button.onClick.AddListener(() => Execute("call " + value));
            return;
        }
        SetMember(c.GetType(), c, cm[1], value);
    }

    /// <summary>
    /// Puts the app's configuration files (001's and 007's, in the Config folder beside the host)
    /// into the data folder's Config, as installing the app would; files already there are kept.
    /// </summary>
    private void InstallConfig(string dataPath)
    {
        if (!Directory.Exists(configDir))
        {
            return;
        }
        string target = Directory.CreateDirectory(Path.Combine(dataPath, "Config")).FullName;
        foreach (string file in Directory.GetFiles(configDir))
        {
            string copy = Path.Combine(target, Path.GetFileName(file));
            if (!File.Exists(copy))
            {
                File.Copy(file, copy);
            }
        }
    }

    private void SetMember(Type type, object target, string member, string value)
    {
        FieldInfo f = type.GetField(member, Members);
        PropertyInfo p = f == null ? type.GetProperty(member, Members) : null;
        if (f == null && p == null)
        {
            throw new ArgumentException(type.Name + " has no " + member);
        }
        if (f != null)
        {
            f.SetValue(target, Convert(value, f.FieldType));
        }
        else
        {
            p.SetValue(target, Convert(value, p.PropertyType));
        }
    }

    private Type ComponentType(string name)
    {
        if (!components.TryGetValue(name, out Type t))
        {
            throw new ArgumentException("no component type " + name);
        }
        return t;
    }

    private static GameObject Make(string path)
    {
        GameObject go = null;
        foreach (string name in path.Split('/'))
        {
            Transform found = go == null ? PlayerLoop.Roots.FirstOrDefault(r => r.name == name)?.transform : go.transform.Find(name);
            GameObject next = found != null ? found.gameObject : new GameObject(name);
            if (found == null && go != null)
            {
                next.transform.SetParent(go.transform, false);
            }
            go = next;
        }
        return go;
    }

    /// <summary>
    /// The object at a path of names from a root, inactive ones included; "name#k" is the k-th
    /// child of that name, as the screen numbers objects of the same name.
    /// </summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        Transform found = PlayerLoop.Roots.FirstOrDefault(r => r.name == names[0])?.transform;
        foreach (string name in names.Skip(1).TakeWhile(n => found != null))
        {
            string[] numbered = name.Split('#');
            found = found.Cast<Transform>().Where(c => c.name == numbered[0]).Skip(numbered.Length > 1 ? int.Parse(numbered[1]) - 1 : 0).FirstOrDefault();
        }
        if (found == null)
        {
            throw new ArgumentException("no object " + path);
        }
        return found.gameObject;
    }

    private static Component Part(GameObject go, string type)
    {
        Component c = go.GetComponents<Component>().FirstOrDefault(x => Names(x.GetType()).Contains(type));
        if (c == null)
        {
            throw new ArgumentException(go.name + " has no " + type);
        }
        return c;
    }

    private static IEnumerable<string> Names(Type t)
    {
        for (; t != null; t = t.BaseType)
        {
            yield return t.Name;
        }
    }

    /// <summary>
    /// A value as written in a file or command: objects by path (a component of that object for a
    /// component type), assets by Resources path, a TextAsset from a file, vectors as "x,y,z",
    /// arrays split by ';', enums by name, JSON for the rest and for a value in [] or {}.
    /// </summary>
    private static object Convert(string s, Type t)
    {
        if (t == typeof(string))
        {
            return s;
        }
        if (s.StartsWith("[") || s.StartsWith("{"))
        {
            return JsonConvert.DeserializeObject(s, t);
        }
        if (t.IsArray)
        {
            string[] items = s.Length == 0 ? new string[0] : s.Split(';');
            Array array = Array.CreateInstance(t.GetElementType(), items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                array.SetValue(items[i].Trim().Length == 0 ? null : Convert(items[i].Trim(), t.GetElementType()), i);
            }
            return array;
        }
        if (t.IsEnum)
        {
            return Enum.Parse(t, s, true);
        }
        if (t == typeof(Vector3) || t == typeof(Vector2))
        {
            float[] v = s.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return t == typeof(Vector2) ? (object)new Vector2(v[0], v[1]) : new Vector3(v[0], v[1], v[2]);
        }
        if (t == typeof(GameObject))
        {
            return Find(s);
        }
        if (typeof(Component).IsAssignableFrom(t))
        {
            return Find(s).GetComponent(t) ?? throw new ArgumentException(s + " has no " + t.Name);
        }
        if (t == typeof(TextAsset))
        {
            return new TextAsset(File.ReadAllBytes(s)) { name = Path.GetFileNameWithoutExtension(s) };
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(t))
        {
            return UnityEngine.Resources.Load(s, t) ?? throw new ArgumentException("no asset " + s);
        }
        if (t.IsPrimitive)
        {
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
        return JsonConvert.DeserializeObject(s, t);
    }

    /// <summary>
    /// Starts the scene (Awake, OnEnable, the first frame), then takes one line a frame from
    /// input until "quit" or its end, then OnApplicationQuit; "wait" lets frames run without taking
    /// lines.
    /// </summary>
    public void Run(TextReader input)
    {
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            for (string l; (l = input.ReadLine()) != null;)
            {
                lines.Add(l);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
        PlayerLoop.Load();
        Frame();
        while (true)
        {
            if (Time.time + FrameTime / 2 >= waitUntil)
            {
                string line = null;
                bool taken = realtime ? lines.TryTake(out line) : lines.TryTake(out line, Timeout.Infinite);
                if (!taken && lines.IsCompleted)
                {
                    break;
                }
                if (line != null && !Execute(line))
                {
                    break;
                }
            }
            Frame();
        }
        PlayerLoop.Quit();
    }

    private void Frame()
    {
        PlayerLoop.Frame(FrameTime);
        if (realtime)
        {
            int ahead = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }

    /// <summary>
    /// One action; false for quit. A failing action prints its error and the run goes on.
    /// </summary>
    public bool Execute(string line)
    {
        string[] a = Split(line);
        try
        {
            switch (a.Length == 0 ? string.Empty : a[0])
            {
                case "":
                    break;
                case "call":
                    Call(a);
                    break;
                case "click":
                    Click(Find(a[1]), a.Length > 2 ? a[2] : null);
                    break;
                case "input":
                    SetInput(a);
                    break;
                case "wait":
                    waitUntil = Time.time + float.Parse(a[1], CultureInfo.InvariantCulture);
                    break;
                case "screen":
                    Screen();
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("error: unknown action " + a[0] + " (call, click, input, wait, screen, quit)");
                    break;
            }
        }
        catch (Exception e)
        {
            Exception inner = e is TargetInvocationException ? e.InnerException : e;
            output.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
        }
        return true;
    }

    /// <summary>
    /// call path Component.Method [args]: as a button bound in the inspector; "GameObject" names
    /// the object itself, an argument "@file" is that file's text. A field or property given one
    /// value is set, as another script would set it.
    /// </summary>
    private void Call(string[] a)
    {
        GameObject go = Find(a[1]);
        string[] cm = a[2].Split('.');
        object target = cm[0] == "GameObject" ? go : Part(go, cm[0]);
        string[] args = a.Skip(3).Select(x => x.StartsWith("@") ? File.ReadAllText(x.Substring(1)) : x).ToArray();
        MethodInfo m = target.GetType().GetMethods(Members).FirstOrDefault(x => x.Name == cm[1] && x.GetParameters().Length == args.Length);
        if (m == null && args.Length == 1 && !(target is GameObject) && target.GetType().GetMethods(Members).All(x => x.Name != cm[1]))
        {
            SetMember(target.GetType(), target, cm[1], args[0]);
            return;
        }
        if (m == null)
        {
            throw new ArgumentException(cm[0] + " has no " + cm[1] + " taking " + args.Length + " arguments");
        }
        ParameterInfo[] ps = m.GetParameters();
        object result = m.Invoke(m.IsStatic ? null : target, ps.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
        if (m.ReturnType != typeof(void))
        {
            output.WriteLine("=> " + result);
        }
    }

    /// <summary>
    /// click path [value]: presses a shown button, flips a toggle (or sets it to the value) or
    /// picks a dropdown entry.
    /// </summary>
    private static void Click(GameObject go, string value)
    {
        if (!go.activeInHierarchy)
        {
            throw new InvalidOperationException(go.name + " is not shown");
        }
        if (go.GetComponent<Button>() is Button b)
        {
            b.onClick.Invoke();
        }
        else if (go.GetComponent<Toggle>() is Toggle t)
        {
            t.isOn = value == null ? !t.isOn : bool.Parse(value);
        }
        else if (go.GetComponent<Dropdown>() is Dropdown d)
        {
            d.value = int.Parse(value);
        }
        else
        {
            throw new InvalidOperationException(go.name + " has nothing to click");
        }
    }

    /// <summary>
    /// input mouse BUTTON down|up, input axis NAME VALUE, input touch PHASE X Y [DX DY] (one more
    /// finger), input text PATH TEXT (typed into a field), input clear. Values hold until changed.
    /// </summary>
    private static void SetInput(string[] a)
    {
        Func<int, float> f = i => a.Length > i ? float.Parse(a[i], CultureInfo.InvariantCulture) : 0f;
        switch (a[1])
        {
            case "mouse":
                UnityEngine.Input.SetMouseButton(int.Parse(a[2]), a[3] == "down");
                break;
            case "axis":
                UnityEngine.Input.SetAxis(a[2], f(3));
                break;
            case "touch":
                UnityEngine.Input.AddTouch(new Touch { phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), a[2], true), position = new Vector2(f(3), f(4)), deltaPosition = new Vector2(f(5), f(6)) });
                break;
            case "text":
                Find(a[2]).GetComponent<Text>().text = a[3];
                break;
            case "clear":
                UnityEngine.Input.Clear();
                break;
            default:
                throw new ArgumentException("input mouse|axis|touch|text|clear");
        }
    }

    /// <summary>
    /// Prints every shown object by path with what it shows.
    /// </summary>
    private void Screen()
    {
        output.WriteLine(string.Format(CultureInfo.InvariantCulture, "--- screen at {0:0.00}s", Time.time));
        foreach (GameObject root in PlayerLoop.Roots.Where(r => r.activeInHierarchy).ToArray())
        {
            Print(root, root.name);
        }
        output.WriteLine("---");
    }

    private void Print(GameObject go, string path)
    {
        StringBuilder line = new StringBuilder(path);
        Transform t = go.transform;
        if (t.localPosition.x != 0 || t.localPosition.y != 0 || t.localPosition.z != 0)
        {
            line.Append(" pos=" + t.localPosition);
        }
        Vector3 r = t.localEulerAngles;
        if (r.x != 0 || r.y != 0 || r.z != 0)
        {
            line.Append(" rot=" + r);
        }
        if (t.localScale.x != 1 || t.localScale.y != 1 || t.localScale.z != 1)
        {
            line.Append(" scale=" + t.localScale);
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            line.Append(Describe(c));
        }
        output.WriteLine(line);
        foreach (Transform child in t)
        {
            if (child.gameObject.activeSelf)
            {
                int same = t.Cast<Transform>().TakeWhile(c => c != child).Count(c => c.name == child.name);
                Print(child.gameObject, path + "/" + child.name + (same > 0 ? "#" + (same + 1) : string.Empty));
            }
        }
    }

    /// <summary>
    /// What a component shows, or nothing; later scripts' controls add their case here.
    /// </summary>
    private static string Describe(Component c)
    {
        switch (c)
        {
            case RectTransform x when x.sizeDelta.x != 0 || x.sizeDelta.y != 0:
                return " size=" + x.sizeDelta + " anchor=" + x.anchorMin;
            case Text x:
                return " \"" + x.text + "\"";
            case Toggle x:
                return x.isOn ? " [x]" : " [ ]";
            case Dropdown x:
                return " dropdown=" + x.value;
            case Image x:
                return " image=" + (x.sprite != null ? x.sprite.name ?? x.sprite.texture.width + "x" + x.sprite.texture.height : "none");
            case RawImage x:
                return " raw=" + Texture(x.texture);
            case Button x:
                return " (button)";
            case Renderer x:
                return " renderer=" + (x.enabled ? "on" : "off") + (x.material != null ? " material=" + x.material.name + (x.material.mainTexture != null ? " texture=" + Texture(x.material.mainTexture) : string.Empty) : string.Empty);
            case Collider x:
                return " collider=" + (x.enabled ? "on" : "off");
            case AudioSource x:
                return " audio=" + (x.clip != null ? x.clip.name : "none");
            case WireframeBehaviour x:
                return " wireframe=" + (x.enabled ? "on" : "off");
            case Camera x:
                return " camera=" + (x.enabled ? "on" : "off") + (x.eventMask != -1 ? " eventMask=" + x.eventMask : string.Empty);
            case UnityEngine.Animation x:
                return " animation=" + (x.isPlaying ? "playing" : "stopped");
            case TrackableBehaviour x:
                return " target=" + x.CurrentStatus;
            case VuforiaAbstractBehaviour x:
                return " vuforia=" + (x.enabled ? "on" : "off") + " player=" + (x.UnityPlayer != null ? x.UnityPlayer.GetType().Name : "none");
            case UniWebView x:
                return " web=" + (x.Shown ? "shown " : "hidden ") + x.Url + " frame=" + x.Frame;
            default:
                return string.Empty;
        }
    }

    private static string Texture(Texture t)
    {
        if (t == null)
        {
            return "none";
        }
        string state = t is WebCamTexture w ? (w.isPlaying ? " playing" : " paused") : string.Empty;
        return t.name + " " + t.width + "x" + t.height + state;
    }

    /// <summary>
    /// Splits at spaces; double quotes keep spaces in one word.
    /// </summary>
    private static string[] Split(string line)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        foreach (char ch in line)
        {
            if (ch == '"')
            {
                quoted = !quoted;
                word = word ?? new StringBuilder();
            }
            else if (ch == ' ' && !quoted)
            {
                if (word != null)
                {
                    words.Add(word.ToString());
                }
                word = null;
            }
            else
            {
                (word = word ?? new StringBuilder()).Append(ch);
            }
        }
        if (word != null)
        {
            words.Add(word.ToString());
        }
        return words.ToArray();
    }
}
