/*
 * Records, per record type, which Guid stands for which other Guid. Every Map overload funnels
 * into Map(Type, Guid, Guid), which creates a type's inner table on first use and overwrites an
 * existing key, so the last mapping for an id wins. Lookups by a type T search the table for T
 * plus the table of every subclass of T; GetMappedGuid returns the first hit, and
 * GetAllMappingsOfType merges the hits and keeps the first value seen for each key. The second
 * constructor fills the tables from a VelrivikIdMap by converting each entity class to a record
 * type. The IdMapping field is public, so callers can read or change the tables without going
 * through Map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;

namespace MobileClientLayer.Synchronisation
{
    public class IdMap
    {
        /// <summary>
        /// The outer key is the record type and the inner table maps a from-Guid to a to-Guid; an
        /// inner table exists only after something has been mapped for that type.
        /// </summary>
        public Dictionary<Type, Dictionary<Guid, Guid>> IdMapping;

        public IdMap()
        {
            IdMapping = new Dictionary<Type, Dictionary<Guid, Guid>>();
        }

        /// <summary>
        /// Rebuilds the map from a VelrivikIdMap, converting each entity class to its record type; an
        /// unknown class throws, so the whole map fails to build.
        /// </summary>
        public IdMap(VelrivikIdMap idMap)
        {
            IdMapping = new Dictionary<Type, Dictionary<Guid, Guid>>();

            foreach (var entry in idMap.IdMap)
            {
                var type = EntityClassToType(entry.Key);
                foreach (var mapping in entry.Value)
                {
                    // Going through Map creates the inner table for this type on its first entry
                    // and lets a later duplicate key replace an earlier one.
                    Map(type, mapping.Key, mapping.Value);
                }
            }
        }

        /// <summary>
        /// Every VelrivikEntityClass value that can appear in a VelrivikIdMap needs a case here, or
        /// construction from that map throws.
        /// </summary>
        private Type EntityClassToType(VelrivikEntityClass entityClass)
        {
            switch (entityClass)
            {
                case VelrivikEntityClass.ActiveDirectoryProfile:
                    return typeof(MtoActiveDirectoryProfile);

                case VelrivikEntityClass.Application:
                    return typeof(MtoApplication);

                case VelrivikEntityClass.ApplicationRecord:
                    return typeof(JalrotorApplicationRecord);

                case VelrivikEntityClass.ApplicationRecordData:
                    return typeof(JalrotorApplicationRecordData);

                case VelrivikEntityClass.Authenticator:
                    return typeof(JalrotorAuthenticator);

                case VelrivikEntityClass.Container:
                    return typeof(MtoContainer);

                case VelrivikEntityClass.ContainerItem:
                    return typeof(MtoContainerItem);

                case VelrivikEntityClass.ContainerItemListElement:
                    return typeof(MtoContainerItemListElement);

                case VelrivikEntityClass.CredentialCheck:
                    return typeof(MtoCredentialCheck);

                case VelrivikEntityClass.DataBinding:
                    return typeof(MtoDataBinding);

                case VelrivikEntityClass.DataImage:
                    return typeof(MtoDataImage);

                case VelrivikEntityClass.DataRight:
                    return typeof(MtoDataRight);

                case VelrivikEntityClass.DataTagTemplate:
                    return typeof(JalrotorDataTagTemplate);

                case VelrivikEntityClass.DataTag:
                    return typeof(JalrotorDataTag);

                case VelrivikEntityClass.DiscoveredComputer:
                    return typeof(JalrotorDiscoveredComputer);

                case VelrivikEntityClass.DiscoveredContainer:
                    return typeof(JalrotorDiscoveredContainer);

                case VelrivikEntityClass.DiscoveredContainerItem:
                    return typeof(JalrotorDiscoveredContainerItem);

                case VelrivikEntityClass.DocumentData:
                    return typeof(MtoDocumentData);

                case VelrivikEntityClass.ForwardingRule:
                    return typeof(JalrotorForwardingRule);

                case VelrivikEntityClass.Logbook:
                    return typeof(MtoLogbook);

                case VelrivikEntityClass.LoginLock:
                    return typeof(JalrotorLoginLock);

                case VelrivikEntityClass.MultiFactorConfig:
                    return typeof(JalrotorMultiFactorConfig);

                case VelrivikEntityClass.MultiFactorConfigAuthenticator:
                    return typeof(JalrotorMultiFactorConfigAuthenticator);

                case VelrivikEntityClass.MultiFactorConfigBinding:
                    return typeof(JalrotorMultiFactorConfigBinding);

                case VelrivikEntityClass.NotifyTrigger:
                    return typeof(JalrotorNotifyTrigger);

                case VelrivikEntityClass.NotifyTriggerAlert:
                    return typeof(MtoNotifyTriggerAlert);

                case VelrivikEntityClass.NotifyTriggerAlertAdditionalData:
                    return typeof(JalrotorNotifyTriggerAlertAdditionalData);

                case VelrivikEntityClass.NotifyTriggerConfig:
                    return typeof(JalrotorNotifyTriggerConfig);

                case VelrivikEntityClass.OldAppMatching:
                    return typeof(JalrotorOldAppMatching);

                case VelrivikEntityClass.Option:
                    return typeof(JalrotorOption);

                case VelrivikEntityClass.OrganisationUnitGroup:
                    return typeof(JalrotorOrganisationUnitGroup);

                case VelrivikEntityClass.OrganisationUnitUser:
                    return typeof(MtoOrganisationUnitUser);

                case VelrivikEntityClass.PasswordReset:
                    return typeof(MtoPasswordReset);

                case VelrivikEntityClass.PasswordResetScript:
                    return typeof(MtoPasswordResetScript);

                case VelrivikEntityClass.Policy:
                    return typeof(MtoPolicy);

                case VelrivikEntityClass.ReportQueryConfig:
                    return typeof(MtoReportQueryConfig);

                case VelrivikEntityClass.Role:
                    return typeof(MtoRole);

                case VelrivikEntityClass.Seal:
                    return typeof(MtoSeal);

                case VelrivikEntityClass.SealKey:
                    return typeof(MtoSealKey);

                case VelrivikEntityClass.SealKeyRelease:
                    return typeof(MtoSealKeyRelease);

                case VelrivikEntityClass.ServerKey:
                    return typeof(MtoServerKey);

                case VelrivikEntityClass.Session:
                    return typeof(MtoSession);

                case VelrivikEntityClass.SystemTask:
                    return typeof(MtoSystemTask);

                case VelrivikEntityClass.Tag:
                    return typeof(MtoTag);

                case VelrivikEntityClass.TemplateGroup:
                    return typeof(MtoTemplateGroup);

                default:
                    throw new ArgumentOutOfRangeException($"EntityClassToType - No Type found for VelrivikEntityClass: {entityClass}");
            }
        }

        /// <summary>
        /// Example: Map(t, A, B) followed by Map(t, A, C) leaves only A→C for t, while Map(u, A, D)
        /// under another type u is kept separately.
        /// </summary>
        public void Map(Type type, Guid from, Guid to)
        {
            if (!IdMapping.ContainsKey(type))
            {
                IdMapping.Add(type, new Dictionary<Guid, Guid>());
            }
            
            var forType = IdMapping[type];

            if (forType.ContainsKey(from))
            {
                forType[from] = to;
            }
            else
            {
                forType.Add(from, to);
            }
        }

        /// <summary>
        /// The table is chosen by the generic argument, so the caller decides which type's table
        /// receives the pair.
        /// </summary>
        public void Map<T>(Guid from, Guid to)
        {
            var type = typeof(T);
            this.Map(type, from, to);
        }

        /// <summary>
        /// typeof(T) is the static type at the call site, so an instance of a derived class passed
        /// as its base type lands in the base type's table.
        /// </summary>
        public void Map<T>(T from, Guid to) where T : IObjectWithId
        {
            var type = typeof(T);
            this.Map(type, from.Id, to);
        }

        /// <summary>
        /// Both sides contribute only their Id, and a null reference on either side throws when Id
        /// is read.
        /// </summary>
        public void Map<T>(T from, T to) where T : IObjectWithId
        {
            var type = typeof(T);
            this.Map(type, from.Id, to.Id);
        }

        /// <summary>
        /// A null input returns null without searching, and null is also returned when no matching
        /// table holds the id.
        /// </summary>
        public Guid? GetMappedGuid<T>(Guid? from)
        {
            if (!from.HasValue)
            {
                return null;
            }

            var type = typeof(T);
            // IsSubclassOf matches derived classes but not implemented interfaces, so an interface
            // used as T only finds a table keyed by that interface itself.
            var dicts = from x in IdMapping where x.Key == type || x.Key.IsSubclassOf(type) select x.Value;

            foreach (var dict in dicts)
            {
                // The first matching table that holds the id wins; if several hold it, the result
                // depends on the order in which the outer dictionary is enumerated.
                if (dict.ContainsKey(from.Value))
                {
                    return dict[from.Value];
                }
            }

            return null;
        }

        public Guid? GetMappedGuid<T>(T from) where T : IObjectWithId
        {
            // The search uses the static type T, so passing a derived object typed as its base
            // also searches the tables of the base's other subclasses.
            return this.GetMappedGuid<T>(from.Id);
        }

        /// <summary>
        /// Returns a new dictionary, so changing it leaves the map untouched; it is empty when no
        /// table for T or its subclasses exists.
        /// </summary>
        public Dictionary<Guid, Guid> GetAllMappingsOfType<T>() where T : IObjectWithId
        {
            var type = typeof(T);
            var result = new Dictionary<Guid, Guid>();
            var dicts = from x in IdMapping where x.Key == type || x.Key.IsSubclassOf(type) select x.Value;

            foreach (var dict in dicts)
            {
                foreach(var entry in dict)
                {
                    // Example: if A→B is in the base table and A→C is in a subclass table, the
                    // result keeps whichever of the two is enumerated first and silently drops the
                    // other.
                    if (!result.ContainsKey(entry.Key))
                    { 
                        result.Add(entry.Key, entry.Value);
                    }
                }
            }

            return result;
        }
    }
}
