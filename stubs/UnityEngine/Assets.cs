// Stand-in for the Unity engine's rendering, media and asset types. Nothing is drawn or played:
// cameras, renderers, colliders, materials, audio and animations only hold their values. Textures
// keep their size and pixels (EncodeToJPG through BitMiracle.LibJpeg.NET); the web camera is a
// device stand-in giving frames of the size asked for; an asset bundle is a zip file whose entries
// are its text assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BitMiracle.LibJpeg;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int eventMask { get; set; } = -1;
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
        public bool enabled { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// A model's animations: playing is a state, nothing moves.
    /// </summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != width * height)
            {
                throw new ArgumentException("SetPixels: " + colors.Length + " colors for a " + width + "x" + height + " texture");
            }
            pixels = (Color[])colors.Clone();
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        /// <summary>
        /// The pixels as a baseline JPEG (quality 1-100), top row first as in an image file;
        /// the texture's rows run bottom to top.
        /// </summary>
        public byte[] EncodeToJPG(int quality)
        {
            SampleRow[] rows = new SampleRow[height];
            for (int y = 0; y < height; y++)
            {
                byte[] row = new byte[width * 3];
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    row[3 * x] = (byte)(Math.Clamp(c.r, 0f, 1f) * 255f + 0.5f);
                    row[3 * x + 1] = (byte)(Math.Clamp(c.g, 0f, 1f) * 255f + 0.5f);
                    row[3 * x + 2] = (byte)(Math.Clamp(c.b, 0f, 1f) * 255f + 0.5f);
                }
                rows[y] = new SampleRow(row, width, 8, 3);
            }
            using (JpegImage image = new JpegImage(rows, Colorspace.RGB))
            using (MemoryStream jpeg = new MemoryStream())
            {
                image.WriteJpeg(jpeg, new CompressionParameters { Quality = quality });
                return jpeg.ToArray();
            }
        }

        /// <summary>
        /// Takes the size of a PNG or JPEG image; pixels are not decoded, nothing draws them.
        /// Other data leaves the texture as it was and gives false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
                return true;
            }
            for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length && data[i] == 0xFF; i += 2 + ((data[i + 2] << 8) | data[i + 3]))
            {
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                {
                    Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                    return true;
                }
            }
            return false;
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
    }

    /// <summary>
    /// The device camera: 16x16 until it plays, then frames of the size asked for, a pattern that
    /// moves with time. The host sets the device list.
    /// </summary>
    public class WebCamTexture : Texture
    {
        private readonly int requestedWidth;
        private readonly int requestedHeight;

        public static WebCamDevice[] devices { get; set; } = { new WebCamDevice { name = "Camera" } };

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            name = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            width = 16;
            height = 16;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
            : this(deviceName, requestedWidth, requestedHeight)
        {
        }

        public bool isPlaying { get; private set; }

        private float playedAt = float.MaxValue;

        /// <summary>
        /// The placeholder size until a frame after Play, as a camera's first frame arrives.
        /// </summary>
        public override int width { get { return Time.time > playedAt ? requestedWidth : base.width; } }
        public override int height { get { return Time.time > playedAt ? requestedHeight : base.height; } }

        public void Play()
        {
            isPlaying = true;
            playedAt = Math.Min(playedAt, Time.time);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color[] GetPixels()
        {
            Color[] frame = new Color[width * height];
            float shift = Time.time;
            for (int i = 0; i < frame.Length; i++)
            {
                float v = ((i % width) / (float)width + shift) % 1f;
                frame[i] = new Color(v, (i / width) / (float)height, 1f - v);
            }
            return frame;
        }
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> content = new List<Object>();

        /// <summary>
        /// Reads a bundle file: a zip whose entries become text assets named as the entry without
        /// extension. Other data gives null.
        /// </summary>
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            try
            {
                AssetBundle bundle = new AssetBundle { name = name };
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data)))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Length > 0))
                    {
                        MemoryStream bytes = new MemoryStream();
                        entry.Open().CopyTo(bytes);
                        bundle.content.Add(new TextAsset(bytes.ToArray()) { name = Path.GetFileNameWithoutExtension(entry.Name) });
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return content.OfType<T>().ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }
}
