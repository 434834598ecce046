using System.IO;
using UnityEngine.Networking;

/// <summary>
/// Writes a downloaded asset bundle to its cache path as it arrives, so it is loaded from there
/// (and again offline) as a local file.
/// </summary>
public class CustomAssetBundleDownloadHandler : DownloadHandler
{
    private readonly string cachePath;
    private FileStream file;

    public CustomAssetBundleDownloadHandler(string cachePath)
    {
        this.cachePath = cachePath;
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (file == null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
            file = new FileStream(cachePath, FileMode.Create, FileAccess.Write);
        }
        file.Write(data, 0, dataLength);
        return true;
    }

    protected override void CompleteContent()
    {
        if (file != null)
        {
            file.Dispose();
            file = null;
        }
    }

    /// <summary>
    /// The bundle as kept at the cache path.
    /// </summary>
    protected override byte[] GetData()
    {
        return File.Exists(cachePath) ? File.ReadAllBytes(cachePath) : null;
    }
}
