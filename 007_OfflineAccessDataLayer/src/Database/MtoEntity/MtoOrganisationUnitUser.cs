/*
 * Represents an organisation unit user as a persisted entity: profile and address strings with
 * column length limits, credential bytes, Active Directory settings, and last login and
 * password-change times. DataName builds the display text, IsDeactivated derives a state from
 * ValidTimeStampUtc, and Compare2 checks field by field whether two users hold the same data,
 * returning false at the first difference. Both time properties pass every value assigned through
 * their setters through CorrectDateTimeKind. Their field initialisers, however, write the current
 * UTC time straight into the backing field.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public class MtoOrganisationUnitUser : JalrotorOrganisationUnit, IActiveDirectoryMtoData, INamedMtoDataObject
    {
        [MaxLength(50)]
        public string FirstName { get; set; }
        [MaxLength(50)]
        public string LastName { get; set; }
        /// <summary>
        /// UserName is indexed, closes the DataName text and is the whole result of ToString.
        /// </summary>
        [Index]
        [MaxLength(50)]
        public string UserName { get; set; }
        /// <summary>
        /// No longer used. Can't remove, because SQLite with EFCore doesn't support DropColumns - a completely rebuild of the table would be necessary.
        /// </summary>
        [Obsolete("No longer used. Can't remove, because SQLite with EFCore doesn't support DropColumns - a completely rebuild of the table would be necessary: https://sqlite-notes.example/ef-core/fix-sqlite-migration/")]
        [MaxLength(5)]
        public string Initials { get; set; }
        public string Description { get; set; }
        [MaxLength(10)]
        public string Language { get; set; }
        [MaxLength(50)]
        public string Office { get; set; }
        [MaxLength(50)]
        public string Phone { get; set; }
        [MaxLength(50)]
        public string Mobilephone { get; set; }
        [MaxLength(255)]
        public string Mail { get; set; }
        [MaxLength(50)]
        public string ZipCode { get; set; }
        [MaxLength(200)]
        public string Street { get; set; }
        [MaxLength(50)]
        public string Place { get; set; }
        [MaxLength(50)]
        public string Province { get; set; }
        [MaxLength(50)]
        public string Country { get; set; }
        /// <summary>
        /// IgnoreDataMember keeps UserSalt and CheckHash out of data contract serialization.
        /// Compare2 does not look at them, so two users that differ only in these bytes, or in
        /// UserType, count as equal.
        /// </summary>
        [IgnoreDataMember]
        public byte[] UserSalt { get; set; }
        [IgnoreDataMember]
        public byte[] CheckHash { get; set; }
        [MaxLength(100)]
        public string ActiveDirectoryDomain { get; set; }
        public bool HasToChangePasswordOnNextLogin { get; set; }
        public bool RestrictiveUser { get; set; }

        /// <summary>
        /// Nullable, so a user may have no last login at all. New instances start at their creation
        /// time in UTC, and this initialiser skips CorrectDateTimeKind, which runs only on later
        /// assignments through the setter.
        /// </summary>
        private DateTime? _lastLoginUtc = DateTime.UtcNow;
        public DateTime? LastLoginUtc
        {
            get
            {
                return _lastLoginUtc;
            }
            set
            {
                _lastLoginUtc = value.CorrectDateTimeKind();
            }
        }

        /// <summary>
        /// Unlike the last login this time cannot be null. A new instance starts at the current UTC
        /// time, set directly in the field.
        /// </summary>
        private DateTime _lastPasswordChangeUtc = DateTime.UtcNow;
        public DateTime LastPasswordChangeUtc
        {
            get
            {
                return _lastPasswordChangeUtc;
            }
            set
            {
                _lastPasswordChangeUtc = value.CorrectDateTimeKind();
            }
        }

        public MtoOrganisationUnitUserType UserType { get; set; }

        /// <summary>
        /// Computed and never serialized: true only when ValidTimeStampUtc has a value that lies
        /// before the current UTC time. A validity end one minute in the past reads as deactivated,
        /// while one in the future, or no value at all, reads as active.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDeactivated
        {
            get
            {
                if (ValidTimeStampUtc.HasValue == true)
                {
                    return ValidTimeStampUtc.Value < DateTime.UtcNow;
                }

                return false;
            }
        }

        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.MtoOrganisationUnitUser;
        }

        /// <summary>
        /// Builds "LastName, FirstName (UserName)". With LastName L, FirstName F and UserName u the
        /// result is "L, F (u)". A null or whitespace FirstName drops the comma part and gives "L
        /// (u)". A null LastName or UserName adds nothing, because StringBuilder.Append ignores
        /// null.
        /// </summary>
        public override String DataName()
        {
            StringBuilder userName = new StringBuilder();
            userName.Append(LastName);
            if (String.IsNullOrWhiteSpace(FirstName) == false)
            {
                userName.Append(", ");
                userName.Append(FirstName);
            }
            userName.Append(" (");
            userName.Append(UserName);
            userName.Append(')');
            return userName.ToString();
        }

        /// <summary>
        /// Expects otherData to be a MtoOrganisationUnitUser, since each direct cast throws
        /// InvalidCastException otherwise. String fields use ordinal value equality, so null and an
        /// empty string count as different.
        /// </summary>
        protected override bool Compare2(MtoData otherData)
        {
            if (FirstName != ((MtoOrganisationUnitUser)otherData).FirstName)
            {
                return false;
            }

            if (LastName != ((MtoOrganisationUnitUser)otherData).LastName)
            {
                return false;
            }

            if (UserName != ((MtoOrganisationUnitUser)otherData).UserName)
            {
                return false;
            }

#pragma warning disable CS0612 // Typ oder Element ist veraltet
            // Initials is marked Obsolete but still takes part in the comparison.
            if (Initials != ((MtoOrganisationUnitUser)otherData).Initials)
            {
                return false;
            }
#pragma warning restore CS0612 // Typ oder Element ist veraltet

            if (Description != ((MtoOrganisationUnitUser)otherData).Description)
            {
                return false;
            }

            if (Language != ((MtoOrganisationUnitUser)otherData).Language)
            {
                return false;
            }

            if (Office != ((MtoOrganisationUnitUser)otherData).Office)
            {
                return false;
            }

            if (Phone != ((MtoOrganisationUnitUser)otherData).Phone)
            {
                return false;
            }

            if (Mobilephone != ((MtoOrganisationUnitUser)otherData).Mobilephone)
            {
                return false;
            }

            if (Mail != ((MtoOrganisationUnitUser)otherData).Mail)
            {
                return false;
            }

            if (ZipCode != ((MtoOrganisationUnitUser)otherData).ZipCode)
            {
                return false;
            }

            if (Street != ((MtoOrganisationUnitUser)otherData).Street)
            {
                return false;
            }

            if (Place != ((MtoOrganisationUnitUser)otherData).Place)
            {
                return false;
            }

            if (Province != ((MtoOrganisationUnitUser)otherData).Province)
            {
                return false;
            }

            if (Country != ((MtoOrganisationUnitUser)otherData).Country)
            {
                return false;
            }

            if (Color != ((MtoOrganisationUnitUser)otherData).Color)
            {
                return false;
            }

            if (ActiveDirectoryDomain != ((MtoOrganisationUnitUser)otherData).ActiveDirectoryDomain)
            {
                return false;
            }

            if (ActiveDirectoryObjektId != ((MtoOrganisationUnitUser)otherData).ActiveDirectoryObjektId)
            {
                return false;
            }

            if (ActiveDirectorySync != ((MtoOrganisationUnitUser)otherData).ActiveDirectorySync)
            {
                return false;
            }

            if (ActiveDirectoryProfileId != ((MtoOrganisationUnitUser)otherData).ActiveDirectoryProfileId)
            {
                return false;
            }

            if (HasToChangePasswordOnNextLogin != ((MtoOrganisationUnitUser)otherData).HasToChangePasswordOnNextLogin)
            {
                return false;
            }

            // Last login times are compared only when both sides have a value. If either is null
            // the difference is ignored, so null against any time counts as equal.
            DateTime? otherLastLoginUTC = ((MtoOrganisationUnitUser)otherData).LastLoginUtc;
            if (LastLoginUtc.HasValue == true && otherLastLoginUTC.HasValue == true)
            {
                if (DateTime.Compare(LastLoginUtc.Value, otherLastLoginUTC.Value) != 0)
                {
                    return false;
                }
            }

            // DateTime.Compare looks only at ticks, so two times with equal ticks but different
            // Kind still match.
            if (DateTime.Compare(LastPasswordChangeUtc, ((MtoOrganisationUnitUser)otherData).LastPasswordChangeUtc) != 0)
            {
                return false;
            }

            if (RestrictiveUser != ((MtoOrganisationUnitUser)otherData).RestrictiveUser)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only UserName, not the fuller text built by DataName.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }
    }
}
