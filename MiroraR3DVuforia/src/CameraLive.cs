/*
 * Shows the first camera device's live feed on this object's renderer, scaled to fill the screen.
 * Start opens the feed at a fraction of the screen resolution and fits the plane. Update refits it
 * once real frame sizes arrive, because the texture reports a width of 16 before then. Enabling
 * and disabling resume and pause the same feed, and destruction stops it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraLive : MonoBehaviour
{
    private string deviceName;
    private WebCamTexture wct;
    private int qWidth, qHeight;
    public float quality = 0.5f;
    float timer;
    bool setSpec, webcamCheck;

    void Start()
    {
        // A zero event mask stops the parent camera from sending pointer events to the objects it
        // sees.
        transform.parent.GetComponent<Camera>().eventMask = 0;
        WebCamDevice[] devices = WebCamTexture.devices;
        deviceName = devices[0].name;

        // The requested size is only a hint: with quality 0.5, a 1920x1080 screen asks for
        // 960x540.
        qWidth = Mathf.CeilToInt(Screen.width * quality);
        qHeight = Mathf.CeilToInt(Screen.height * quality);

        wct = new WebCamTexture(deviceName, qWidth, qHeight, 30);
        wct.Play();
        SetFeedPlane();

        GetComponent<Renderer>().material.mainTexture = wct;
    }

    void OnEnable()
    {
        if (wct != null)
        {
            wct.Play();
        }
    }

    void OnDisable()
    {
        if (wct != null)
        {
            wct.Pause();
        }
    }

    void OnDestroy()
    {
        if (wct != null)
        {
            wct.Stop();
            wct = null;
        }
    }

    public void PlayResumeVideo()
    {
        if (wct.isPlaying)
        {
            //pause
            wct.Pause();
        }
        else
        {
            //resume
            wct.Play();
        }
    }

    void Update()
    {
        if (wct.width != 16 && !webcamCheck)
        {
            webcamCheck = true;
            SetFeedPlane();
        }
    }

    void SetFeedPlane()
    {
        float aspect, scale;
        // Portrait example: a 1080x1920 screen (aspect 0.5625) and a 640x480 feed (1.333) give a
        // scale of 0.422. That is below 1, so aspect becomes 1.333 and scale becomes 1, which
        // keeps the feed's proportions.
        if (wct.width < Screen.width)
        {
            aspect = (float)Screen.width / (float)Screen.height;
            scale = aspect / ((float)wct.width / (float)wct.height);

            if (scale < 1.0f)
            {
                aspect = (1.0f / scale) * aspect;
                scale = 1;
            }
        }
        else
        {
            aspect = (float)wct.width / (float)wct.height;
            scale = 1;
        }

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            transform.localEulerAngles = new Vector3(0, 0, 90);
            transform.localScale = new Vector3(scale, aspect, 1);
        }

        else
        {
            transform.localEulerAngles = new Vector3(0, 0, 180);
            transform.localScale = new Vector3(aspect, scale, 1);
        }

        // Rear cameras have their vertical axis mirrored.
        if (!WebCamTexture.devices[0].isFrontFacing)
        {
            transform.localScale = new Vector3(transform.localScale.x, -transform.localScale.y, 1);
        }
    }



}
