// Stand-in for a member of the Mono class library that Unity's runtime has and .NET 10 does not:
// System.Net.ICertificatePolicy (the old ServicePointManager certificate hook).
namespace System.Net
{
    using System.Security.Cryptography.X509Certificates;

    public interface ICertificatePolicy
    {
        bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem);
    }
}
