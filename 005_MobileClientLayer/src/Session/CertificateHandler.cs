/*
 * Tracks which server certificates the user has allowed or denied and answers whether a given
 * certificate should be trusted or denied. Two certificates count as the same when both Thumbprint
 * and PublicKey are equal. Denials and one-session allowances live only in this instance, while
 * lasting allowances are stored in the user profile's IgnoredCertificates list. A session denial
 * outranks any allowance, and an allowance whose IgnoredUntilUtc has passed no longer counts. Only
 * changes to the profile list raise OnUserProfileChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileClientLayer.Data;
using AlleRo;

namespace MobileClientLayer.Session
{
    public class CertificateHandler
    {
        /// <summary>
        /// Equality needs both Thumbprint and PublicKey to match, and the hash adds both hash
        /// codes, so entries equal under this comparer always hash alike.
        /// </summary>
        private static readonly IEqualityComparer<CertificateDescriptor> _comparer =
            FunctionEqualityComparerFactory.Create<CertificateDescriptor>(
                (x, y) =>
                    x.Thumbprint == y.Thumbprint && x.PublicKey == y.PublicKey,
                x => x.Thumbprint.GetHashCode() + x.PublicKey.GetHashCode());

        private readonly List<CertificateDescriptor> _ignoredCertificatesThisSession;
        private readonly List<CertificateDescriptor> _deniedCertificatesThisSession;
        private readonly UserProfile _userProfile;

        public event EventHandler OnUserProfileChanged;

        public CertificateHandler(UserProfile userProfile)
        {
            _userProfile = userProfile;
            // Creating the list here lets every later Any, Add and removal use the profile list
            // without a null check.
            if (_userProfile.IgnoredCertificates == null)
                _userProfile.IgnoredCertificates = new List<CertificateDescriptor>();
            _ignoredCertificatesThisSession = new List<CertificateDescriptor>();
            _deniedCertificatesThisSession = new List<CertificateDescriptor>();
        }

        public bool ShouldDenyCertificate(CertificateDescriptor certificate)
        {
            // Only session denials are consulted, and they carry no expiry, so a denial lasts as
            // long as this instance.
            return _deniedCertificatesThisSession.Any(x => x.Thumbprint == certificate.Thumbprint && x.PublicKey == certificate.PublicKey);
        }

        public bool ShouldTrustCertificate(CertificateDescriptor certificate)
        {
            // Denials are checked first, so a certificate that is both denied and allowed is not
            // trusted.
            if (_deniedCertificatesThisSession.Any(x => x.Thumbprint == certificate.Thumbprint && x.PublicKey == certificate.PublicKey))
                return false;

            // An entry without IgnoredUntilUtc never expires; one with IgnoredUntilUtc at 10:00
            // UTC still counts at 09:59 but not at 10:01.
            if (_ignoredCertificatesThisSession.Any(x => x.Thumbprint == certificate.Thumbprint && x.PublicKey == certificate.PublicKey && (!x.IgnoredUntilUtc.HasValue || x.IgnoredUntilUtc.Value > DateTime.UtcNow)))
                return true;

            if (_userProfile.IgnoredCertificates.Any(x => x.Thumbprint == certificate.Thumbprint && x.PublicKey == certificate.PublicKey && (!x.IgnoredUntilUtc.HasValue || x.IgnoredUntilUtc.Value > DateTime.UtcNow)))
                return true;

            return false;
        }

        /// <summary>
        /// Matching entries are removed before the new one is added, so each list keeps at most one
        /// entry per certificate and the newest IgnoredUntilUtc wins. The deny list is left as is,
        /// so an earlier session denial still overrides this allowance.
        /// </summary>
        public void AllowCertificate(CertificateDescriptor certificate, bool onlyThisSession)
        {
            if (onlyThisSession)
            {
                ExcludeCertificate(_ignoredCertificatesThisSession, certificate);
                _ignoredCertificatesThisSession.Add(certificate);
            }
            else
            {
                ExcludeCertificate(_userProfile.IgnoredCertificates, certificate);
                _userProfile.IgnoredCertificates.Add(certificate);
                UserProfileChanged();
            }
        }

        public void DenyCertificateForThisSession(CertificateDescriptor certificate)
        {
            ExcludeCertificate(_deniedCertificatesThisSession, certificate);
            _deniedCertificatesThisSession.Add(certificate);
        }

        /// <summary>
        /// Both allow lists are cleared of the certificate; session denials stay untouched. The
        /// event fires only when the profile list really held a match.
        /// </summary>
        public void UndoAllowCertificate(CertificateDescriptor certificate)
        {
            ExcludeCertificate(_ignoredCertificatesThisSession, certificate);
            if (ExcludeCertificate(_userProfile.IgnoredCertificates, certificate))
                UserProfileChanged();
        }

        /// <summary>
        /// Returns true when at least one entry matched and was removed; UndoAllowCertificate uses
        /// this to decide whether the profile changed.
        /// </summary>
        private bool ExcludeCertificate(List<CertificateDescriptor> certs, CertificateDescriptor certToExclude)
        {
            var certsMatch = certs.GetMatchingItems(certToExclude, _comparer);
            foreach (var cert in certsMatch)
                certs.Remove(cert);
            return certsMatch.Any();
        }

        private void UserProfileChanged()
        {
            // The event is raised with null instead of an EventArgs instance.
            OnUserProfileChanged?.Invoke(this, null);
        }
    }
}
