using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host's scene with its own scene and settings files on a fresh data folder, as the
/// host program does, and runs actions through it frame by frame.
/// </summary>
public sealed class AppRun : IDisposable
{
    public readonly string Data = Directory.CreateTempSubdirectory("app-tests").FullName;

    /// <summary>
    /// Settings lines read after the host's own.
    /// </summary>
    public readonly List<string> Settings = new List<string>();

    /// <summary>
    /// Frames at the real pace, for runs that wait on servers.
    /// </summary>
    public bool Realtime;

    /// <summary>
    /// The device's number format.
    /// </summary>
    public CultureInfo Culture = CultureInfo.InvariantCulture;

    public string Start(params string[] actions)
    {
        StringWriter output = new StringWriter();
        Host host = new Host(output, AppContext.BaseDirectory, Realtime);
        CultureInfo.CurrentCulture = Culture;
        host.Read(Path.Combine(AppContext.BaseDirectory, "scene.txt"));
        host.Read(Path.Combine(AppContext.BaseDirectory, "settings.txt"));
        host.Apply("Application.persistentDataPath = " + Data);
        Settings.ForEach(host.Apply);
        host.Run(new StringReader(string.Join("\n", actions)));
        return output.ToString();
    }

    /// <summary>
    /// The screens printed, in order.
    /// </summary>
    public static string[] Screens(string output)
    {
        return output.Split("--- screen").Skip(1).ToArray();
    }

    /// <summary>
    /// What a screen (the last one printed, unless given) shows for the object at path: its line
    /// without the path, or null when it is not shown.
    /// </summary>
    public static string Shown(string output, string path, int screen = -1)
    {
        string[] screens = Screens(output);
        string[] lines = screens[screen < 0 ? screens.Length + screen : screen].Split('\n');
        string line = lines.Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l == path || l.StartsWith(path + " ", StringComparison.Ordinal));
        return line == null ? null : line.Substring(path.Length).Trim();
    }

    /// <summary>
    /// The numbers of a shown "name=(a, b, c)".
    /// </summary>
    public static float[] Vector(string shown, string name)
    {
        string v = shown.Substring(shown.IndexOf(name + "=(", StringComparison.Ordinal) + name.Length + 2);
        return v.Substring(0, v.IndexOf(')')).Split(", ").Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    }

    public void Dispose()
    {
        Directory.Delete(Data, true);
    }
}
