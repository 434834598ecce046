using UnityEngine;


public class DigitalTwinManager : MonoBehaviour
{


    UniWebView webView;
    public string digital_twin_url;
    public RectTransform myUITransform;

    // Start is called before the first frame update
    void Start()
    {
        // The view lives on its own new GameObject, apart from this component.
        GameObject webViewGameObject = new GameObject("UniWebView");
        webView = webViewGameObject.AddComponent<UniWebView>();
        webView.ReferenceRectTransform = myUITransform;
        webView.Frame = new Rect(0, 0, Screen.width, Screen.height);

        webView.Load(digital_twin_url);
        webView.Show();


    }

    void OnEnable()
    {
        // Every enable reloads the URL, so the page restarts each time this object is shown again.
        // The first enable comes before Start, which does the first load.
        if (webView == null)
        {
            return;
        }
        webView.Load(digital_twin_url);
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
