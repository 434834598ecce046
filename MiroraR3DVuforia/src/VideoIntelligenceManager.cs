/*
 * Opens a full-screen UniWebView on the configured URL when the object starts, reloads and reshows
 * it each time the component is re-enabled, and lets other code hide it.
 */
using UnityEngine;

public class VideoIntelligenceManager : MonoBehaviour
{
    UniWebView webView;
    public string video_intelligence_url;
    public RectTransform myUITransform;

    void Start()
    {
        GameObject webViewGameObject = new GameObject("UniWebView");
        webView = webViewGameObject.AddComponent<UniWebView>();
        webView.ReferenceRectTransform = myUITransform;
        webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
        webView.Load(video_intelligence_url);
        webView.Show();

    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, so webView is still null here; Start
        // then does the first load.
        if (webView == null)
        {
            return;
        }
        webView.Load(video_intelligence_url);
        webView.Show();
    }

    public void HideWebView()
    {
        webView.Hide();
        
    }

    // Update is called once per frame
    void Update()
    {

    }
}
