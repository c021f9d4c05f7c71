using System;
using System.Runtime.Serialization;

namespace OfflineAccessDataLayer.KeyStore
{
    /// <summary>A private key of the key ring and the id of its owner (user or role).</summary>
    [DataContract]
    public class Key
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public byte[] PrivateKey { get; set; }
    }
}
