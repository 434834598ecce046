/*
 * Turns a scanned QR code into a procedure download. Another component sets qrCode and
 * QRCodeFound, and while scanning is enabled, Update processes the code each frame until a path
 * clears the flag. EnterScanningCanvas shows the scan canvas and arms scanning, and
 * ExitScanningCanvas brings back the procedure chooser and disarms it. Matching uses the local and
 * remote procedure lists held by assetBundleController.
 */
using UnityEngine;

public class QRScannerControl : MonoBehaviour
{
    public bool scanEnabled;
    public bool QRCodeFound;
    public string qrCode;
    public GameObject chooseProcedureCanvas;
    public GameObject scanCanvas;
    public GameObject visualizationCanvas;
    public AssetBundleController assetBundleController;
    // Start is called before the first frame update
    void Start()
    {
        scanEnabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Both flags must be set. A code that arrives while scanning is disabled waits until
        // EnableScan(true), unless EnterScanningCanvas clears it first.
        if (scanEnabled && QRCodeFound)
        {
            ProcessQRCode(qrCode);
        }

    }

    public void EnableScan(bool enable)
    {
        scanEnabled = enable;

    }

    public void EnterScanningCanvas()
    {
        QRCodeFound = false;
        chooseProcedureCanvas.gameObject.SetActive(false);
        scanCanvas.gameObject.SetActive(true);
        visualizationCanvas.gameObject.SetActive(false);
        EnableScan(true);
    }

    public void ExitScanningCanvas()
    {

        chooseProcedureCanvas.gameObject.SetActive(true);
        scanCanvas.gameObject.SetActive(false);
        QRCodeFound = false;
        EnableScan(false);
    }


    public void ProcessQRCode(string qrCode)
    {
        Debug.Log(qrCode);

        //Check remote first
        int remoteConfirmations = 0;
        for (int i = 0; i < assetBundleController.remoteProcedureNames.Count; i++)
        {

            Debug.Log(assetBundleController.remoteProcedureNames[i].procedureSerial);
            if (qrCode == assetBundleController.remoteProcedureNames[i].procedureSerial)
            {
                Debug.Log("remote match");
                remoteConfirmations += 1;
            }

        }

        Debug.Log("remote match count: " + remoteConfirmations);

        // When more than one remote entry has the same serial, the serial goes to PopulateBySerial
        // instead of a download. Exactly one remote match falls through to the else branch.
        if (remoteConfirmations > 1)
        {
            assetBundleController.remoteProcedureNames.Clear();
            assetBundleController.PopulateBySerial(false, qrCode);
            remoteConfirmations = 0;
            ExitScanningCanvas();
        }

        else
        {

            // Local entries are checked before remote ones and take precedence. The version must
            // parse as an integer, or int.Parse throws.
            for (int i = 0; i < assetBundleController.localProcedureNames.Count; i++)
            {
                Debug.Log(assetBundleController.localProcedureNames[i].procedureSerial);

                if (qrCode == assetBundleController.localProcedureNames[i].procedureSerial)
                {
                    Debug.Log("local match");
                    assetBundleController.DownloadBundle(assetBundleController.localProcedureNames[i].procedureId, int.Parse(assetBundleController.localProcedureNames[i].version), string.Empty);
                    ExitScanningCanvas();
                    return;
                }
            }

            for (int i = 0; i < assetBundleController.remoteProcedureNames.Count; i++)
            {
                Debug.Log(assetBundleController.remoteProcedureNames[i].procedureSerial);

                if (qrCode == assetBundleController.remoteProcedureNames[i].procedureSerial)
                {
                    Debug.Log("remote match");
                    assetBundleController.DownloadBundle(assetBundleController.remoteProcedureNames[i].procedureId, int.Parse(assetBundleController.remoteProcedureNames[i].version), string.Empty);
                    ExitScanningCanvas();
                    break;
                }
            }
            Debug.Log("no procedure match");
        }

        // Every path except a local match reaches this line. The local-match return relies on
        // ExitScanningCanvas having already cleared the flag.
        QRCodeFound = false;
    }
}
