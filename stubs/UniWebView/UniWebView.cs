// Stand-in for the UniWebView in-app browser component: nothing is fetched or drawn; it records
// the page it would show, where, and whether it is shown.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public RectTransform ReferenceRectTransform { get; set; }
    public Rect Frame { get; set; }

    /// <summary>
    /// The last URL given to Load.
    /// </summary>
    public string Url { get; private set; }
    public bool Shown { get; private set; }

    public void Load(string url)
    {
        Url = url;
    }

    public bool Show()
    {
        Shown = true;
        return true;
    }

    public bool Hide()
    {
        Shown = false;
        return true;
    }
}
