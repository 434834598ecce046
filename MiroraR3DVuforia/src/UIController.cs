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

    /// <summary>
    /// The canvas of the procedure catalogue (carousel and its popups), the canvas an open
    /// procedure is played on, and the canvas of each visualization mode, indexed by ModelMode.
    /// </summary>
    public GameObject chooseProcedureCanvas;
    public GameObject procedureCanvas;
    public GameObject[] modeCanvases = new GameObject[5];

    /// <summary>
    /// Leaves the catalogue for the procedure canvas.
    /// </summary>
    public void OpenProcedure()
    {
        chooseProcedureCanvas.SetActive(false);
        procedureCanvas.SetActive(true);
    }

    /// <summary>
    /// Leaves the procedure canvas for the catalogue.
    /// </summary>
    public void CloseProcedure()
    {
        procedureCanvas.SetActive(false);
        chooseProcedureCanvas.SetActive(true);
    }

    /// <summary>
    /// Shows the canvas of the default mode saved in the settings (the dropdown's entries are the
    /// modes after Unknown) and hides the other modes' canvases.
    /// </summary>
    public void SetDefaultMode()
    {
        Settings settings = GetComponent<Settings>();
        settings.Load();
        ModelMode mode = (ModelMode)(settings.iDefault + 1);
        for (int i = 0; i < modeCanvases.Length; i++)
        {
            if (null != modeCanvases[i])
            {
                modeCanvases[i].SetActive(i == (int)mode);
            }
        }
    }
}
