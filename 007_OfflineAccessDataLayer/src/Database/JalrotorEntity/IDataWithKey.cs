using MtoEncryptionLibV2.Keys;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>Data that carries its own public key and the kind of that key.</summary>
    public interface IDataWithKey
    {
        MtoKeyType? EncryptionKeyType { get; set; }
        byte[] PublicKey { get; }
    }
}
