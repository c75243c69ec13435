// Plain stand-in for Evritra.CertificateValidation, Windows' signature check of a file: there is no
// Authenticode here, so a file that is there counts as Valid and a missing one as FileNotFound.
using System.IO;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus
    {
        Valid,
        FileNotFound
    }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string path)
        {
            return File.Exists(path) ? TrustStatus.Valid : TrustStatus.FileNotFound;
        }
    }
}
