/*
 * Validates server certificates for UnityWebRequest. Null or empty data is rejected; otherwise the
 * bytes are parsed as X.509 and accepted only if a chain builds, and any exception also causes a
 * rejection.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public class myCertificateHandler : CertificateHandler
{
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        if (certificateData == null || certificateData.Length == 0)
            return false;

        try
        {
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            X509Chain chain = new X509Chain();
            return chain.Build(certificate);
        }
        catch (System.Exception)
        {
            return false;
        }
    }
}
