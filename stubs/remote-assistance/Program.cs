// Stand-in for the supervisor's remote-assistance server: a websocket server over TLS on
// 127.0.0.1:8443 at /liferaysocket/satisfactory-portlet/ar/<user>, which sends each line typed on
// standard input (a JSON command) to the connected devices and prints what they send (texts, and
// each second the JPEG frames: count, sizes, whether they decode); and an HTTP server on
// 127.0.0.1:8085 for the media files of a folder.
// Usage: RemoteAssistanceServer <certificate folder> [media folder]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BitMiracle.LibJpeg;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Main starts both listeners, then reads standard input until it ends, sending each non-blank line
/// to every socket in devices. Each Device call runs for one connection: it registers its socket in
/// devices while connected and feeds binary messages into its own Frames, which a one-second timer,
/// each text message and the disconnect drain to the console. devices is the only state shared
/// between the input loop and the connections.
/// </summary>
public static class Program
{
    private static readonly ConcurrentDictionary<WebSocket, string> devices = new ConcurrentDictionary<WebSocket, string>();

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: RemoteAssistanceServer <certificate folder> [media folder]");
            return 2;
        }
        string media = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "media"));
        X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(Path.Combine(args[0], "server.crt"), Path.Combine(args[0], "server.key"));
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, 8443, l => l.UseHttps(certificate));
            k.Listen(IPAddress.Loopback, 8085);
        });
        WebApplication app = builder.Build();
        app.UseWebSockets();
        app.UseWhen(c => c.Connection.LocalPort == 8085, b => b.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(media),
            ServeUnknownFileTypes = true,
            OnPrepareResponse = f => Console.WriteLine("media: " + f.File.Name + " (" + f.File.Length + " bytes)")
        }));
        app.Map("/liferaysocket/satisfactory-portlet/ar/{user}", (Func<HttpContext, string, Task>)Device);
        app.Start();
        Console.WriteLine("wss://127.0.0.1:8443/liferaysocket/satisfactory-portlet/ar/<user>, media " + media + " on http://127.0.0.1:8085/");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (line.Trim().Length > 0)
            {
                byte[] text = Encoding.UTF8.GetBytes(line);
                foreach (WebSocket ws in devices.Keys)
                {
                    ws.SendAsync(text, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                Console.WriteLine("sent to " + devices.Count + " device(s)");
            }
        }
        app.WaitForShutdown();
        return 0;
    }

    /// <summary>
    /// One device's socket: prints its texts as they come and its frames once a second.
    /// </summary>
    private static async Task Device(HttpContext context, string user)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }
        WebSocket ws = await context.WebSockets.AcceptWebSocketAsync();
        devices[ws] = user;
        Console.WriteLine("device " + user + " connected");
        Frames frames = new Frames(user);
        using (Timer timer = new Timer(_ => frames.Print(), null, 1000, 1000))
        {
            try
            {
                MemoryStream message = new MemoryStream();
                byte[] buffer = new byte[65536];
                while (true)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (r.EndOfMessage)
                    {
                        if (r.MessageType == WebSocketMessageType.Text)
                        {
                            frames.Print();
                            Console.WriteLine("device " + user + " text: " + Encoding.UTF8.GetString(message.ToArray()));
                        }
                        else
                        {
                            frames.Add(message.ToArray());
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (WebSocketException e)
            {
                Console.WriteLine("device " + user + ": " + e.Message);
            }
        }
        devices.TryRemove(ws, out _);
        frames.Print();
        Console.WriteLine("device " + user + " disconnected after " + frames.Total + " frame(s)");
    }

    /// <summary>
    /// The frames of one device since the last print: their sizes and what they decode to.
    /// </summary>
    private sealed class Frames
    {
        private readonly string user;
        private readonly ConcurrentQueue<Tuple<int, string>> received = new ConcurrentQueue<Tuple<int, string>>();
        public int Total;

        public Frames(string user)
        {
            this.user = user;
        }

        public void Add(byte[] data)
        {
            string decoded;
            try
            {
                JpegImage image = new JpegImage(new MemoryStream(data));
                decoded = "JPEG " + image.Width + "x" + image.Height;
            }
            catch (Exception e)
            {
                decoded = "not a JPEG (" + e.Message + ")";
            }
            Interlocked.Increment(ref Total);
            received.Enqueue(Tuple.Create(data.Length, decoded));
        }

        public void Print()
        {
            Tuple<int, string>[] f = Drain(received);
            if (f.Length > 0)
            {
                string kinds = string.Join(", ", f.GroupBy(x => x.Item2).Select(g => g.Count() + " " + g.Key));
                Console.WriteLine("device " + user + " frames: " + f.Length + " (total " + Total + "), " + f.Min(x => x.Item1) + "-" + f.Max(x => x.Item1) + " bytes, " + kinds);
            }
        }

        private static T[] Drain<T>(ConcurrentQueue<T> queue)
        {
            return Enumerable.Range(0, queue.Count).Select(_ => queue.TryDequeue(out T t) ? t : default).ToArray();
        }
    }
}
