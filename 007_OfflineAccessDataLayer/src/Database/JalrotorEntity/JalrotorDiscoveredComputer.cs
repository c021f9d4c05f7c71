/*
 * Represents a discovered computer identified by Id, hostname, IP and MAC address, with sync
 * bookkeeping fields. GetIdentificationExpressions builds predicates that test a stored record
 * against this instance's values, and CopyIdsFrom takes over the Id of a matched record. Equals
 * and GetHashCode use only Id. ConvertToContainerItems exposes three fields as container items,
 * Convert throws, and NullAllEfObjects does nothing because the class holds no navigation
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AppUtils;
using AlleRo;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    public class JalrotorDiscoveredComputer : IJalrotorEntityIdentifiable<JalrotorDiscoveredComputer>, IJalrotorEntitySelfManaged
    {
        /// <summary>
        /// The database does not generate Id, so the caller must set it before the row is saved.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Hostname { get; set; }
        [DataMember]
        public string Ip { get; set; }
        [DataMember]
        public string MacAddress { get; set; }

        /// <summary>
        /// Domain is excluded from both serialization and the database, so it is lost on any round
        /// trip.
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        public string Domain { get; set; }

        public override string ToString()
        {
            return "Computer: " + Hostname + " Ip: " + Ip + " Mac: " + MacAddress;
        }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        private DateTime _timeStampUtc;

        [OfflineAccessDataLayer.Database.MtoEntity.Attribute.Index]
        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            set
            {
                _timeStampUtc = value.CorrectDateTimeKind();
            }
        }
        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool IsDeleted { get; set; }


        public List<Expression<Func<JalrotorDiscoveredComputer, bool>>> GetIdentificationExpressions()
        {
            var result = new List<Expression<Func<JalrotorDiscoveredComputer, bool>>>();
            // Each lambda captures this instance, so it compares a stored row x against the values
            // held here at the time the query runs.
            result.Add(x => x.Id == Id);
            // The empty check makes the predicate false for every row when this MAC is missing, so
            // two computers without a MAC never match on it; with Hostname "pc1" and Ip null, the
            // hostname predicate matches "pc1" rows and the IP predicate matches none.
            result.Add(x => string.IsNullOrEmpty(MacAddress) == false && x.MacAddress == MacAddress);
            result.Add(x => string.IsNullOrEmpty(Hostname) == false && x.Hostname == Hostname);
            result.Add(x => string.IsNullOrEmpty(Ip) == false && x.Ip == Ip);
            return result;
        }

        /// <summary>
        /// Only Id is copied, which makes this instance equal to the matched record under Equals.
        /// </summary>
        public void CopyIdsFrom(JalrotorDiscoveredComputer item)
        {
            Id = item.Id;
        }

        public void NullAllEfObjects()
        {

        }

        public List<MtoContainerItem> ConvertToContainerItems()
        {
            return new List<MtoContainerItem>()
            {
                new MtoContainerItem()
                {
                    // MacAddress is emitted with the generic text item type, while hostname and IP
                    // get their own types.
                    Name = "Hostname",
                    Value = Hostname,
                    ContainerItemType = MtoContainerItemType.ContainerItemHostName
                },
                new MtoContainerItem()
                {
                    Name = "Ip",
                    Value = Ip,
                    ContainerItemType = MtoContainerItemType.ContainerItemIp
                },
                new MtoContainerItem()
                {
                    Name = "MacAddress",
                    Value = MacAddress,
                    ContainerItemType = MtoContainerItemType.ContainerItemText
                }
            };
        }

        public MtoContainer Convert()
        {
            // Callers needing items must use ConvertToContainerItems instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Changing Id, for example through CopyIdsFrom, while the object is a HashSet entry or
        /// dictionary key leaves it filed under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {

            // Because of the as cast, null and unrelated types return false.
            var other = obj as JalrotorDiscoveredComputer;
            if (other == null)
                return false;

            return other.Id == Id;
        }


    }
}
