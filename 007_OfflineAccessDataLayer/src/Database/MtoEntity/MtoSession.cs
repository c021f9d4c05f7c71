using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using AppUtils;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Current session login information
    /// </summary>
    public class MtoSession : ISynchronizeableMtoEntity
    {
        /// <summary>
        /// Set by the caller, not by the database, so a session created offline keeps the same key
        /// once it reaches the server.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// The unique sessionId. When a session is created by client, this sessIonId is null. Server will complete it when saving to db.
        /// </summary>

        [Index]
        [MaxLength(length: 64)]
        [IgnoreDataMember]
        public string SessionId { get; set; }

        /// <summary>
        /// Guid.Empty when the connection's organisation unit is not an MtoOrganisationUnitUser, so
        /// this column does not always match a user row.
        /// </summary>
        [Index]
        public Guid UserId { get; set; }

        [ForeignKey("UserId")]
        public virtual MtoOrganisationUnitUser User { get; set; }

        /// <summary>
        /// The unique ID of client instance. If we get same ID and same user again, it mean as client restarted.
        /// </summary>
        [Index]
        [IgnoreDataMember]
        public Guid ClientInstanceId { get; set; }

        /// <summary>
        /// The date time (UTS) of the user login
        /// </summary>
        public DateTime LoginTimeUtc
        {
            get { return _loginTimeUtc; }
            set { _loginTimeUtc = value.CorrectDateTimeKind(); }
        }
        private DateTime _loginTimeUtc;

        /// <summary>
        /// The date time (UTS) of the expiring login.
        /// </summary>
        [Index]
        public DateTime ExpirationTimeUtc
        {
            get { return _expirationTimeUtc; }
            set { _expirationTimeUtc = value.CorrectDateTimeKind(); }
        }
        private DateTime _expirationTimeUtc;

        /// <summary>
        /// The clients IP adress
        /// </summary>
        [MaxLength(length: 128)]
        public string ClientIpAdress { get; set; }

        /// <summary>
        /// The user's name on the client computer
        /// </summary>
        [MaxLength(length: 255)]
        public string ClientUser { get; set; }

        /// <summary>
        /// The client computer name
        /// </summary>
        [MaxLength(length: 255)]
        public string ClientComputerName { get; set; }

        /// <summary>
        /// The client type (Client, ServerAgenet, ServerTask).
        /// </summary>
        [MaxLength(length: 255)]
        public string ClientType { get; set; }

        /// <summary>
        /// The version of the client
        /// </summary>
        [MaxLength(length: 128)]
        public string ClientVersion { get; set; }

        /// <summary>
        /// The last measured latency.
        /// </summary>
        public int ClientLatencyMs { get; set; }

        /// <summary>
        /// Kept out of the database. The persisted form is
        /// LastSuccessfullAuthedAuthenticatorsAsString, so changes to this list only reach storage
        /// through that property.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public List<Guid> LastSuccessfullAuthedAuthenticators { get; set; }

        /// <summary>
        /// Stored as GUIDs joined by '|', e.g. two ids give "id1|id2". A blank or null value reads
        /// back as an empty list. A segment that is not a valid GUID makes the setter throw, and
        /// the getter throws if the list has been set to null.
        /// </summary>
        [IgnoreDataMember]
        public string LastSuccessfullAuthedAuthenticatorsAsString { get { return string.Join("|", LastSuccessfullAuthedAuthenticators.Select(c => c.ToString())); } set { LastSuccessfullAuthedAuthenticators = string.IsNullOrWhiteSpace(value) ? new List<Guid>() : value.Split('|').Select(x => new Guid(x)).ToList(); } }


        /// <summary>
        /// Used by materialisation. The list is created here because the string setter is not
        /// called when the column value is absent.
        /// </summary>
        protected MtoSession()
        {
            LastSuccessfullAuthedAuthenticators = new List<Guid>();
        }

        /// <summary>
        /// Constructor which create a new session entity using the authentication process information
        /// </summary>
        /// <param name="connection">Connection which has performed the login</param>
        public MtoSession(CurrentConnection connection)
        {
            LastSuccessfullAuthedAuthenticators = new List<Guid>();
            // Left null on purpose; the server assigns the session id when it stores the record.
            SessionId = null;
            ClientInstanceId = connection.ClientInstanceId;
            LoginTimeUtc = DateTime.UtcNow;
            // Expiration starts equal to login time, so a new session counts as expired until
            // something extends it.
            ExpirationTimeUtc = DateTime.UtcNow;
            UserId = (connection.OrganisationUnit as MtoOrganisationUnitUser)?.Id ?? Guid.Empty;

            ClientIpAdress = connection.ClientIpAdress;
            ClientUser = connection.ClientUser;
            ClientComputerName = connection.ClientComputerName;
            ClientType = connection.ClientType;
            ClientVersion = connection.ClientVersion;
            ClientLatencyMs = 0;
        }


        /// <summary>
        /// Signal to client that sesion can be deleted. This property was introduced due -when user is deleted it will also delete the active session and that may create a chain reaction.
        /// </summary>
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        #region Fields required for synchronization between local client and server
        /// <inheritdoc />
        [NotMapped]
        public MtoEntityState EntityState { get; set; }
        /// <inheritdoc />
        [NotMapped]
        public Guid TransactionId { get; set; }

        /// <inheritdoc />
        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            set { _timeStampUtc = value.CorrectDateTimeKind(); }
        }
        private DateTime _timeStampUtc;

        /// <inheritdoc />
        public bool ExistsOnServer { get; set; }
        /// <inheritdoc />
        public bool HasLocalChanges { get; set; }
        /// <inheritdoc />
        public bool RequireResync { get; set; }
        [NotMapped]
        public long Revision { get; set; }
        /// <inheritdoc />
        public bool IsDeleted { get; set; }

        /// <inheritdoc />
        public bool HadErrorWhileSyncToServer { get; set; }
        /// <inheritdoc />
        public string LastSyncToServerError { get; set; }
        #endregion


        /// <summary>
        /// True if this session is the session of the current user.
        /// </summary>
        [NotMapped]
        public bool IsCurrentSession { get; set; }
    }
}
