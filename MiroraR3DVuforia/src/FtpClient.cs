using System;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;

/// <summary>
/// Downloads files from the media server over FTP. The server is the first line of
/// Config/MediaServer.txt in persistentDataPath (e.g. ftp://127.0.0.1:2121); a remote path is a
/// path on it, or a whole ftp:// address.
/// </summary>
public static class FtpClient
{
    private const string CONFIG_FILE = "Config/MediaServer.txt";
    private const int TIMEOUT_MS = 20000;

    /// <summary>
    /// Copies the remote file to localPath; false, with nothing written there, when the server or
    /// the file can't be had.
    /// </summary>
    public static bool Download(string remotePath, string localPath, string user, string password)
    {
        string partPath = localPath + ".part";
        try
        {
            string server = File.ReadLines(Path.Combine(Application.persistentDataPath, CONFIG_FILE)).First().Trim();
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(new Uri(server.TrimEnd('/') + "/"), remotePath.TrimStart('/')));
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(user, password);
            request.UseBinary = true;
            request.Timeout = TIMEOUT_MS;
            request.ReadWriteTimeout = TIMEOUT_MS;

            using (WebResponse response = request.GetResponse())
            using (Stream remote = response.GetResponseStream())
            using (FileStream local = File.Create(partPath))
            {
                remote.CopyTo(local);
            }
            File.Move(partPath, localPath, true);
            return true;
        }
        catch (Exception ex)
        {
            CoreController.R3DMsgHandler("FtpClient Download " + remotePath + ": " + ex.Message);
            if (File.Exists(partPath))
                File.Delete(partPath);
            return false;
        }
    }
}
