/*
 * Choices returned by GetActionForInvalidCertificate: deny, allow for this session, or allow
 * always.
 */
namespace MobileClientLayer.Enums
{
    public enum InvalidCertificateAction
    {
        Deny,
        AllowThisSession,
        AllowAlways,
    }
}
