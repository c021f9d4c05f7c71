/*
 * Abstract base for discovered account sources, built on MtoData, with optional links to a
 * credential container, a connected container and a password-reset script, each as an id plus a
 * navigation property. Convert wraps ConvertToContainerItems in a new MtoContainer; the base list
 * is empty, so a subclass must override it to produce items. NullAllEfObjects clears the three
 * navigations but keeps their ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using AlleRo;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>
    /// The DataContract serializer keeps object references, Newtonsoft writes no $id/$ref, and
    /// KnownType lets a JalrotorDiscoveredContainer be read where this base type is declared.
    /// </summary>
    [DataContract(IsReference = true)]
    [JsonObject(IsReference = false)]
    [KnownType(typeof(JalrotorDiscoveredContainer))]
    public abstract class JalrotorDiscoveredAccountSource : MtoData, IJalrotorEntitySelfManaged
    {
        [Index]
        [DataMember]
        public Guid? CredentialContainerId { get; set; }

        [DataMember]
        public MtoContainer CredentialContainer { get; set; }

        [Index]
        [DataMember]
        public Guid? ConnectedContainerId { get; set; }

        [DataMember]
        public MtoContainer ConnectedContainer { get; set; }

        [Index]
        [DataMember]
        public Guid? ConnectedPasswordResetScriptId { get; set; }

        [DataMember]
        public MtoPasswordResetScript ConnectedPasswordResetScript { get; set; }

        /// <summary>
        /// Both Transfered flags are serialized but NotMapped, so they travel with the object
        /// without being stored in the database.
        /// </summary>
        [DataMember]
        [NotMapped]
        public bool TransferedToContainer { get; set; }

        [DataMember]
        [NotMapped]
        public bool TransferedToPasswordReset { get; set; }

        [DataMember]
        public bool IsResetable { get; set; }

        [DataMember]
        public ResetImportance ResetImportance { get; set; }

        [DataMember]
        public JalrotorDiscoveredAccountSourceType DiscoveredType { get; set; }

        public virtual void NullAllEfObjects()
        {
            CredentialContainer = null;
            ConnectedContainer = null;
            ConnectedPasswordResetScript = null;
        }

        public MtoContainer Convert()
        {
            return new MtoContainer()
            {
                Items = ConvertToContainerItems()
            };
        }

        /// <summary>
        /// Default returns an empty list, which makes Convert produce a container with no items.
        /// </summary>
        public virtual List<MtoContainerItem> ConvertToContainerItems()
        {
            return new List<MtoContainerItem>();
        }


    }
}
