/*
 * Checks whether a signed file's certificate subject, upper-cased, contains the given text. If the
 * file has no readable signing certificate, or any step throws, the answer is false.
 */
using System;
using System.Linq;

using System.Security;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace NfcLib
{
    class VerifySignature
    {
        public bool IsDigitallySigned(string filename, string signature)
        {
            bool result = false;

            try
            {
                X509Certificate cert1 = X509Certificate.CreateFromSignedFile(@filename);
                X509Certificate2 cert2 = new X509Certificate2(cert1);
                // Only the subject is upper-cased and Contains compares case-sensitively, so
                // lowercase letters in the signature argument never match.
                result = cert2.Subject.ToUpper().Contains(signature);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NAL: " + "NfcLib IsDigitallySigned waring " + ex.Message);
                result = false;
            }
            return result;
        }
    }
}
