/*
 * A certificate policy that accepts a certificate only when the reported problem code is zero and
 * rejects it otherwise.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

internal class NoCheckCertificatePolicy : ICertificatePolicy
{

    public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
    {
        return certificateProblem == 0;
    }
}
