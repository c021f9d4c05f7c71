/*
 * Server key kinds with codes 0 to 5.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum ServerKeyType
    {
        ServerKeyTypeCertificate = 0,
        ServerKeyTypePkcs11,

        /// <summary>
        /// These follow Pkcs11 = 1, so Local is 2 and Shared is 5.
        /// </summary>
        Local, RemoteServer, Normal, Shared
    }
}
