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
}
