// Stand-in for Unity's UnityEngine.Networking.CertificateHandler (engine not available here).
namespace UnityEngine.Networking
{
    /// <summary>
    /// Decides whether an https server certificate is accepted; consulted only when set on a request.
    /// </summary>
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool Validate(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }
    }
}
