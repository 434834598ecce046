using UnityEngine;

/// <summary>
/// Shows and hides the app's canvases and panels; on the "zController" object beside
/// CoreController.
/// </summary>
public class UIController : MonoBehaviour
{
    /// <summary>
    /// The description panel of the fullscreen view.
    /// </summary>
    public GameObject fsDescription;

    public void SetFSDescription(bool bShow)
    {
        if (null == fsDescription)
        {
            return;
        }
        fsDescription.SetActive(bShow);
    }

    /// <summary>
    /// The remote-assistance popups: the supervisor asks to stream the camera, or to talk.
    /// </summary>
    public GameObject remotePopUp;
    public GameObject remoteCallPopUp;

    public void ShowRemotePopUp()
    {
        remotePopUp.SetActive(true);
    }

    public void HideRemotePopUp()
    {
        remotePopUp.SetActive(false);
    }

    public void ShowRemoteCallPopUp()
    {
        remoteCallPopUp.SetActive(true);
    }

    public void HideRemoteCallPopUp()
    {
        remoteCallPopUp.SetActive(false);
    }
}
