/*
 * Stores one connection profile: server, database and user names, display options, a
 * fingerprint-encrypted password and ignored certificates. Newtonsoft.Json serializes it and skips
 * the two computed properties marked JsonIgnore. The offline database name is derived from
 * ProfileId, and Copy makes a shallow clone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MobileClientLayer.Data
{
    public class UserProfile
    {
        public Guid ProfileId { get; set; }

        public string DatabaseName { get; set; }
        public string DatabasePath { get; set; }
        public string ServerAddress { get; set; }
        public string UserName { get; set; }

        public string ProfileName { get; set; }

        [JsonIgnore]
        public string ProfileNameGenerated
        {
            get
            {
                // For example, a blank ProfileName with ServerAddress "srv" and DatabaseName "db"
                // yields "srv->db".
                if (!string.IsNullOrWhiteSpace(ProfileName))
                    return ProfileName;
                else
                    return ServerAddress + "->" + DatabaseName;
            }
        }

        public byte[] FingerprintEncryptedPassword { get; set; }

        [JsonIgnore]
        public bool CanUseFingerprintAuth => FingerprintEncryptedPassword != null;

        public Guid? DatabaseId { get; set; }
        public Guid? UserId { get; set; }

        public bool ShowSearchTab { get; set; } = true;

        public bool ShowAllPasswordsInSearchTab { get; set; } = true;


        public DateTime? LastOfflineSyncUtc { get; set; }


        public bool DoNotAskForFingerprintAgain { get; set; }

        public bool HidePersonalTab { get; set; }

        public List<CertificateDescriptor> IgnoredCertificates { get; set; }

        public int EncryptionVersion { get; set; }

        public string GetOfflineDatabaseName()
        {
            // For example, this gives "db_" followed by the ProfileId in the default hyphenated
            // Guid format.
            return $"db_{ProfileId}";
        }

        public UserProfile Copy()
        {
            // MemberwiseClone is shallow, so the clone shares the IgnoredCertificates list and the
            // FingerprintEncryptedPassword array with the original.
            return (UserProfile) this.MemberwiseClone();
        }
    }
}
