using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class MediaDownloader : MonoBehaviour
{

    private static MediaDownloader _instance;

    public static MediaDownloader Instance()
    {
        // Unity's bool conversion treats a destroyed object as false, so the scene is searched
        // again once the cached instance is gone.
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(MediaDownloader)) as MediaDownloader;
            if (!_instance)
            {
                Debug.LogError("There needs to be one active MediaDownloader script on a GameObject in your scene.");
            }
        }

        // This is null when no active MediaDownloader exists, after the error is logged.
        return _instance;
    }

    /// <summary>
    /// Evento che viene notificato al termine del download del media.
    /// </summary>
    public event EventHandler<DownloadEventArgs> DownloadComplete;

    // The transfers run one after another on a worker thread, so a request for a file that an
    // earlier one is fetching finds it there (null) instead of fetching it again.
    private System.Threading.Tasks.Task<bool?> _transfers = System.Threading.Tasks.Task.FromResult<bool?>(true);

    /// <summary>
    /// Download del file "identificato come Media" tramite protocollo FTP.
    /// (Sincrono con memoization del media)
    /// </summary>
    /// <param name="remoteFilePath">Filepath remoto del media richiesto.</param>
    /// <param name="type">Tipo di media.</param>
    /// <returns></returns>
    private IEnumerator Download(string remoteFilePath, FileType type)
    {
        string localFilepath = null;
        // The FTP transfer runs on a worker thread, so the frames go on while it lasts.
        System.Threading.Tasks.Task<bool?> transfer = null;
        try
        {
            string MediaCacheFolder = Application.persistentDataPath + "/MediaCache";
            localFilepath = MediaCacheFolder + @"/" + Path.GetFileName(remoteFilePath);

            //controllo se esiste cartella destinazione altrimenti la creo
            if (!Directory.Exists(MediaCacheFolder))
            {
                Directory.CreateDirectory(MediaCacheFolder);
                CoreController.R3DMsgHandler("MediaDownloader Download MediaCache folder created.");
            }

            // The cache is keyed only by file name, so remote paths sharing a name map to one
            // local file, and an existing file is reported as ready without fetching again.
            if (!File.Exists(localFilepath))
            {
                transfer = _transfers = _transfers.ContinueWith(t => File.Exists(localFilepath) ? (bool?)null : FtpClient.Download(remoteFilePath, localFilepath, "anonymous", "ftp@mediahost.example"));
            }
            else
            {
                if (DownloadComplete != null)
                {
                    DownloadComplete(null, new DownloadEventArgs(localFilepath, type, remoteFilePath));
                }
            }
        }
        catch (Exception ex)
        {
            // An exception is reported as a failed download, so listeners are not left waiting.
            CoreController.R3DMsgHandler("MediaDownloader DownloadFile Exception: " + ex.ToString());
            if (DownloadComplete != null)
            {
                DownloadComplete(null, new DownloadEventArgs(null, type, remoteFilePath));
            }
        }
        while (transfer != null && !transfer.IsCompleted)
        {
            yield return null;
        }
        if (transfer != null && transfer.Result != false)
        {
            if (transfer.Result == true)
                CoreController.R3DMsgHandler("MediaDownloader DownloadFile OK!");
            if (DownloadComplete != null)
            {
                // The sender is always null, so listeners cannot tell which
                // MediaDownloader raised the event.
                DownloadComplete(null, new DownloadEventArgs(localFilepath, type, remoteFilePath));
            }
        }
        else if (transfer != null)
        {
            CoreController.R3DMsgHandler("MediaDownloader DownloadFile FtpClient Error");
            if (DownloadComplete != null)
            {
                // Failure is signalled with no media path, so listeners must check it before
                // reading the file.
                DownloadComplete(null, new DownloadEventArgs(null, type, remoteFilePath));
            }
        }
    }

    private Texture2D LoadImage(byte[] imageRaw)
    {
        // The 2x2 size is replaced by the decoded image's own size when LoadImage succeeds.
        Texture2D tex = new Texture2D(2, 2);
        if (tex.LoadImage(imageRaw))
        {
            return tex;
        }
        return null;
    }

    /// <summary>
    /// Download del file "identificato come Media" tramite protocollo FTP.
    /// (Asincrono con memoization del media)
    /// </summary>
    /// <param name="path">Filepath remoto del media richiesto.</param>
    ///<param name="type">Tipo di media.</param>
    public void DownloadAsync(string path, FileType type)
    {
        // The coroutine is tied to this component, so disabling or destroying its GameObject stops
        // it.
        StartCoroutine(Download(path, type));
    }

    /// <summary>
    /// Caricamento di un'immagine da file locale.
    /// </summary>
    /// <param name="localFilePath"></param>
    /// <returns></returns>
    public Texture2D LoadImageFromFile(string localFilePath)
    {
        // The file is read and decoded at once, with no request to wait for.
        try
        {
            return LoadImage(File.ReadAllBytes(localFilePath));
        }
        catch (Exception ex)
        {
            CoreController.R3DMsgHandler("MediaDownloader LoadImageFromFile Error:" + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Caricamento di una traccia audio da file locale.
    /// </summary>
    /// <param name="localFilePath"></param>
    /// <returns></returns>
    public AudioClip LoadAudioClipFromFile(string localFilePath)
    {
        WWW audioFile = new WWW("file://" + localFilePath);
        // This blocks the same way as the image load, checking every 100 ms.
        while (!audioFile.isDone)
        {
            System.Threading.Thread.Sleep(100);
        }
        if (string.IsNullOrEmpty(audioFile.error))
        {
            return audioFile.GetAudioClip();
        }
        else
        {
            CoreController.R3DMsgHandler("MediaDownloader LoadAudioClipFromFile WWW Error:" + audioFile.error);
            return null;
        }
    }
}

public class DownloadEventArgs : EventArgs
{
    private FileType _type;
    public FileType MediaType
    {
        get { return _type; }

    }

    private string _path;
    public string MediaPath
    {
        get { return _path; }

    }

    /// <summary>
    /// The remote path the download was asked for.
    /// </summary>
    public string RemotePath { get; }

    public DownloadEventArgs(string filePath, FileType mediaType, string remotePath)
    {
        _path = filePath;
        _type = mediaType;
        RemotePath = remotePath;
    }
}
