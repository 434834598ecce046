using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start screen, where a badge logs the user in: NFCController hands it each tag read. The
/// user behind a tag is the badge's entry in Config/Badges.json under persistentDataPath, the
/// login (CoreController.LoginInfo) that tag gives.
/// </summary>
public class StartScreenController : MonoBehaviour
{
    public CoreController coreController;

    /// <summary>
    /// The last tag read, and the texts that show it and why it did not log in.
    /// </summary>
    public string nfcTag;
    public Text tagText;
    public Text messageText;

    [Serializable]
    public class Badge
    {
        public string Tag;
        public LoginInfo LoginInfo;
    }

    [Serializable]
    public class Badges
    {
        public Badge[] badges;
    }

    /// <summary>
    /// Keeps and shows the tag read.
    /// </summary>
    public void GetNFCTag(string tag)
    {
        nfcTag = tag;
        tagText.text = tag;
        messageText.text = string.Empty;
    }

    /// <summary>
    /// Logs in the user behind the tag and leaves the start screen for the procedure carousel,
    /// loaded again for that user's session type; a tag no badge has leaves the screen as it is,
    /// with the reason.
    /// </summary>
    public void EnterAuthenticationMode(string tag)
    {
        string path = Path.Combine(Application.persistentDataPath, "Config", "Badges.json");
        Badges known = File.Exists(path) ? JsonUtility.FromJson<Badges>(File.ReadAllText(path)) : null;
        Badge badge = null == known || null == known.badges ? null : known.badges.FirstOrDefault(b => b.Tag == tag);
        if (null == badge)
        {
            messageText.text = "Unknown card " + tag;
            return;
        }
        coreController.LoginInfo = badge.LoginInfo;
        CoreController.R3DMsgHandler("StartScreenController user " + badge.LoginInfo.UserData.UserGameId + " logged in (" + badge.LoginInfo.SessionType + ")");
        gameObject.SetActive(false);
        coreController.GetComponent<UIController>().chooseProcedureCanvas.SetActive(true);
        coreController.GetComponent<AssetBundleController>().Reconnect();
    }
}
