/*
 * Owns the state shared by all online operation groups: the API client, the certificate handler,
 * the user profile and the UI callback. The constructor creates every group with a reference back
 * to this object. Api stays unset until OnlineAuthOperations is constructed, because its
 * constructor creates Api. The API's HTTP handler comes from the callback, and
 * ShouldAllowInvalidCertifiacte decides about certificates that fail validation.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using MobileClientLayer.Callbacks;
using MobileClientLayer.Data;
using MobileClientLayer.Session;
using VelrivikApi;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineOperations : IDisposable
    {
        /// <summary>
        /// Assigned by the OnlineAuthOperations constructor and read by the other groups through
        /// their Api property.
        /// </summary>
        internal VelrivikApi.VelrivikApi Api;
        internal CertificateHandler CertificateHandler;
        internal readonly UserProfile DbProfile;

        internal IOnlineOperationCallback Callback;

        public OnlineAuthOperations AuthOperations;

        public OnlineSyncOperations SyncOperations;
        public OnlineOrganisationUnitOperations OrganisationUnitOperations;
        public OnlineOptionOperations OptionOperations;
        public OnlineImageOperations ImageOperations;
        public OnlineBindingOperations BindingOperations;
        public OnlinePendingRightOperations PendingRightOperations;

        private readonly object _invalidCertificateLock = new object();

        public OnlineOperations(UserProfile dbProfile, IOnlineOperationCallback callback)
        {
            Callback = callback;
            DbProfile = dbProfile;

            CertificateHandler = new CertificateHandler(dbProfile);
            // Profile changes reported by the certificate handler are passed on to the callback.
            // Dispose removes this subscription.
            CertificateHandler.OnUserProfileChanged += CertificateHandlerOnOnUserProfileChanged;

            AuthOperations = new OnlineAuthOperations(this);
            SyncOperations = new OnlineSyncOperations(this);
            OrganisationUnitOperations = new OnlineOrganisationUnitOperations(this);
            OptionOperations = new OnlineOptionOperations(this);
            ImageOperations = new OnlineImageOperations(this);
            BindingOperations = new OnlineBindingOperations(this);
            PendingRightOperations = new OnlinePendingRightOperations(this);
        }

        private void CertificateHandlerOnOnUserProfileChanged(object sender, EventArgs e)
        {
            this.Callback?.DbProfileChanged();
        }

        /// <summary>
        /// Given to the API options as the handler factory, so the callback builds each HTTP
        /// handler and receives this class's certificate decision method.
        /// </summary>
        public HttpMessageHandler CreateHttpMessageHandler()
        {
            return Callback.CreateHttpHandler(ShouldAllowInvalidCertifiacte);
        }

        /// <summary>
        /// A stored deny wins over a stored trust, and the user is asked through the callback only
        /// when neither matches. Deny is recorded for this session only. AllowThisSession passes
        /// true and AllowAlways passes false to AllowCertificate. Any exception, including one for
        /// an unknown action value, returns false, so the certificate is rejected.
        /// </summary>
        public bool ShouldAllowInvalidCertifiacte(X509Certificate2 invalidCertificate)
        {
            try
            {
                var certificateDescriptor = new CertificateDescriptor
                {
                    Thumbprint = invalidCertificate.Thumbprint,
                    PublicKey = invalidCertificate.GetPublicKeyString()
                };

                // The lock makes lookup, prompt and recording a single step, so concurrent
                // handshakes are handled one at a time.
                lock (_invalidCertificateLock)
                {
                    if (CertificateHandler.ShouldDenyCertificate(certificateDescriptor))
                        return false;

                    if (CertificateHandler.ShouldTrustCertificate(certificateDescriptor))
                        return true;

                    var result = Callback.GetActionForInvalidCertificate();
                    switch (result)
                    {
                        case Enums.InvalidCertificateAction.Deny:
                            CertificateHandler.DenyCertificateForThisSession(certificateDescriptor);
                            return false;

                        case Enums.InvalidCertificateAction.AllowThisSession:
                            CertificateHandler.AllowCertificate(certificateDescriptor, true);
                            return true;

                        case Enums.InvalidCertificateAction.AllowAlways:
                            CertificateHandler.AllowCertificate(certificateDescriptor, false);
                            return true;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only detaches the event handler. The API client and the operation groups are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            CertificateHandler.OnUserProfileChanged -= CertificateHandlerOnOnUserProfileChanged;
        }
    }
}
