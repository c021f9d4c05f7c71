/*
 * Identifies a certificate by thumbprint and public key, with an optional UTC ignore-until time.
 */
using System;

namespace MobileClientLayer.Data
{
    public class CertificateDescriptor
    {
        public string Thumbprint;
        public string PublicKey;
        public DateTime? IgnoredUntilUtc;
    }
}
