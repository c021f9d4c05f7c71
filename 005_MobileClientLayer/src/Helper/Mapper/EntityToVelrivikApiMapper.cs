/*
 * Converts the offline database entities (Mto and Jalrotor types) into Velrivik API data objects,
 * building a new target graph field by field while only reading the source. MapContainer is the
 * main entry point. It fills the shared VelrivikData fields through the two-argument MapMtoData,
 * then the container's own fields, and then recurses into the base container, the items, the
 * document data and the info block. References that can hold several entity kinds, such as right
 * targets, binding ends and seal legitimates, go through the one-argument MapMtoData dispatcher,
 * which picks a mapper by runtime type. Most enums pass through strict switches that throw
 * ArgumentException on an unlisted value, while sync operations, rights and entity object types
 * are plain numeric casts. No state is kept between calls and there is no visited set, so every
 * source reference reached yields its own fresh target object.
 */
using AppUtils.Extensions;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using System;
using System.Collections.Generic;

namespace MobileClientLayer.Helper.Mapper
{
    /// <summary>
    /// All members are static and the class holds no fields, so each result depends only on the
    /// argument graph passed in, and calls can be made in any order.
    /// </summary>
    public class EntityToVelrivikApiMapper
    {
        #region Container

        /// <summary>
        /// Builds a complete VelrivikContainer from a stored container and returns it. If any
        /// strict enum switch on the way throws, the exception leaves this method and the partly
        /// filled result is lost with it. Example: a container with two items and a base container
        /// yields one new container whose Items list has two entries, each pointing back to it, and
        /// whose BaseContainer is a second new container built by the same method.
        /// </summary>
        public static VelrivikApi.Data.VelrivikContainer MapContainer(MtoContainer mtoContainer)
        {
            // The new instance is filled in by MapMtoData and handed back as the same object. The
            // "as" cast only works because a VelrivikContainer goes in, so keep the argument and the
            // cast type the same.
            VelrivikContainer velrivikContainer = new VelrivikApi.Data.VelrivikContainer();
            velrivikContainer = MapMtoData(mtoContainer, velrivikContainer) as VelrivikContainer;
            velrivikContainer.Name = mtoContainer.Name;
            velrivikContainer.Description = mtoContainer.Description;
            // The id is copied whether or not BaseContainer is loaded, so a target can carry a
            // BaseContainerId while its BaseContainer stays at its default.
            velrivikContainer.BaseContainerId = mtoContainer.BaseContainerId;

            if (mtoContainer.BaseContainer != null)
            {
                // Recursion follows the base chain one level per call. Each level's items get that
                // level's own new object as their parent, because the recursive call passes its
                // own container to MapContainerItem. A chain of three containers therefore
                // produces three nested VelrivikContainer objects.
                velrivikContainer.BaseContainer = MapContainer(mtoContainer.BaseContainer);
            }

            // After this method Items is always a list and never null. When IsAny reports no
            // source items, the list assigned below is simply empty.
            List<VelrivikContainerItem> velrivikContainerItemList = new List<VelrivikContainerItem>();

            if (mtoContainer.Items.IsAny())
            {
                foreach (MtoContainerItem mtoContainerItem in mtoContainer.Items)
                {
                    VelrivikContainerItem velrivikContainerItem = new VelrivikContainerItem();
                    // Each item receives the container being built as its back-reference.
                    // item.Container is therefore the very object returned by this method, not a
                    // separately mapped copy.
                    velrivikContainerItem = MapContainerItem(mtoContainerItem, velrivikContainer);
                    velrivikContainerItemList.Add(velrivikContainerItem);
                }
            }

            velrivikContainer.Items = velrivikContainerItemList;
            velrivikContainer.DocumentDataId = mtoContainer.DocumentDataId;
            // DocumentDataId above is copied either way. The payload object is mapped only when it
            // is loaded; otherwise the target keeps whatever its constructor set.
            if (mtoContainer.DocumentData != null)
            {
                velrivikContainer.DocumentData = MapDocumentData(mtoContainer.DocumentData);
            }
            velrivikContainer.DocumentType = mtoContainer.DocumentType;
            velrivikContainer.DocumentPath = mtoContainer.DocumentPath;
            velrivikContainer.DocumentSize = mtoContainer.DocumentSize;
            velrivikContainer.DocumentMeta = mtoContainer.DocumentMeta;
            velrivikContainer.DocumentParams = mtoContainer.DocumentParams;
            velrivikContainer.DocumentCacheDeleteTime = mtoContainer.DocumentCacheDeleteTime;
            // A container type outside those listed in MapContainerType throws here, after most
            // fields are already written. The half-filled object is then discarded together with
            // the exception.
            velrivikContainer.ContainerType = MapContainerType(mtoContainer.ContainerType);
            velrivikContainer.ContainerInfoConfig = mtoContainer.ContainerInfoConfig;
            // Info is optional on the source. When it is null, the target's Info is left untouched
            // rather than set to an empty info object.
            if (mtoContainer.Info != null)
            {
                velrivikContainer.Info = MapContainerInfo(mtoContainer.Info);
            }
            velrivikContainer.ContainerQuality = mtoContainer.ContainerQuality;
            // The key type leaves as its underlying number in an int?, so the Velrivik side does
            // not depend on the Mto enum type.
            velrivikContainer.EncryptionKeyType = (int?)mtoContainer.EncryptionKeyType;

            return velrivikContainer;
        }

        /// <summary>
        /// Copies the names and the info text, then maps each info field in source order.
        /// ContainerInfoFields is read without a null check, so a loaded info must carry a field
        /// collection, even an empty one.
        /// </summary>
        private static VelrivikApi.Data.VelrivikContainerInfo MapContainerInfo(MtoContainerInfo info)
        {
            VelrivikContainerInfo velrivikContainerInfo = new VelrivikApi.Data.VelrivikContainerInfo();
            velrivikContainerInfo.BaseContainerName = info.BaseContainerName;
            velrivikContainerInfo.ContainerName = info.ContainerName;
            velrivikContainerInfo.ContainerInfo = info.ContainerInfo;

            List<VelrivikContainerInfoField> velrivikContainerInfoFieldList = new List<VelrivikContainerInfoField>();

            foreach (MtoContainerInfoField containerInfoField in info.ContainerInfoFields)
            {
                velrivikContainerInfoFieldList.Add(MapContainerInfoField(containerInfoField));
            }

            velrivikContainerInfo.ContainerInfoFields = velrivikContainerInfoFieldList;
            return velrivikContainerInfo;
        }

        /// <summary>
        /// Maps one info field. FieldType goes through the strict MapInfoFieldType switch, so one
        /// unknown field type aborts the info, and with it the whole container.
        /// </summary>
        private static VelrivikContainerInfoField MapContainerInfoField(MtoContainerInfoField containerInfoField)
        {
            return new VelrivikContainerInfoField
            {
                ContainerId = containerInfoField.ContainerId,
                Text = containerInfoField.Text,
                Value = containerInfoField.Value,
                ValueDateUtc = containerInfoField.ValueDateUtc,
                FieldType = MapInfoFieldType(containerInfoField.FieldType),
            };
        }

        /// <summary>
        /// Translates each info field type by name rather than by number. A member added to the Mto
        /// enum without a case here throws ArgumentException instead of passing through unchanged.
        /// </summary>
        private static VelrivikContainerInfoFieldType MapInfoFieldType(MtoContainerInfoFieldType fieldType)
        {
            switch (fieldType)
            {
                case MtoContainerInfoFieldType.Empty: return VelrivikContainerInfoFieldType.Empty;
                case MtoContainerInfoFieldType.Field: return VelrivikContainerInfoFieldType.Field;
                case MtoContainerInfoFieldType.FieldDate: return VelrivikContainerInfoFieldType.FieldDate;
                case MtoContainerInfoFieldType.FieldUsername: return VelrivikContainerInfoFieldType.FieldUsername;
                case MtoContainerInfoFieldType.Group: return VelrivikContainerInfoFieldType.Group;
                case MtoContainerInfoFieldType.GroupTableCell: return VelrivikContainerInfoFieldType.GroupTableCell;
                case MtoContainerInfoFieldType.GroupTableRow: return VelrivikContainerInfoFieldType.GroupTableRow;
                case MtoContainerInfoFieldType.GroupTableHeader: return VelrivikContainerInfoFieldType.GroupTableHeader;
                case MtoContainerInfoFieldType.GroupTableHead: return VelrivikContainerInfoFieldType.GroupTableHead;
                case MtoContainerInfoFieldType.Normal: return VelrivikContainerInfoFieldType.Normal;
                case MtoContainerInfoFieldType.Strikethrough: return VelrivikContainerInfoFieldType.Strikethrough;
                case MtoContainerInfoFieldType.Underline: return VelrivikContainerInfoFieldType.Underline;
                case MtoContainerInfoFieldType.Italic: return VelrivikContainerInfoFieldType.Italic;
                case MtoContainerInfoFieldType.BoldItalic: return VelrivikContainerInfoFieldType.BoldItalic;
                case MtoContainerInfoFieldType.Bold: return VelrivikContainerInfoFieldType.Bold;
                case MtoContainerInfoFieldType.Highlight: return VelrivikContainerInfoFieldType.Highlight;
                case MtoContainerInfoFieldType.HighlightEnd: return VelrivikContainerInfoFieldType.HighlightEnd;
                case MtoContainerInfoFieldType.RecoveryCode: return VelrivikContainerInfoFieldType.RecoveryCode;
                default: throw new ArgumentException($"Illegal enum value {fieldType}");
            }
        }

        /// <summary>
        /// Only the listed container types are accepted. Any other value throws ArgumentException.
        /// </summary>
        private static VelrivikContainerType MapContainerType(MtoContainerType containerType)
        {
            // Each case pairs members by name, so the switch does not rely on the two enums
            // sharing numeric values. A new container type needs a case here before it can be
            // mapped.
            switch (containerType)
            {
                case MtoContainerType.None: return VelrivikContainerType.None;
                case MtoContainerType.Standard: return VelrivikContainerType.Standard;
                case MtoContainerType.Secure: return VelrivikContainerType.Secure;
                case MtoContainerType.Container: return VelrivikContainerType.Container;
                case MtoContainerType.RemoteConnectConfig: return VelrivikContainerType.RemoteConnectConfig;
                case MtoContainerType.MailConnectConfig: return VelrivikContainerType.MailConnectConfig;
                default: throw new ArgumentException($"Illegal enum value {containerType}");
            }
        }

        /// <summary>
        /// Maps the document payload record: its sync operation through the numeric cast in
        /// MapSyncOperation, plus the transaction id, the id and the data itself. No enum switch is
        /// involved, so this step cannot throw ArgumentException.
        /// </summary>
        private static VelrivikDocumentData MapDocumentData(MtoDocumentData documentData)
        {
            return new VelrivikDocumentData
            {
                SyncOperation = MapSyncOperation(documentData.SyncOperation),
                TransactionId = documentData.TransactionId,
                Id = documentData.Id,
                DocumentData = documentData.DocumentData,
            };
        }




        #endregion Containter

        #region Container item
        /// <summary>
        /// Builds one item. The container argument becomes the item's Container back-reference and
        /// is passed on unchanged to the base item. It is null when the item is reached through the
        /// one-argument MapMtoData, where no parent is known. ContainerId is still copied from the
        /// source, so the id is kept even when the reference is null.
        /// </summary>
        public static VelrivikApi.Data.VelrivikContainerItem MapContainerItem(MtoContainerItem mtoContainerItem, VelrivikApi.Data.VelrivikContainer container)
        {
            VelrivikContainerItem velrivikContainerItem = new VelrivikApi.Data.VelrivikContainerItem();
            // As with containers, the new item is filled in place by MapMtoData and returned. The
            // "as" cast relies on a VelrivikContainerItem being passed in.
            velrivikContainerItem = MapMtoData(mtoContainerItem, velrivikContainerItem) as VelrivikContainerItem;
            velrivikContainerItem.Name = mtoContainerItem.Name;
            velrivikContainerItem.Description = mtoContainerItem.Description;
            // An unlisted highlight kind throws here, before any of the value fields below are
            // copied.
            velrivikContainerItem.ContainerItemDescHighlightType = MapMtoContainerItemDescHighlightType(mtoContainerItem.ContainerItemDescHighlightType);
            velrivikContainerItem.Value = mtoContainerItem.Value;
            velrivikContainerItem.ValueMemo = mtoContainerItem.ValueMemo;
            velrivikContainerItem.ValueInt = mtoContainerItem.ValueInt;
            velrivikContainerItem.ValueBool = mtoContainerItem.ValueBool;
            velrivikContainerItem.ValueDateUtc = mtoContainerItem.ValueDateUtc;
            velrivikContainerItem.ValueDecimal = mtoContainerItem.ValueDecimal;
            velrivikContainerItem.ValueHash = mtoContainerItem.ValueHash;
            velrivikContainerItem.AdditionalData = mtoContainerItem.AdditionalData;
            velrivikContainerItem.Mandatory = mtoContainerItem.Mandatory;
            velrivikContainerItem.Position = mtoContainerItem.Position;
            velrivikContainerItem.MinLength = mtoContainerItem.MinLength;
            velrivikContainerItem.MaxLength = mtoContainerItem.MaxLength;
            velrivikContainerItem.AllowedChars = mtoContainerItem.AllowedChars;
            velrivikContainerItem.Regex = mtoContainerItem.Regex;
            velrivikContainerItem.Quality = mtoContainerItem.Quality;
            velrivikContainerItem.AllowOnlyGeneratedPasswords = mtoContainerItem.AllowOnlyGeneratedPasswords;
            velrivikContainerItem.SecretValueRequiredReason = mtoContainerItem.SecretValueRequiredReason;
            // The policy is mapped only when it is loaded. PolicyId on the next line is copied
            // either way, so the id and the object can disagree about presence.
            velrivikContainerItem.Policy = mtoContainerItem.Policy == null ? null : MapPolicy(mtoContainerItem.Policy);
            velrivikContainerItem.PolicyId = mtoContainerItem.PolicyId;
            velrivikContainerItem.ContainerId = mtoContainerItem.ContainerId;
            // The passed object is assigned as it is. The source item's own container reference is
            // never read by this method.
            velrivikContainerItem.Container = container;
            velrivikContainerItem.BaseContainerItemId = mtoContainerItem.BaseContainerItemId;

            if (mtoContainerItem.BaseContainerItem != null)
            {
                // The base item chain is followed recursively, and every level receives the same
                // parent container, not the mapped base container.
                velrivikContainerItem.BaseContainerItem = MapContainerItem(mtoContainerItem.BaseContainerItem, container);
            }
            // Item types are matched by name through a strict switch, and an unknown type throws
            // at this point.
            velrivikContainerItem.ContainerItemType = MapContainerItemType(mtoContainerItem.ContainerItemType);
            velrivikContainerItem.CheckPolicy = mtoContainerItem.CheckPolicy;
            velrivikContainerItem.ListItems = mtoContainerItem.ListItems;
            velrivikContainerItem.NoPermission = mtoContainerItem.NoPermission;
            // As with containers, the key type is stored as its underlying number in an int?.
            velrivikContainerItem.EncryptionKeyType = (int?)mtoContainerItem.EncryptionKeyType;
            return velrivikContainerItem;
        }
        #endregion Container item\

        #region Policy
        /// <summary>
        /// Copies the password policy rules as a flat record: length, character classes, required
        /// categories, disallowed characters and passwords, and minimum quality. Only the sync
        /// operation is converted. No nested objects are mapped, so nothing below this method can
        /// throw.
        /// </summary>
        public static VelrivikApi.Data.VelrivikPolicy MapPolicy(MtoPolicy policy)
        {
            return new VelrivikPolicy
            {
                Id = policy.Id,
                Name = policy.Name,
                Description = policy.Description,
                PasswordLenght = policy.PasswordLenght,
                UpperCase = policy.UpperCase,
                LowerCase = policy.LowerCase,
                Numbers = policy.Numbers,
                SpecialChars = policy.SpecialChars,
                RequiredCategories = policy.RequiredCategories,
                Space = policy.Space,
                SimilarChars = policy.SimilarChars,
                NotAllowedChars = policy.NotAllowedChars,
                SpecialCharList = policy.SpecialCharList,
                NotAllowedPasswords = policy.NotAllowedPasswords,
                NotAllowedPasswordCount = policy.NotAllowedPasswordCount,
                NotAllowedPasswordUsername = policy.NotAllowedPasswordUsername,
                MinimumPasswordQuality = policy.MinimumPasswordQuality,
                SyncOperation = MapSyncOperation(policy.SyncOperation),
                TransactionId = policy.TransactionId,
                TimeStampUtc = policy.TimeStampUtc,
            };
        }
        #endregion

        #region VelrivikData
        /// <summary>
        /// This fills the shared fields of any VelrivikData subtype on the given target and returns that
        /// same target. Each related collection is replaced only when its source is non-null. When
        /// the source collection is null, the target keeps what its constructor set.
        /// </summary>
        private static VelrivikData MapMtoData(MtoData mtoData, VelrivikData velrivikData)
        {
            // SyncOperation is a numeric cast and cannot fail. The parts of this method that can
            // throw are the data state switch and the nested mappers reached through the
            // collections below.
            velrivikData.SyncOperation = MapSyncOperation(mtoData.SyncOperation);
            velrivikData.TransactionId = mtoData.TransactionId;
            velrivikData.Id = mtoData.Id;
            velrivikData.TimeStampUtc = mtoData.TimeStampUtc;
            velrivikData.ValidTimeStampUtc = mtoData.ValidTimeStampUtc;
            velrivikData.ChangedOrganisationUnitId = mtoData.ChangedOrganisationUnitId;
            // The changed-by unit is mapped only when it is loaded. A unit that is neither a user
            // nor a group maps to null, while ChangedOrganisationUnitId still holds its id.
            velrivikData.ChangedOrganisationUnit = mtoData.ChangedOrganisationUnit == null ? null : MapOrganisationUnit(mtoData.ChangedOrganisationUnit);
            velrivikData.PublicKey = mtoData.PublicKey;
            // The data state goes through a strict switch. Only the listed values are accepted, and
            // anything else throws.
            velrivikData.DataStates = MapDataState(mtoData.DataStates);
            // A null source list leaves the target list untouched, while an empty source list
            // replaces it with a new empty list. Example: with ParentDataBindings null, the
            // constructor's value stays; with two source bindings, the target gets a two-element
            // list in the same order.
            if (mtoData.ParentDataBindings != null)
            {
                List<VelrivikDataBinding> velrivikDataBindingList = new List<VelrivikDataBinding>();

                // Each binding maps its Data and ParentData through the dispatcher. A binding that
                // points back to this entity therefore maps that entity again, into a separate new
                // object.
                foreach (MtoDataBinding mtoDataBinding in mtoData.ParentDataBindings)
                {
                    velrivikDataBindingList.Add(MapDataBinding(mtoDataBinding));
                }
                velrivikData.ParentDataBindings = velrivikDataBindingList;
            }

            // Child bindings follow the same null rule independently of the parent bindings. One
            // list can be replaced while the other keeps its default.
            if (mtoData.ChildDataBindings != null)
            {
                List<VelrivikDataBinding> velrivikDataBindingList = new List<VelrivikDataBinding>();

                foreach (MtoDataBinding mtoDataBinding in mtoData.ChildDataBindings)
                {
                    velrivikDataBindingList.Add(MapDataBinding(mtoDataBinding));
                }
                velrivikData.ChildDataBindings = velrivikDataBindingList;
            }

            // Each right maps its Legitimate and Data through the dispatcher and its Seal through
            // MapSeal. This loop can therefore pull in whole seal graphs, with their keys and
            // releases.
            if (mtoData.DataRights != null)
            {
                List<VelrivikDataRight> velrivikDataRightList = new List<VelrivikDataRight>();
                foreach (MtoDataRight mtoDataRight in mtoData.DataRights)
                {
                    velrivikDataRightList.Add(MapDataRight(mtoDataRight));
                }
                velrivikData.DataRights = velrivikDataRightList;
            }

            if (mtoData.DataTags != null)
            {
                List<VelrivikDataTag> velrivikDataTagList = new List<VelrivikDataTag>();
                // Each tag link also maps its Tag, where an unlisted data state throws, and its
                // organisation unit, which can come back null.
                foreach (JalrotorDataTag mtoDataTag in mtoData.DataTags)
                {
                    velrivikDataTagList.Add(MapDataTag(mtoDataTag));
                }
                velrivikData.DataTags = velrivikDataTagList;
            }

            // Each entry maps its event through the strict MapLogBookEvent switch, so one unknown
            // event in the log aborts the mapping of the whole owning object.
            if (mtoData.LogbookEntries != null)
            {
                List<VelrivikLogbook> velrivikLogbookEntryList = new List<VelrivikLogbook>();
                foreach (MtoLogbook mtoLogbookEntry in mtoData.LogbookEntries)
                {
                    velrivikLogbookEntryList.Add(MapLogbookEntry(mtoLogbookEntry));
                }
                velrivikData.LogbookEntries = velrivikLogbookEntryList;
            }

            velrivikData.IsFavorite = mtoData.IsFavorite;
            velrivikData.HasTrigger = mtoData.HasTrigger;
            velrivikData.HasTriggerAlert = mtoData.HasTriggerAlert;

            return velrivikData;
        }

        /// <summary>
        /// Chooses the mapper by runtime type. IsAssignableFrom on GetType matches the type itself
        /// and any subtype. The user check runs before the group check. Any other runtime type
        /// returns null rather than throwing, so callers must accept a null unit.
        /// </summary>
        private static VelrivikOrganisationUnit MapOrganisationUnit(JalrotorOrganisationUnit changedOrganisationUnit)
        {
            VelrivikOrganisationUnit velrivikOrganisationUnit = null;
            if (typeof(MtoOrganisationUnitUser).IsAssignableFrom(changedOrganisationUnit.GetType()))
            {
                velrivikOrganisationUnit = MapOrganisationUnitUser(changedOrganisationUnit as MtoOrganisationUnitUser);
            }
            else if (typeof(JalrotorOrganisationUnitGroup).IsAssignableFrom(changedOrganisationUnit.GetType()))
            {
                velrivikOrganisationUnit = MapOrganisationUnitGroup(changedOrganisationUnit as JalrotorOrganisationUnitGroup);
            }
            return velrivikOrganisationUnit;
        }

        /// <summary>
        /// Fills one group instance in three passes: the shared data fields, then the fields common
        /// to all organisation units, then the group's own fields. Each helper returns the object
        /// it was given, so the casts succeed as long as a VelrivikOrganisationUnitGroup is passed
        /// in.
        /// </summary>
        internal static VelrivikOrganisationUnitGroup MapOrganisationUnitGroup(JalrotorOrganisationUnitGroup mtoOrganisationUnitGroup)
        {
            VelrivikOrganisationUnitGroup velrivikOrganisationUnitGroup = new VelrivikOrganisationUnitGroup();
            velrivikOrganisationUnitGroup = MapMtoData(mtoOrganisationUnitGroup, velrivikOrganisationUnitGroup) as VelrivikOrganisationUnitGroup;
            velrivikOrganisationUnitGroup = MapOrganisationUnitBase(mtoOrganisationUnitGroup, velrivikOrganisationUnitGroup) as VelrivikOrganisationUnitGroup;
            velrivikOrganisationUnitGroup.GroupName = mtoOrganisationUnitGroup.GroupName;
            velrivikOrganisationUnitGroup.Description = mtoOrganisationUnitGroup.Description;
            velrivikOrganisationUnitGroup.ActiveDirectoryDomain = mtoOrganisationUnitGroup.ActiveDirectoryDomain;
            velrivikOrganisationUnitGroup.EncryptionKeyType = (int?)mtoOrganisationUnitGroup.EncryptionKeyType;
            return velrivikOrganisationUnitGroup;
        }

        /// <summary>
        /// Uses the same three passes as the group mapper, on a VelrivikOrganisationUnitUser. It is
        /// also reached from MapActiveDirectoryProfile for the master key user, so a user can
        /// appear both as a unit and inside a profile, each time as a separate object.
        /// </summary>
        internal static VelrivikOrganisationUnitUser MapOrganisationUnitUser(MtoOrganisationUnitUser mtoOrganisationUnitUser)
        {
            VelrivikOrganisationUnitUser velrivikOrganisationUnitUser = new VelrivikOrganisationUnitUser();
            velrivikOrganisationUnitUser = MapMtoData(mtoOrganisationUnitUser, velrivikOrganisationUnitUser) as VelrivikOrganisationUnitUser;
            velrivikOrganisationUnitUser = MapOrganisationUnitBase(mtoOrganisationUnitUser, velrivikOrganisationUnitUser) as VelrivikOrganisationUnitUser;
            velrivikOrganisationUnitUser.FirstName = mtoOrganisationUnitUser.FirstName;
            velrivikOrganisationUnitUser.LastName = mtoOrganisationUnitUser.LastName;
            velrivikOrganisationUnitUser.UserName = mtoOrganisationUnitUser.UserName;
            velrivikOrganisationUnitUser.Description = mtoOrganisationUnitUser.Description;
            velrivikOrganisationUnitUser.Language = mtoOrganisationUnitUser.Language;
            velrivikOrganisationUnitUser.Office = mtoOrganisationUnitUser.Office;
            velrivikOrganisationUnitUser.Phone = mtoOrganisationUnitUser.Phone;
            velrivikOrganisationUnitUser.Mobilephone = mtoOrganisationUnitUser.Mobilephone;
            velrivikOrganisationUnitUser.Mail = mtoOrganisationUnitUser.Mail;
            velrivikOrganisationUnitUser.ZipCode = mtoOrganisationUnitUser.ZipCode;
            velrivikOrganisationUnitUser.Street = mtoOrganisationUnitUser.Street;
            velrivikOrganisationUnitUser.Place = mtoOrganisationUnitUser.Place;
            velrivikOrganisationUnitUser.Province = mtoOrganisationUnitUser.Province;
            velrivikOrganisationUnitUser.Country = mtoOrganisationUnitUser.Country;
            velrivikOrganisationUnitUser.ActiveDirectoryDomain = mtoOrganisationUnitUser.ActiveDirectoryDomain;
            velrivikOrganisationUnitUser.HasToChangePasswordOnNextLogin = mtoOrganisationUnitUser.HasToChangePasswordOnNextLogin;
            velrivikOrganisationUnitUser.RestrictiveUser = mtoOrganisationUnitUser.RestrictiveUser;
            velrivikOrganisationUnitUser.LastLoginUtc = mtoOrganisationUnitUser.LastLoginUtc;
            velrivikOrganisationUnitUser.LastPasswordChangeUtc = mtoOrganisationUnitUser.LastPasswordChangeUtc;
            velrivikOrganisationUnitUser.EncryptionKeyType = (int?)mtoOrganisationUnitUser.EncryptionKeyType;

            return velrivikOrganisationUnitUser;
        }

        /// <summary>
        /// Writes the fields shared by users and groups onto the given target and returns that same
        /// object. The profile is mapped only when it is loaded, while ActiveDirectoryProfileId is
        /// copied either way.
        /// </summary>
        private static VelrivikOrganisationUnit MapOrganisationUnitBase(JalrotorOrganisationUnit mtoOrganisationUnit, VelrivikOrganisationUnit velrivikOrganisationUnit)
        {
            velrivikOrganisationUnit.Image = mtoOrganisationUnit.Image;
            velrivikOrganisationUnit.ActiveDirectoryObjektId = mtoOrganisationUnit.ActiveDirectoryObjektId;
            velrivikOrganisationUnit.ActiveDirectoryProfileId = mtoOrganisationUnit.ActiveDirectoryProfileId;
            velrivikOrganisationUnit.ActiveDirectoryProfile = mtoOrganisationUnit.ActiveDirectoryProfile == null ? null : MapActiveDirectoryProfile(mtoOrganisationUnit.ActiveDirectoryProfile);
            velrivikOrganisationUnit.ActiveDirectorySync = mtoOrganisationUnit.ActiveDirectorySync;
            return velrivikOrganisationUnit;
        }

        /// <summary>
        /// Maps a directory profile: its name, key mode, domains, credentials, filters and last run
        /// data as stored, plus its server key and, when loaded, its master key user.
        /// </summary>
        private static VelrivikActiveDirectoryProfile MapActiveDirectoryProfile(MtoActiveDirectoryProfile activeDirectoryProfile)
        {
            VelrivikActiveDirectoryProfile velrivikActiveDirectoryProfile = new VelrivikActiveDirectoryProfile();
            velrivikActiveDirectoryProfile.SyncOperation = MapSyncOperation(activeDirectoryProfile.SyncOperation);
            velrivikActiveDirectoryProfile.TransactionId = activeDirectoryProfile.TransactionId;
            velrivikActiveDirectoryProfile.Name = activeDirectoryProfile.Name;
            velrivikActiveDirectoryProfile.Description = activeDirectoryProfile.Description;
            velrivikActiveDirectoryProfile.MasterKeyModus = activeDirectoryProfile.MasterKeyModus;
            velrivikActiveDirectoryProfile.ServerKeyId = activeDirectoryProfile.ServerKeyId;
            // ServerKey is passed on without a null check, and MapServerKey reads its fields. The
            // profile must therefore carry a loaded server key.
            velrivikActiveDirectoryProfile.ServerKey = MapServerKey(activeDirectoryProfile.ServerKey);
            velrivikActiveDirectoryProfile.MasterKeyUserId = activeDirectoryProfile.MasterKeyUserId;
            // The master key user is mapped only when loaded; MasterKeyUserId above is copied
            // either way.
            velrivikActiveDirectoryProfile.MasterKeyUser = activeDirectoryProfile.MasterKeyUser == null ? null : MapOrganisationUnitUser(activeDirectoryProfile.MasterKeyUser);
            velrivikActiveDirectoryProfile.UserDomain = activeDirectoryProfile.UserDomain;
            velrivikActiveDirectoryProfile.AdditionalUserDomains = activeDirectoryProfile.AdditionalUserDomains;
            velrivikActiveDirectoryProfile.UserName = activeDirectoryProfile.UserName;
            velrivikActiveDirectoryProfile.UserPassword = activeDirectoryProfile.UserPassword;
            velrivikActiveDirectoryProfile.CnFilter = activeDirectoryProfile.CnFilter;
            velrivikActiveDirectoryProfile.UseSsl = activeDirectoryProfile.UseSsl;
            velrivikActiveDirectoryProfile.DirectSearch = activeDirectoryProfile.DirectSearch;
            velrivikActiveDirectoryProfile.LastConfig = activeDirectoryProfile.LastConfig;
            velrivikActiveDirectoryProfile.LastRunUtc = activeDirectoryProfile.LastRunUtc;
            return velrivikActiveDirectoryProfile;
        }

        /// <summary>
        /// Sets only the sync fields, the name and the key type. The key type goes through the
        /// strict MapKeyType switch, so an unlisted type aborts the enclosing profile.
        /// </summary>
        private static VelrivikServerKey MapServerKey(MtoServerKey serverKey)
        {
            VelrivikServerKey velrivikServerKey = new VelrivikServerKey();
            velrivikServerKey.SyncOperation = MapSyncOperation(serverKey.SyncOperation);
            velrivikServerKey.TransactionId = serverKey.TransactionId;
            velrivikServerKey.Name = serverKey.Name;
            velrivikServerKey.KeyType = MapKeyType(serverKey.KeyType);
            return velrivikServerKey;
        }

        /// <summary>
        /// Only the listed key types are accepted. Any other key type throws ArgumentException.
        /// </summary>
        private static VelrivikServerKeyType MapKeyType(ServerKeyType keyType)
        {
            switch (keyType)
            {
                case ServerKeyType.Local: return VelrivikServerKeyType.Local;
                case ServerKeyType.RemoteServer: return VelrivikServerKeyType.RemoteServer;
                case ServerKeyType.Normal: return VelrivikServerKeyType.Normal;
                case ServerKeyType.Shared: return VelrivikServerKeyType.Shared;
                default: throw new ArgumentException($"Illegal enum value {keyType}");
            }
        }

        /// <summary>
        /// This is a strict mapping of the listed values. Any other value throws, and that failure aborts
        /// the mapping of the whole enclosing object.
        /// </summary>
        private static VelrivikDataStates MapDataState(DataStates dataStates)
        {
            switch (dataStates)
            {
                case DataStates.Valid: return VelrivikDataStates.Valid;
                case DataStates.Invalid: return VelrivikDataStates.Invalid;
                case DataStates.Deleted: return VelrivikDataStates.Deleted;
                case DataStates.Current: return VelrivikDataStates.Current;
                case DataStates.Expired: return VelrivikDataStates.Expired;
                default: throw new ArgumentException($"Illegal enum value {dataStates}");
            }
        }

        /// <summary>
        /// Maps one audit record. DataType uses whichever MapEntityObjectType overload matches the
        /// declared type of the source property, so a nullable source keeps null. The event goes
        /// through the strict switch. The organisation unit goes through MapOrganisationUnit, which
        /// can give null for an unlisted kind.
        /// </summary>
        public static VelrivikLogbook MapLogbookEntry(MtoLogbook mtoLogbookEntry)
        {
            return new VelrivikLogbook
            {
                Id = mtoLogbookEntry.Id,
                Info = mtoLogbookEntry.Info,
                DataId = mtoLogbookEntry.DataId,
                DataType = MapEntityObjectType(mtoLogbookEntry.DataType),
                DataActiveDirectoryProfileId = mtoLogbookEntry.DataActiveDirectoryProfileId,
                DataName = mtoLogbookEntry.DataName,
                LogbookEvent = MapLogBookEvent(mtoLogbookEntry.LogbookEvent),
                TimeStampUtc = mtoLogbookEntry.TimeStampUtc,
                OrganisationUnitId = mtoLogbookEntry.OrganisationUnitId,
                OrganisationUnit = mtoLogbookEntry.OrganisationUnit == null ? null : MapOrganisationUnit(mtoLogbookEntry.OrganisationUnit),
                ClientIpAdress = mtoLogbookEntry.ClientIpAdress,
                ClientMacAdress = mtoLogbookEntry.ClientMacAdress,
                ClientUser = mtoLogbookEntry.ClientUser,
                ClientComputerName = mtoLogbookEntry.ClientComputerName,
                ClientType = mtoLogbookEntry.ClientType,
                SyncOperation = MapSyncOperation(mtoLogbookEntry.SyncOperation),
                TransactionId = mtoLogbookEntry.TransactionId,
            };
        }

        /// <summary>
        /// Translates every listed logbook event by name. An event missing from this list throws
        /// ArgumentException, even when the Velrivik enum has a member with the same number.
        /// MapLogbookEvent further down converts the same type by numeric cast, without that check.
        /// </summary>
        private static VelrivikLogbookEvent MapLogBookEvent(MtoLogbookEvent logbookEvent)
        {
            switch (logbookEvent)
            {
                case MtoLogbookEvent.ContainerAdd: return VelrivikLogbookEvent.ContainerAdd;
                case MtoLogbookEvent.ContainerChange: return VelrivikLogbookEvent.ContainerChange;
                case MtoLogbookEvent.ContainerDelete: return VelrivikLogbookEvent.ContainerDelete;
                case MtoLogbookEvent.ContainerItemAccess: return VelrivikLogbookEvent.ContainerItemAccess;
                case MtoLogbookEvent.ContainerItemAdd: return VelrivikLogbookEvent.ContainerItemAdd;
                case MtoLogbookEvent.ContainerItemChange: return VelrivikLogbookEvent.ContainerItemChange;
                case MtoLogbookEvent.ContainerItemDelete: return VelrivikLogbookEvent.ContainerItemDelete;
                case MtoLogbookEvent.ContainerLoaded: return VelrivikLogbookEvent.ContainerLoaded;
                case MtoLogbookEvent.LoginFail: return VelrivikLogbookEvent.LoginFail;
                case MtoLogbookEvent.LoginSuccess: return VelrivikLogbookEvent.LoginSuccess;
                case MtoLogbookEvent.LogoutUser: return VelrivikLogbookEvent.LogoutUser;
                case MtoLogbookEvent.ProfileAdd: return VelrivikLogbookEvent.ProfileAdd;
                case MtoLogbookEvent.ProfileChange: return VelrivikLogbookEvent.ProfileChange;
                case MtoLogbookEvent.ProfileDelete: return VelrivikLogbookEvent.ProfileDelete;
                case MtoLogbookEvent.ProfileLoaded: return VelrivikLogbookEvent.ProfileLoaded;
                case MtoLogbookEvent.RightAdd: return VelrivikLogbookEvent.RightAdd;
                case MtoLogbookEvent.RightChange: return VelrivikLogbookEvent.RightChange;
                case MtoLogbookEvent.RightDelete: return VelrivikLogbookEvent.RightDelete;
                case MtoLogbookEvent.SealAdd: return VelrivikLogbookEvent.SealAdd;
                case MtoLogbookEvent.SealBreak: return VelrivikLogbookEvent.SealBreak;
                case MtoLogbookEvent.SealChange: return VelrivikLogbookEvent.SealChange;
                case MtoLogbookEvent.SealDelete: return VelrivikLogbookEvent.SealDelete;
                case MtoLogbookEvent.SealRelease: return VelrivikLogbookEvent.SealRelease;
                case MtoLogbookEvent.SealReleaseReject: return VelrivikLogbookEvent.SealReleaseReject;
                case MtoLogbookEvent.SealRequest: return VelrivikLogbookEvent.SealRequest;
                case MtoLogbookEvent.TagAdd: return VelrivikLogbookEvent.TagAdd;
                case MtoLogbookEvent.TagChange: return VelrivikLogbookEvent.TagChange;
                case MtoLogbookEvent.TagDelete: return VelrivikLogbookEvent.TagDelete;
                case MtoLogbookEvent.TagUnuse: return VelrivikLogbookEvent.TagUnuse;
                case MtoLogbookEvent.TagUse: return VelrivikLogbookEvent.TagUse;
                case MtoLogbookEvent.UserLoggedOff: return VelrivikLogbookEvent.UserLoggedOff;
                case MtoLogbookEvent.AddNew: return VelrivikLogbookEvent.AddNew;
                case MtoLogbookEvent.Edit: return VelrivikLogbookEvent.Edit;
                case MtoLogbookEvent.ShowSecret: return VelrivikLogbookEvent.ShowSecret;
                case MtoLogbookEvent.ShowSecretCopy: return VelrivikLogbookEvent.ShowSecretCopy;
                case MtoLogbookEvent.AddNewRight: return VelrivikLogbookEvent.AddNewRight;
                case MtoLogbookEvent.EditRight: return VelrivikLogbookEvent.EditRight;
                case MtoLogbookEvent.DeleteRight: return VelrivikLogbookEvent.DeleteRight;
                case MtoLogbookEvent.DeleteAlternativeRight: return VelrivikLogbookEvent.DeleteAlternativeRight;
                case MtoLogbookEvent.AlternativeRightsGranting: return VelrivikLogbookEvent.AlternativeRightsGranting;
                case MtoLogbookEvent.AddNewAlternativeRights: return VelrivikLogbookEvent.AddNewAlternativeRights;
                case MtoLogbookEvent.EditAlternativeRight: return VelrivikLogbookEvent.EditAlternativeRight;
                case MtoLogbookEvent.AlternativeRightsHasToken: return VelrivikLogbookEvent.AlternativeRightsHasToken;
                case MtoLogbookEvent.DeleteAlternativeRightToken: return VelrivikLogbookEvent.DeleteAlternativeRightToken;
                case MtoLogbookEvent.Delete: return VelrivikLogbookEvent.Delete;
                case MtoLogbookEvent.Access: return VelrivikLogbookEvent.Access;
                case MtoLogbookEvent.AddNewReleaseAll: return VelrivikLogbookEvent.AddNewReleaseAll;
                case MtoLogbookEvent.AddNewReleaseMin: return VelrivikLogbookEvent.AddNewReleaseMin;
                case MtoLogbookEvent.AddNewReleaseNone: return VelrivikLogbookEvent.AddNewReleaseNone;
                case MtoLogbookEvent.ReleaseAccepted: return VelrivikLogbookEvent.ReleaseAccepted;
                case MtoLogbookEvent.ReleaseRefused: return VelrivikLogbookEvent.ReleaseRefused;
                case MtoLogbookEvent.AddNewUser: return VelrivikLogbookEvent.AddNewUser;
                case MtoLogbookEvent.EditUser: return VelrivikLogbookEvent.EditUser;
                case MtoLogbookEvent.AddNewGroup: return VelrivikLogbookEvent.AddNewGroup;
                case MtoLogbookEvent.EditGroup: return VelrivikLogbookEvent.EditGroup;
                case MtoLogbookEvent.AddNewUserToGroup: return VelrivikLogbookEvent.AddNewUserToGroup;
                case MtoLogbookEvent.DeleteUserFromGroup: return VelrivikLogbookEvent.DeleteUserFromGroup;
                case MtoLogbookEvent.ChangePasswordUser: return VelrivikLogbookEvent.ChangePasswordUser;
                case MtoLogbookEvent.ResetPasswordToTempUser: return VelrivikLogbookEvent.ResetPasswordToTempUser;
                case MtoLogbookEvent.ResetUserAccount: return VelrivikLogbookEvent.ResetUserAccount;
                case MtoLogbookEvent.AlternativeRightsAccess: return VelrivikLogbookEvent.AlternativeRightsAccess;
                case MtoLogbookEvent.SealBroken: return VelrivikLogbookEvent.SealBroken;
                case MtoLogbookEvent.PasswordRead: return VelrivikLogbookEvent.PasswordRead;
                default: throw new ArgumentException($"Illegal enum value {logbookEvent}");
            }
        }

        /// <summary>
        /// Null stays null. Any other value is cast as in the non-nullable overload.
        /// </summary>
        private static VelrivikEntityObjectType? MapEntityObjectType(MtoEntityObjectType? dataType)
        {
            if (!dataType.HasValue)
            {
                return null;
            }
            else
            {
                // The cast keeps the number. With equal numbering on both sides, a value of 2
                // becomes the Velrivik member numbered 2. C# also accepts a number that has no
                // member on the Velrivik side, so nothing fails here.
                return (VelrivikEntityObjectType)dataType.Value;
            }
        }

        /// <summary>
        /// The value is cast unchanged, so no translation table is involved.
        /// </summary>
        private static VelrivikEntityObjectType MapEntityObjectType(MtoEntityObjectType dataType)
        {
            // Example: a source value numbered 4 leaves as the Velrivik value 4, and no exception
            // is possible for any input.
            return (VelrivikEntityObjectType)dataType;
        }

        /// <summary>
        /// Links one data entry to one tag. Tag and OrganisationUnit are mapped only when loaded,
        /// while their ids are copied either way. The linked data itself is carried only as DataId
        /// and is not mapped.
        /// </summary>
        private static VelrivikDataTag MapDataTag(JalrotorDataTag mtoDataTag)
        {
            return new VelrivikDataTag
            {
                TimeStampUtc = mtoDataTag.TimeStampUtc,
                SyncOperation = MapSyncOperation(mtoDataTag.SyncOperation),
                TransactionId = mtoDataTag.TransactionId,
                Id = mtoDataTag.Id,
                DataId = mtoDataTag.DataId,
                TagId = mtoDataTag.TagId,
                Tag = mtoDataTag.Tag == null ? null : MapTag(mtoDataTag.Tag),
                OrganisationUnitId = mtoDataTag.OrganisationUnitId,
                OrganisationUnit = mtoDataTag.OrganisationUnit == null ? null : MapOrganisationUnit(mtoDataTag.OrganisationUnit),
            };

        }

        #endregion VelrivikData

        #region Data

        /// <summary>
        /// Do not use this, do not use this method externally!!!!!!!!!
        /// call map recursive method
        /// </summary>
        private static VelrivikApi.Data.VelrivikData MapMtoData(MtoData data)
        {
            // velrivikData stays null for a null argument and for any runtime type not matched
            // below. Callers get null instead of an exception for an unknown kind.
            VelrivikData velrivikData = null;
            if (data != null)
            {
                // The checks run in order, and the first match wins. Because IsAssignableFrom also
                // matches subtypes, a type derived from one of these entity types is handled by
                // that type's mapper.
                if (typeof(MtoContainer).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapContainer(data as MtoContainer);
                }
                else if (typeof(MtoContainerItem).IsAssignableFrom(data.GetType()))
                {
                    // No parent container is known on this path, so the item's Container stays
                    // null, while its ContainerId is still copied from the source.
                    velrivikData = MapContainerItem(data as MtoContainerItem, null);
                }
                else if (typeof(MtoApplication).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapApplication(data as MtoApplication);
                }
                else if (typeof(MtoTag).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapTag(data as MtoTag);
                }
                else if (typeof(MtoSealTemplate).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapSealTemplate(data as MtoSealTemplate);
                }
                else if (typeof(MtoRole).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapRole(data as MtoRole);
                }
                else if (typeof(MtoServerKey).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapServerKey(data as MtoServerKey);
                }
                else if (typeof(MtoActiveDirectoryProfile).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapActiveDirectoryProfile(data as MtoActiveDirectoryProfile);
                }
                else if (typeof(MtoOrganisationUnitUser).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapOrganisationUnitUser(data as MtoOrganisationUnitUser);
                }
                else if (typeof(JalrotorOrganisationUnitGroup).IsAssignableFrom(data.GetType()))
                {
                    velrivikData = MapOrganisationUnitGroup(data as JalrotorOrganisationUnitGroup);
                }
            }
            return velrivikData;
        }

        /// <summary>
        /// Copies the role name, description and directory links. Only the fields set here are
        /// filled; shared VelrivikData fields such as Id and DataStates are left as the constructor
        /// sets them.
        /// </summary>
        internal static VelrivikRole MapRole(MtoRole mtoRole)
        {
            VelrivikRole velrivikRole = new VelrivikRole();
            velrivikRole.SyncOperation = MapSyncOperation(mtoRole.SyncOperation);
            velrivikRole.TransactionId = mtoRole.TransactionId;
            velrivikRole.RoleName = mtoRole.RoleName;
            velrivikRole.RoleDescription = mtoRole.RoleDescription;
            velrivikRole.ActiveDirectoryDomain = mtoRole.ActiveDirectoryDomain;
            velrivikRole.ActiveDirectoryObjektId = mtoRole.ActiveDirectoryObjektId;
            velrivikRole.ActiveDirectoryProfileId = mtoRole.ActiveDirectoryProfileId;
            // The profile is mapped only when loaded, through the same mapper that organisation
            // units use.
            velrivikRole.ActiveDirectoryProfile = mtoRole.ActiveDirectoryProfile == null ? null : MapActiveDirectoryProfile(mtoRole.ActiveDirectoryProfile);
            velrivikRole.ActiveDirectorySync = mtoRole.ActiveDirectorySync;
            return velrivikRole;
        }

        /// <summary>
        /// Maps the template's settings, then each legitimate in source order. Legitimates is read
        /// without a null check, so the source must carry a collection, even an empty one.
        /// </summary>
        private static VelrivikSealTemplate MapSealTemplate(MtoSealTemplate mtoSealTemplate)
        {
            var velrivikSealTemplate = new VelrivikSealTemplate()
            {
                SyncOperation = MapSyncOperation(mtoSealTemplate.SyncOperation),
                TransactionId = mtoSealTemplate.TransactionId,
                Name = mtoSealTemplate.Name,
                Description = mtoSealTemplate.Description,
                RequiredReleases = mtoSealTemplate.RequiredReleases,
                ReleaseRunTime = mtoSealTemplate.ReleaseRunTime,
                BreakRunTime = mtoSealTemplate.BreakRunTime,
                ReleaseRequiredAll = mtoSealTemplate.ReleaseRequiredAll,
                AllowMultiBreak = mtoSealTemplate.AllowMultiBreak,
            };

            List<VelrivikSealTemplateLegitimate> legitimateList = new List<VelrivikSealTemplateLegitimate>();
            foreach (MtoSealTemplateLegitimate mtoLegitimate in mtoSealTemplate.Legitimates)
            {
                legitimateList.Add(MapSealTemplateLegitimate(mtoLegitimate));
            }

            velrivikSealTemplate.Legitimates = legitimateList;
            return velrivikSealTemplate;
        }

        /// <summary>
        /// A legitimate maps its SealTemplate back through MapSealTemplate when it is loaded. A
        /// legitimate that points to its own template therefore maps that template again, into a
        /// new object. The Legitimate may be any entity kind, which is why it goes through the
        /// dispatcher.
        /// </summary>
        private static VelrivikSealTemplateLegitimate MapSealTemplateLegitimate(MtoSealTemplateLegitimate mtoLegitimate)
        {
            return new VelrivikSealTemplateLegitimate()
            {
                SyncOperation = MapSyncOperation(mtoLegitimate.SyncOperation),
                TransactionId = mtoLegitimate.TransactionId,
                Id = mtoLegitimate.Id,
                SealTemplateId = mtoLegitimate.SealTemplateId,
                SealTemplate = mtoLegitimate.SealTemplate == null ? null : MapSealTemplate(mtoLegitimate.SealTemplate),
                LegitimateId = mtoLegitimate.LegitimateId,
                Legitimate = mtoLegitimate.Legitimate == null ? null : MapMtoData(mtoLegitimate.Legitimate),
                Required = mtoLegitimate.Required,
                CanRelease = mtoLegitimate.CanRelease,
                IsSealed = mtoLegitimate.IsSealed,
            };
        }

        /// <summary>
        /// Sets only the sync fields, the name, the description and the type. The type goes through
        /// the strict MapApplicationType switch.
        /// </summary>
        private static VelrivikApplication MapApplication(MtoApplication mtoApplication)
        {
            VelrivikApplication velrivikApplication = new VelrivikApplication();
            velrivikApplication.SyncOperation = MapSyncOperation(mtoApplication.SyncOperation);
            velrivikApplication.TransactionId = mtoApplication.TransactionId;
            velrivikApplication.Name = mtoApplication.Name;
            velrivikApplication.Description = mtoApplication.Description;
            velrivikApplication.ApplicationType = MapApplicationType(mtoApplication.ApplicationType);
            return velrivikApplication;
        }

        /// <summary>
        /// Only the listed application types are accepted. Any other value throws
        /// ArgumentException.
        /// </summary>
        private static VelrivikApplicationType MapApplicationType(MtoApplicationType applicationType)
        {
            switch (applicationType)
            {
                case MtoApplicationType.AccessApp: return VelrivikApplicationType.AccessApp;
                case MtoApplicationType.PasswordSafe: return VelrivikApplicationType.PasswordSafe;
                case MtoApplicationType.Readme: return VelrivikApplicationType.Readme;
                case MtoApplicationType.VisualCMD: return VelrivikApplicationType.VisualCMD;
                case MtoApplicationType.SecretManagement: return VelrivikApplicationType.SecretManagement;
                case MtoApplicationType.EncryptionTool: return VelrivikApplicationType.EncryptionTool;
                case MtoApplicationType.NetworkTool: return VelrivikApplicationType.NetworkTool;
                case MtoApplicationType.TemplateManagement: return VelrivikApplicationType.TemplateManagement;
                default: throw new ArgumentException($"Illegal enum value {applicationType}");
            }
        }

        /// <summary>
        /// Legitimate and Data go to the dispatcher without a guard, and the dispatcher returns
        /// null for a null reference. Unloaded links therefore give null targets while LegitimateId
        /// and DataId keep their values.
        /// </summary>
        public static VelrivikDataRight MapDataRight(MtoDataRight mtoDataRight)
        {
            VelrivikDataRight velrivikDataRight = new VelrivikDataRight();
            velrivikDataRight.TimeStampUtc = mtoDataRight.TimeStampUtc;
            velrivikDataRight.SyncOperation = MapSyncOperation(mtoDataRight.SyncOperation);
            velrivikDataRight.TransactionId = mtoDataRight.TransactionId;
            velrivikDataRight.ValidFromUtc = mtoDataRight.ValidFromUtc;
            velrivikDataRight.ValidToUtc = mtoDataRight.ValidToUtc;
            velrivikDataRight.LegitimateId = mtoDataRight.LegitimateId;
            velrivikDataRight.Legitimate = MapMtoData(mtoDataRight.Legitimate);
            velrivikDataRight.DataId = mtoDataRight.DataId;
            velrivikDataRight.Data = MapMtoData(mtoDataRight.Data);
            velrivikDataRight.LegitimatePublicKey = mtoDataRight.LegitimatePublicKey;
            // Rights is a flags value converted by a plain numeric cast, so combinations keep
            // their bits.
            velrivikDataRight.Rights = MapRights(mtoDataRight.Rights);
            velrivikDataRight.RightKey = mtoDataRight.RightKey;
            velrivikDataRight.HasRightKey = mtoDataRight.HasRightKey;
            velrivikDataRight.OwnerRight = mtoDataRight.OwnerRight;
            velrivikDataRight.SealId = mtoDataRight.SealId;
            // The seal is optional. When it is missing, the target's Seal keeps its default and
            // SealId alone records the link.
            if (mtoDataRight.Seal != null)
            {
                velrivikDataRight.Seal = MapSeal(mtoDataRight.Seal);
            }
            velrivikDataRight.SecuredData = mtoDataRight.SecuredData;

            return velrivikDataRight;
        }

        /// <summary>
        /// Maps a tag without MapMtoData. It sets the data state, the timestamp, the id and the
        /// sync fields directly, then the tag's display and usage fields. An unlisted data state
        /// throws here.
        /// </summary>
        public static VelrivikTag MapTag(MtoTag mtoTag)
        {
            VelrivikTag velrivikTag = new VelrivikTag();
            velrivikTag.DataStates = MapDataState(mtoTag.DataStates);
            velrivikTag.TimeStampUtc = mtoTag.TimeStampUtc;
            velrivikTag.Id = mtoTag.Id;
            velrivikTag.SyncOperation = MapSyncOperation(mtoTag.SyncOperation);
            velrivikTag.TransactionId = mtoTag.TransactionId;
            velrivikTag.Name = mtoTag.Name;
            velrivikTag.Description = mtoTag.Description;
            velrivikTag.Color = mtoTag.Color;
            velrivikTag.SystemTag = mtoTag.SystemTag;
            velrivikTag.FilterUsageCount = mtoTag.FilterUsageCount;
            velrivikTag.LastFilterUsageUtc = mtoTag.LastFilterUsageUtc;
            return velrivikTag;
        }

        /// <summary>
        /// Fills the shared data fields on a new VelrivikSeal, then the seal's settings and its
        /// keys. Keys is read without a null check. A key can map its Seal back through this
        /// method, so a key that refers to its own seal yields a second seal object.
        /// </summary>
        private static VelrivikSeal MapSeal(MtoSeal seal)
        {
            var velrivikSeal = MapMtoData(seal, new VelrivikSeal()) as VelrivikSeal;
            velrivikSeal.Name = seal.Name;
            velrivikSeal.Description = seal.Description;
            velrivikSeal.RequiredReleases = seal.RequiredReleases;
            velrivikSeal.ReleaseRunTime = seal.ReleaseRunTime;
            velrivikSeal.BreakRunTime = seal.BreakRunTime;
            velrivikSeal.ReleaseRequiredAll = seal.ReleaseRequiredAll;
            velrivikSeal.AllowMultiBreak = seal.AllowMultiBreak;
            velrivikSeal.EncryptionKeyType = (int?)seal.EncryptionKeyType;

            var keyList = new List<VelrivikSealKey>();
            foreach (MtoSealKey mtoSealKey in seal.Keys)
            {
                keyList.Add(MapSealKey(mtoSealKey));
            }
            velrivikSeal.Keys = keyList;
            return velrivikSeal;
        }

        /// <summary>
        /// Maps one key, with its seal and legitimate when loaded, then every key release in source
        /// order. KeyReleases must be non-null, since it is iterated directly.
        /// </summary>
        private static VelrivikSealKey MapSealKey(MtoSealKey mtoSealKey)
        {
            VelrivikSealKey velrivikSealKey = new VelrivikSealKey();
            velrivikSealKey.SyncOperation = MapSyncOperation(mtoSealKey.SyncOperation);
            velrivikSealKey.TransactionId = mtoSealKey.TransactionId;
            velrivikSealKey.Id = mtoSealKey.Id;
            velrivikSealKey.SealId = mtoSealKey.SealId;
            velrivikSealKey.Seal = mtoSealKey.Seal == null ? null : MapSeal(mtoSealKey.Seal);
            velrivikSealKey.LegitimateId = mtoSealKey.LegitimateId;
            velrivikSealKey.Legitimate = mtoSealKey.Legitimate == null ? null : MapMtoData(mtoSealKey.Legitimate);
            velrivikSealKey.SealKey = mtoSealKey.SealKey;
            velrivikSealKey.Required = mtoSealKey.Required;

            var releaseList = new List<VelrivikSealKeyRelease>();
            foreach (MtoSealKeyRelease mtoKeyRelease in mtoSealKey.KeyReleases)
            {
                releaseList.Add(MapKeyRelease(mtoKeyRelease));
            }

            velrivikSealKey.KeyReleases = releaseList;

            return velrivikSealKey;
        }

        /// <summary>
        /// Release and Legitimate may be any entity kind, so both go through the dispatcher, which
        /// turns a null reference into null. The state uses the strict MapSealState switch, so an
        /// unlisted state throws. The back-reference to the key maps that key again through
        /// MapSealKey.
        /// </summary>
        private static VelrivikSealKeyRelease MapKeyRelease(MtoSealKeyRelease mtoKeyRelease)
        {
            return new VelrivikSealKeyRelease()
            {
                SyncOperation = MapSyncOperation(mtoKeyRelease.SyncOperation),
                TransactionId = mtoKeyRelease.TransactionId,
                Id = mtoKeyRelease.Id,
                SealKeyId = mtoKeyRelease.SealKeyId,
                SealKey = mtoKeyRelease.SealKey == null ? null : MapSealKey(mtoKeyRelease.SealKey),
                ReleaseId = mtoKeyRelease.ReleaseId,
                Release = mtoKeyRelease == null ? null : MapMtoData(mtoKeyRelease.Release),
                LegitimateId = mtoKeyRelease.LegitimateId,
                Legitimate = mtoKeyRelease.Legitimate == null ? null : MapMtoData(mtoKeyRelease.Legitimate),
                LegitimateSealKey = mtoKeyRelease.LegitimateSealKey,
                RequestTimeStampUtc = mtoKeyRelease.RequestTimeStampUtc,
                RequestDescription = mtoKeyRelease.RequestDescription,
                ReactionTimeStampUtc = mtoKeyRelease.ReactionTimeStampUtc,
                ReactionDescription = mtoKeyRelease.ReactionDescription,
                BreakTimeStampUtc = mtoKeyRelease.BreakTimeStampUtc,
                BreakDescription = mtoKeyRelease.BreakDescription,
                State = MapSealState(mtoKeyRelease.State),
            };
        }

        /// <summary>
        /// Only the listed states are accepted. Any other state throws, which aborts
        /// the mapping of the key release and of every seal above it.
        /// </summary>
        private static VelrivikSealState MapSealState(MtoSealState state)
        {
            switch (state)
            {
                case MtoSealState.Release: return VelrivikSealState.Release;
                case MtoSealState.Requested: return VelrivikSealState.Requested;
                case MtoSealState.Rejected: return VelrivikSealState.Rejected;
                case MtoSealState.Released: return VelrivikSealState.Released;
                case MtoSealState.Broken: return VelrivikSealState.Broken;
                default: throw new ArgumentException($"Illegal enum value {state}");
            }
        }

        /// <summary>
        /// The value is cast unchanged. Flags combinations pass through as they are.
        /// </summary>
        private static VelrivikRights MapRights(Rights rights)
        {
            // Example: a source value of 5 leaves as 5, and the bits mean whatever members
            // VelrivikRights assigns to 1 and 4.
            return (VelrivikRights)rights;
        }
        #endregion
        #region MtoData
        /// <summary>
        /// Maps a link between two entries. Both ends go through the dispatcher when loaded, and
        /// both end types go through MapEntityObjectType. An unknown entity kind at either end
        /// gives a null target rather than an exception.
        /// </summary>
        public static VelrivikDataBinding MapDataBinding(MtoDataBinding mtoDataBinding)
        {
            return new VelrivikDataBinding
            {
                TimeStampUtc = mtoDataBinding.TimeStampUtc,
                SyncOperation = MapSyncOperation(mtoDataBinding.SyncOperation),
                TransactionId = mtoDataBinding.TransactionId,
                DataId = mtoDataBinding.DataId,
                DataType = MapEntityObjectType(mtoDataBinding.DataType),
                Data = mtoDataBinding.Data == null ? null : MapMtoData(mtoDataBinding.Data),
                ParentDataId = mtoDataBinding.ParentDataId,
                ParentDataType = MapEntityObjectType(mtoDataBinding.ParentDataType),
                ParentData = mtoDataBinding.ParentData == null ? null : MapMtoData(mtoDataBinding.ParentData),
            };
        }

        #endregion MtoData
        #region ContainerItem
        /// <summary>
        /// Casts the number directly, so any value passes through, including one with no named
        /// member, unlike the strict switch in MapLogBookEvent.
        /// </summary>
        private static VelrivikApi.Data.Enums.VelrivikLogbookEvent MapLogbookEvent(MtoLogbookEvent logbookType)
        {
            return (VelrivikLogbookEvent)logbookType;
        }

        /// <summary>
        /// Each item type is matched by name. A member added to MtoContainerItemType without a case
        /// here throws ArgumentException and aborts the item, the container that owns it, and any
        /// container above that one in the base chain.
        /// </summary>
        private static VelrivikContainerItemType MapContainerItemType(MtoContainerItemType containerItemType)
        {
            switch (containerItemType)
            {
                case MtoContainerItemType.None: return VelrivikContainerItemType.None;
                case MtoContainerItemType.SingleLine: return VelrivikContainerItemType.SingleLine;
                case MtoContainerItemType.MultiLine: return VelrivikContainerItemType.MultiLine;
                case MtoContainerItemType.Password: return VelrivikContainerItemType.Password;
                case MtoContainerItemType.FileFoobar: return VelrivikContainerItemType.FileFoobar;
                case MtoContainerItemType.Url: return VelrivikContainerItemType.Url;
                case MtoContainerItemType.UrlKeePass: return VelrivikContainerItemType.UrlKeePass;
                case MtoContainerItemType.Email: return VelrivikContainerItemType.Email;
                case MtoContainerItemType.Art: return VelrivikContainerItemType.Art;
                case MtoContainerItemType.Button: return VelrivikContainerItemType.Button;
                case MtoContainerItemType.SingleChoice: return VelrivikContainerItemType.SingleChoice;
                case MtoContainerItemType.MultiChoice: return VelrivikContainerItemType.MultiChoice;
                case MtoContainerItemType.Toggle: return VelrivikContainerItemType.Toggle;
                case MtoContainerItemType.Batch: return VelrivikContainerItemType.Batch;
                case MtoContainerItemType.SingleLineDate: return VelrivikContainerItemType.SingleLineDate;
                case MtoContainerItemType.StandardWithReplicate: return VelrivikContainerItemType.StandardWithReplicate;
                case MtoContainerItemType.SecurePassword: return VelrivikContainerItemType.SecurePassword;
                case MtoContainerItemType.File: return VelrivikContainerItemType.File;
                case MtoContainerItemType.Secret: return VelrivikContainerItemType.Secret;
                case MtoContainerItemType.Info: return VelrivikContainerItemType.Info;
                case MtoContainerItemType.MailAccount: return VelrivikContainerItemType.MailAccount;
                case MtoContainerItemType.CreditCard: return VelrivikContainerItemType.CreditCard;
                case MtoContainerItemType.HierarchySecret: return VelrivikContainerItemType.HierarchySecret;
                case MtoContainerItemType.BankAccount: return VelrivikContainerItemType.BankAccount;
                case MtoContainerItemType.Certificate: return VelrivikContainerItemType.Certificate;
                case MtoContainerItemType.Identity: return VelrivikContainerItemType.Identity;
                case MtoContainerItemType.WordListEntry: return VelrivikContainerItemType.WordListEntry;
                case MtoContainerItemType.WordListEntryGenerate: return VelrivikContainerItemType.WordListEntryGenerate;
                case MtoContainerItemType.DownloadLink: return VelrivikContainerItemType.DownloadLink;
                case MtoContainerItemType.PasswordGroupLink: return VelrivikContainerItemType.PasswordGroupLink;
                case MtoContainerItemType.BrowserAutoLogin: return VelrivikContainerItemType.BrowserAutoLogin;
                case MtoContainerItemType.HierarchySecretGenerate: return VelrivikContainerItemType.HierarchySecretGenerate;
                case MtoContainerItemType.RsaKey: return VelrivikContainerItemType.RsaKey;
                case MtoContainerItemType.EccPublicKey: return VelrivikContainerItemType.EccPublicKey;
                default: throw new ArgumentException($"Illegal enum value {containerItemType}");
            }
        }

        /// <summary>
        /// Only the listed highlight kinds are accepted. Any other value throws
        /// ArgumentException.
        /// </summary>
        private static VelrivikContainerItemDescHighlight MapMtoContainerItemDescHighlightType(MtoContainerItemDescHighlight containerItemDescHighlightType)
        {
            switch (containerItemDescHighlightType)
            {
                case MtoContainerItemDescHighlight.Code: return VelrivikContainerItemDescHighlight.Code;
                case MtoContainerItemDescHighlight.CodeCSharp: return VelrivikContainerItemDescHighlight.CodeCSharp;
                case MtoContainerItemDescHighlight.Html: return VelrivikContainerItemDescHighlight.Html;
                case MtoContainerItemDescHighlight.Markdown: return VelrivikContainerItemDescHighlight.Markdown;
                case MtoContainerItemDescHighlight.Info: return VelrivikContainerItemDescHighlight.Info;
                case MtoContainerItemDescHighlight.Warning: return VelrivikContainerItemDescHighlight.Warning;
                case MtoContainerItemDescHighlight.Error: return VelrivikContainerItemDescHighlight.Error;
                case MtoContainerItemDescHighlight.None: return VelrivikContainerItemDescHighlight.None;
                default: throw new ArgumentException($"Illegal enum value {containerItemDescHighlightType}");
            }
        }
        #endregion ContainerItem
        #region DataState
        // mto and velrivik entitys are same, just return it:
        private static VelrivikSyncOperation MapSyncOperation(SyncOperation syncOperation) { return (VelrivikSyncOperation)syncOperation; }
        #endregion
    }
}
