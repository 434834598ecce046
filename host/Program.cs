using System;
using System.IO;

/// <summary>
/// Starts the AR app on the engine stand-in: host [--settings FILE] [--data DIR], then one action
/// a line on standard input until "quit" or its end.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string settings = Path.Combine(AppContext.BaseDirectory, "settings.txt");
        string data = null;
        for (int i = 0; i < args.Length; i += 2)
        {
            if (i + 1 == args.Length || (args[i] != "--settings" && args[i] != "--data"))
            {
                Console.Error.WriteLine("usage: host [--settings FILE] [--data DIR]");
                return 2;
            }
            if (args[i] == "--settings")
            {
                settings = args[i + 1];
            }
            else
            {
                data = args[i + 1];
            }
        }
        Host host = new Host(Console.Out, AppContext.BaseDirectory, true);
        host.Read(Path.Combine(AppContext.BaseDirectory, "scene.txt"));
        host.Read(settings);
        if (data != null)
        {
            host.Apply("Application.persistentDataPath = " + data);
        }
        host.Run(Console.In);
        return 0;
    }
}
