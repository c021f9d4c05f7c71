/*
 * Converts object graphs received as Velrivik API types into the Mto and Jalrotor entity types of
 * the offline data layer, using static methods that each build one target type from its source.
 * Entities sharing the common data base are built in three steps: the caller creates the target,
 * MapVelrivikData fills the shared fields and relationship collections, and then the caller sets
 * its own fields. Nested navigations are mapped by recursive calls into the same methods. Enums
 * are converted either by switch statements that throw ArgumentException on unmatched values, or
 * by plain numeric casts. References whose concrete type is only known at run time are resolved by
 * the type checks in MapVelrivikData(VelrivikData), and options by the pattern tests in
 * MapJalrotorOption.
 */
using AppUtils.Extensions;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using MtoEncryptionLibV2.Keys;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using System;
using System.Collections.Generic;

namespace MobileClientLayer.Helper.Mapper
{
    /// <summary>
    /// Holds no fields and only static methods, so nothing is cached between calls. Mapping the
    /// same source object twice, or meeting it twice inside one graph, yields separate target
    /// instances. Navigations are followed recursively as they are set on the source, and no
    /// visited set is kept. Callers therefore pass graphs whose navigations do not lead back to an
    /// object that is already being mapped.
    /// </summary>
    public class VelrivikApiToEntityMapper
    {
        /// <summary>
        /// Builds a container and everything hanging off it: first the shared data fields and
        /// relationship collections, then names, base container, items, document fields, type, info
        /// block and key type. Items receive this new container as their Container. A present
        /// BaseContainer is mapped by a recursive call as a separate, complete container. The
        /// argument is read without a null check, so null input fails inside MapVelrivikData.
        /// </summary>
        public static MtoContainer MapContainer(VelrivikContainer velrivikContainer)
        {
            var result = new MtoContainer();

            // The shared VelrivikData fields have to be mapped first. MapVelrivikData fills and returns the
            // same instance, which keeps the specific fields assigned after it.
            result = MapVelrivikData(velrivikContainer, result) as MtoContainer;

            result.Name = velrivikContainer.Name;
            result.Description = velrivikContainer.Description;
            // The id is set even when the BaseContainer object is absent, so the target can still
            // refer to its base container by key alone.
            result.BaseContainerId = velrivikContainer.BaseContainerId;

            if (velrivikContainer.BaseContainer != null)
            {
                // The recursive call builds the base container with its own items, bindings and
                // rights. Those items point to the base container's result, not to the container
                // being built here.
                result.BaseContainer = MapContainer(velrivikContainer.BaseContainer);
            }

            // When IsAny reports false, Items keeps whatever value the new MtoContainer started
            // with and is not replaced by an empty list. ContainerInfoFields in MapContainerInfo
            // is handled differently.
            if (velrivikContainer.Items.IsAny())
            {
                // The target gets its own list of newly built items rather than the source list.
                List<MtoContainerItem> items = new List<MtoContainerItem>();
                foreach (VelrivikContainerItem velrivikItem in velrivikContainer.Items)
                {
                    var item = new MtoContainerItem();

                    // The instance created on the line above is discarded and replaced by the one
                    // MapContainerItem builds. Passing result, whose shared fields are already
                    // set, makes every item's Container refer to this container object.
                    item = MapContainerItem(velrivikItem, result);

                    items.Add(item);
                }
                result.Items = items;
            }

            result.DocumentDataId = velrivikContainer.DocumentDataId;
            // DocumentDataId is copied unconditionally, but the DocumentData object is mapped only
            // when the source carries it. A container can therefore reference its document data by
            // id without holding the content.
            if (velrivikContainer.DocumentData != null)
            {
                result.DocumentData = MapDocumentData(velrivikContainer.DocumentData);
            }
            result.DocumentType = velrivikContainer.DocumentType;
            result.DocumentPath = velrivikContainer.DocumentPath;
            result.DocumentSize = velrivikContainer.DocumentSize;
            result.DocumentMeta = velrivikContainer.DocumentMeta;
            result.DocumentParams = velrivikContainer.DocumentParams;
            result.DocumentCacheDeleteTime = velrivikContainer.DocumentCacheDeleteTime;
            // MapContainerType accepts only its six named values and throws ArgumentException for
            // any other number, which aborts the mapping of the whole container.
            result.ContainerType = MapContainerType(velrivikContainer.ContainerType);
            result.ContainerInfoConfig = velrivikContainer.ContainerInfoConfig;
            if (velrivikContainer.Info != null)
            {
                // Info is mapped through MapContainerInfo only when present; otherwise the target
                // keeps its initial value.
                result.Info = MapContainerInfo(velrivikContainer.Info);
            }
            result.ContainerQuality = velrivikContainer.ContainerQuality;
            // The cast copies the underlying number without checking it against MtoKeyType's
            // members. The source and target key type enums need matching numbers for the result
            // to name the same key type.
            result.EncryptionKeyType = (MtoKeyType?)velrivikContainer.EncryptionKeyType;

            return result;
        }

        /// <summary>
        /// Maps one item and attaches it to the container passed in, which is null when the item is
        /// reached through the runtime-type dispatch of MapVelrivikData(VelrivikData). The source
        /// item's own container reference is not read, and only ContainerId is copied from it. The
        /// Container navigation therefore always comes from the argument.
        /// </summary>
        public static MtoContainerItem MapContainerItem(VelrivikContainerItem velrivikContainerItem, MtoContainer container)
        {
            var result = new MtoContainerItem();

            // The shared fields, bindings, rights, tags and logbook entries are filled into the
            // new item first, and the specific fields below are then set on that same object.
            result = MapVelrivikData(velrivikContainerItem, result) as MtoContainerItem;

            result.Name = velrivikContainerItem.Name;
            result.Description = velrivikContainerItem.Description;
            // The highlight type goes through an explicit switch, so a value outside its eight
            // members throws ArgumentException instead of being carried over.
            result.ContainerItemDescHighlightType = MapJalrotorContainerItemDescHighlightType(velrivikContainerItem.ContainerItemDescHighlightType);
            result.Value = velrivikContainerItem.Value;
            result.ValueMemo = velrivikContainerItem.ValueMemo;
            result.ValueInt = velrivikContainerItem.ValueInt;
            result.ValueBool = velrivikContainerItem.ValueBool;
            result.ValueDateUtc = velrivikContainerItem.ValueDateUtc;
            result.ValueDecimal = velrivikContainerItem.ValueDecimal;
            result.ValueHash = velrivikContainerItem.ValueHash;
            result.AdditionalData = velrivikContainerItem.AdditionalData;
            result.Mandatory = velrivikContainerItem.Mandatory;
            result.Position = velrivikContainerItem.Position;
            result.MinLength = velrivikContainerItem.MinLength;
            result.MaxLength = velrivikContainerItem.MaxLength;
            result.AllowedChars = velrivikContainerItem.AllowedChars;
            result.Regex = velrivikContainerItem.Regex;
            result.Quality = velrivikContainerItem.Quality;
            result.AllowOnlyGeneratedPasswords = velrivikContainerItem.AllowOnlyGeneratedPasswords;
            result.SecretValueRequiredReason = velrivikContainerItem.SecretValueRequiredReason;
            // MapPolicy reads the policy without a null check, so this conditional is what turns a
            // missing policy into a null navigation. PolicyId is still copied on the next line
            // either way.
            result.Policy = velrivikContainerItem.Policy == null ? null : MapPolicy(velrivikContainerItem.Policy);
            result.PolicyId = velrivikContainerItem.PolicyId;
            result.ContainerId = velrivikContainerItem.ContainerId;
            result.Container = container;
            result.BaseContainerItemId = velrivikContainerItem.BaseContainerItemId;
            // A base item is mapped with the same container argument, so its Container points to
            // the current item's container and not to a mapped base container. The base item's
            // ContainerId still comes from its own source.
            if (velrivikContainerItem.BaseContainerItem != null) { result.BaseContainerItem = MapContainerItem(velrivikContainerItem.BaseContainerItem, container); }
            // The item type switch below throws ArgumentException for an unmatched value, which
            // stops the item and the container holding it.
            result.ContainerItemType = MapContainerItemType(velrivikContainerItem.ContainerItemType);
            result.CheckPolicy = velrivikContainerItem.CheckPolicy;
            result.ListItems = velrivikContainerItem.ListItems;
            result.NoPermission = velrivikContainerItem.NoPermission;
            result.EncryptionKeyType = (MtoKeyType?)velrivikContainerItem.EncryptionKeyType;

            return result;
        }

        /// <summary>
        /// Translates member by member by name rather than by number, so the two enums may number
        /// their members differently. A value with no matching case reaches the default and throws
        /// ArgumentException; for example, an undefined number such as 999 cast to the enum gives
        /// the message "Illegal enum value 999".
        /// </summary>
        private static MtoContainerItemType MapContainerItemType(VelrivikContainerItemType velrivikContainerItemType)
        {
            switch (velrivikContainerItemType)
            {
                case VelrivikContainerItemType.File:
                    return MtoContainerItemType.File;
                case VelrivikContainerItemType.Secret:
                    return MtoContainerItemType.Secret;
                case VelrivikContainerItemType.Info:
                    return MtoContainerItemType.Info;
                case VelrivikContainerItemType.MailAccount:
                    return MtoContainerItemType.MailAccount;
                case VelrivikContainerItemType.CreditCard:
                    return MtoContainerItemType.CreditCard;
                case VelrivikContainerItemType.HierarchySecret:
                    return MtoContainerItemType.HierarchySecret;
                case VelrivikContainerItemType.BankAccount:
                    return MtoContainerItemType.BankAccount;
                case VelrivikContainerItemType.Certificate:
                    return MtoContainerItemType.Certificate;
                case VelrivikContainerItemType.Identity:
                    return MtoContainerItemType.Identity;
                case VelrivikContainerItemType.WordListEntry:
                    return MtoContainerItemType.WordListEntry;
                case VelrivikContainerItemType.WordListEntryGenerate:
                    return MtoContainerItemType.WordListEntryGenerate;
                case VelrivikContainerItemType.DownloadLink:
                    return MtoContainerItemType.DownloadLink;
                case VelrivikContainerItemType.PasswordGroupLink:
                    return MtoContainerItemType.PasswordGroupLink;
                case VelrivikContainerItemType.BrowserAutoLogin:
                    return MtoContainerItemType.BrowserAutoLogin;
                case VelrivikContainerItemType.HierarchySecretGenerate:
                    return MtoContainerItemType.HierarchySecretGenerate;
                case VelrivikContainerItemType.RsaKey:
                    return MtoContainerItemType.RsaKey;
                case VelrivikContainerItemType.EccPublicKey:
                    return MtoContainerItemType.EccPublicKey;
                case VelrivikContainerItemType.None:
                    return MtoContainerItemType.None;
                case VelrivikContainerItemType.SingleLine:
                    return MtoContainerItemType.SingleLine;
                case VelrivikContainerItemType.MultiLine:
                    return MtoContainerItemType.MultiLine;
                case VelrivikContainerItemType.Password:
                    return MtoContainerItemType.Password;
                case VelrivikContainerItemType.FileFoobar:
                    return MtoContainerItemType.FileFoobar;
                case VelrivikContainerItemType.Url:
                    return MtoContainerItemType.Url;
                case VelrivikContainerItemType.UrlKeePass:
                    return MtoContainerItemType.UrlKeePass;
                case VelrivikContainerItemType.Email:
                    return MtoContainerItemType.Email;
                case VelrivikContainerItemType.Art:
                    return MtoContainerItemType.Art;
                case VelrivikContainerItemType.Button:
                    return MtoContainerItemType.Button;
                case VelrivikContainerItemType.SingleChoice:
                    return MtoContainerItemType.SingleChoice;
                case VelrivikContainerItemType.MultiChoice:
                    return MtoContainerItemType.MultiChoice;
                case VelrivikContainerItemType.Toggle:
                    return MtoContainerItemType.Toggle;
                case VelrivikContainerItemType.Batch:
                    return MtoContainerItemType.Batch;
                case VelrivikContainerItemType.SingleLineDate:
                    return MtoContainerItemType.SingleLineDate;
                case VelrivikContainerItemType.StandardWithReplicate:
                    return MtoContainerItemType.StandardWithReplicate;
                case VelrivikContainerItemType.SecurePassword:
                    return MtoContainerItemType.SecurePassword;
                default:
                    throw new ArgumentException($"Illegal enum value {velrivikContainerItemType}");
            }
        }

        /// <summary>
        /// Copies the password policy fields one to one into a new MtoPolicy; only SyncOperation is
        /// converted, through a numeric cast. The argument is dereferenced immediately, so callers
        /// check for null first, as MapContainerItem does.
        /// </summary>
        public static MtoPolicy MapPolicy(VelrivikPolicy policy)
        {
            return new MtoPolicy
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

        /// <summary>
        /// Translates the eight highlight styles of an item description by name. Any other value
        /// throws ArgumentException, which propagates out of MapContainerItem and MapContainer.
        /// </summary>
        private static MtoContainerItemDescHighlight MapJalrotorContainerItemDescHighlightType(VelrivikContainerItemDescHighlight velrivikContainerItemDescHighlightType)
        {
            switch (velrivikContainerItemDescHighlightType)
            {
                case VelrivikContainerItemDescHighlight.Info:
                    return MtoContainerItemDescHighlight.Info;
                case VelrivikContainerItemDescHighlight.Warning:
                    return MtoContainerItemDescHighlight.Warning;
                case VelrivikContainerItemDescHighlight.Error:
                    return MtoContainerItemDescHighlight.Error;
                case VelrivikContainerItemDescHighlight.None:
                    return MtoContainerItemDescHighlight.None;
                case VelrivikContainerItemDescHighlight.Code:
                    return MtoContainerItemDescHighlight.Code;
                case VelrivikContainerItemDescHighlight.CodeCSharp:
                    return MtoContainerItemDescHighlight.CodeCSharp;
                case VelrivikContainerItemDescHighlight.Html:
                    return MtoContainerItemDescHighlight.Html;
                case VelrivikContainerItemDescHighlight.Markdown:
                    return MtoContainerItemDescHighlight.Markdown;
                default:
                    throw new ArgumentException($"Illegal enum value {velrivikContainerItemDescHighlightType}");
            }
        }

        /// <summary>
        /// Builds the document content entity. The DocumentData payload is assigned as it arrives,
        /// with no decoding or size check, and only the sync state, transaction id and id go with
        /// it.
        /// </summary>
        public static MtoDocumentData MapDocumentData(VelrivikDocumentData documentData)
        {
            return new MtoDocumentData
            {
                SyncOperation = MapSyncOperation(documentData.SyncOperation),
                TransactionId = documentData.TransactionId,
                Id = documentData.Id,
                DocumentData = documentData.DocumentData,
            };
        }

        /// <summary>
        /// Public, so other code can translate a container type on its own. It follows the same
        /// rule as the other switches and throws ArgumentException for values outside the six named
        /// cases.
        /// </summary>
        public static MtoContainerType MapContainerType(VelrivikContainerType containerType)
        {
            switch (containerType)
            {
                case VelrivikContainerType.Container:
                    return MtoContainerType.Container;
                case VelrivikContainerType.RemoteConnectConfig:
                    return MtoContainerType.RemoteConnectConfig;
                case VelrivikContainerType.MailConnectConfig:
                    return MtoContainerType.MailConnectConfig;
                case VelrivikContainerType.None:
                    return MtoContainerType.None;
                case VelrivikContainerType.Standard:
                    return MtoContainerType.Standard;
                case VelrivikContainerType.Secure:
                    return MtoContainerType.Secure;
                default:
                    throw new ArgumentException($"Illegal enum value {containerType}");
            }
        }

        /// <summary>
        /// Builds the display info of a container. ContainerInfoFields always receives a list,
        /// which is empty when IsAny reports false, so consumers of the result can enumerate it
        /// without a null check.
        /// </summary>
        public static MtoContainerInfo MapContainerInfo(VelrivikContainerInfo info)
        {
            var newInfo = new MtoContainerInfo();
            newInfo.BaseContainerName = info.BaseContainerName;
            newInfo.ContainerName = info.ContainerName;
            newInfo.ContainerInfo = info.ContainerInfo;
            List<MtoContainerInfoField> infoFields = new List<MtoContainerInfoField>();
            if (info.ContainerInfoFields.IsAny())
            {
                foreach (VelrivikContainerInfoField containerInfoField in info.ContainerInfoFields)
                {
                    // Each field is converted on its own. A single field with an unknown FieldType
                    // throws, and then no info object is returned at all.
                    infoFields.Add(MapContainerInfoField(containerInfoField));
                };
            }
            newInfo.ContainerInfoFields = infoFields;

            return newInfo;
        }

        /// <summary>
        /// Maps one info field. FieldType is the only member that is translated, through the switch
        /// in MapInfoFieldType; the others are assigned directly.
        /// </summary>
        public static MtoContainerInfoField MapContainerInfoField(VelrivikContainerInfoField containerInfoField)
        {
            return new MtoContainerInfoField
            {
                ContainerId = containerInfoField.ContainerId,
                Text = containerInfoField.Text,
                Value = containerInfoField.Value,
                ValueDateUtc = containerInfoField.ValueDateUtc,
                FieldType = MapInfoFieldType(containerInfoField.FieldType)
            };
        }

        /// <summary>
        /// Translates the formatting and layout markers of an info field by name. Any value not
        /// among the eighteen cases throws ArgumentException.
        /// </summary>
        public static MtoContainerInfoFieldType MapInfoFieldType(VelrivikContainerInfoFieldType fieldType)
        {
            switch (fieldType)
            {
                case VelrivikContainerInfoFieldType.Normal:
                    return MtoContainerInfoFieldType.Normal;
                case VelrivikContainerInfoFieldType.Strikethrough:
                    return MtoContainerInfoFieldType.Strikethrough;
                case VelrivikContainerInfoFieldType.Underline:
                    return MtoContainerInfoFieldType.Underline;
                case VelrivikContainerInfoFieldType.Italic:
                    return MtoContainerInfoFieldType.Italic;
                case VelrivikContainerInfoFieldType.BoldItalic:
                    return MtoContainerInfoFieldType.BoldItalic;
                case VelrivikContainerInfoFieldType.Bold:
                    return MtoContainerInfoFieldType.Bold;
                case VelrivikContainerInfoFieldType.Highlight:
                    return MtoContainerInfoFieldType.Highlight;
                case VelrivikContainerInfoFieldType.HighlightEnd:
                    return MtoContainerInfoFieldType.HighlightEnd;
                case VelrivikContainerInfoFieldType.RecoveryCode:
                    return MtoContainerInfoFieldType.RecoveryCode;
                case VelrivikContainerInfoFieldType.Empty:
                    return MtoContainerInfoFieldType.Empty;
                case VelrivikContainerInfoFieldType.Field:
                    return MtoContainerInfoFieldType.Field;
                case VelrivikContainerInfoFieldType.FieldDate:
                    return MtoContainerInfoFieldType.FieldDate;
                case VelrivikContainerInfoFieldType.FieldUsername:
                    return MtoContainerInfoFieldType.FieldUsername;
                case VelrivikContainerInfoFieldType.Group:
                    return MtoContainerInfoFieldType.Group;
                case VelrivikContainerInfoFieldType.GroupTableCell:
                    return MtoContainerInfoFieldType.GroupTableCell;
                case VelrivikContainerInfoFieldType.GroupTableRow:
                    return MtoContainerInfoFieldType.GroupTableRow;
                case VelrivikContainerInfoFieldType.GroupTableHeader:
                    return MtoContainerInfoFieldType.GroupTableHeader;
                case VelrivikContainerInfoFieldType.GroupTableHead:
                    return MtoContainerInfoFieldType.GroupTableHead;
                default:
                    throw new ArgumentException($"Illegal enum value {fieldType}");
            }
        }
        /// <summary>
        /// Builds a binding whose owning object is already known. Data is set to the entity
        /// MapVelrivikData is filling, so the binding navigates back to that very instance.
        /// ParentData, by contrast, is resolved by runtime type and built as a fresh, fully mapped
        /// entity that includes its own bindings and rights.
        /// </summary>
        public static MtoDataBinding MapDataBinding(MtoData jalrotorData, VelrivikDataBinding velrivikDataBinding)
        {
            // DataType and ParentDataType both pass through a numeric cast, so a value with no
            // MtoEntityObjectType member is kept as a number instead of raising an error.
            var result = new MtoDataBinding
            {
                TimeStampUtc = velrivikDataBinding.TimeStampUtc,
                SyncOperation = MapSyncOperation(velrivikDataBinding.SyncOperation),
                TransactionId = velrivikDataBinding.TransactionId,
                DataId = velrivikDataBinding.DataId,
                DataType = MapEntityObjectType(velrivikDataBinding.DataType),
                Data = jalrotorData,
                ParentDataId = velrivikDataBinding.ParentDataId,
                ParentDataType = MapEntityObjectType(velrivikDataBinding.ParentDataType),
                ParentData = velrivikDataBinding.ParentData == null ? null : MapVelrivikData(velrivikDataBinding.ParentData)
            };
            return result;
        }

        /// <summary>
        /// Builds a binding with ids and types only; neither Data nor ParentData is set.
        /// MapVelrivikData uses this overload for child bindings and assigns ParentData itself
        /// afterwards.
        /// </summary>
        public static MtoDataBinding MapDataBinding(VelrivikDataBinding velrivikDataBinding)
        {
            var result = new MtoDataBinding
            {
                TimeStampUtc = velrivikDataBinding.TimeStampUtc,
                SyncOperation = MapSyncOperation(velrivikDataBinding.SyncOperation),
                TransactionId = velrivikDataBinding.TransactionId,
                DataId = velrivikDataBinding.DataId,
                DataType = MapEntityObjectType(velrivikDataBinding.DataType),
                ParentDataId = velrivikDataBinding.ParentDataId,
                ParentDataType = MapEntityObjectType(velrivikDataBinding.ParentDataType)
            };
            return result;
        }

        /// <summary>
        /// Builds a right whose Data is the entity MapVelrivikData is filling. The holder of the
        /// right, Legitimate, is mapped by runtime type. It becomes null when the source holder is
        /// null or of a type the dispatch does not handle.
        /// </summary>
        public static MtoDataRight MapDataRight(MtoData jalrotorData, VelrivikDataRight velrivikDataRight)
        {
            var result = new MtoDataRight();
            result.TimeStampUtc = velrivikDataRight.TimeStampUtc;
            result.SyncOperation = MapSyncOperation(velrivikDataRight.SyncOperation);
            result.TransactionId = velrivikDataRight.TransactionId;
            result.ValidFromUtc = velrivikDataRight.ValidFromUtc;
            result.ValidToUtc = velrivikDataRight.ValidToUtc;
            result.LegitimateId = velrivikDataRight.LegitimateId;
            // LegitimateId is copied as well, so the right carries the key in every case. When the
            // dispatch recognises the holder's type, it also carries the complete holder object.
            result.Legitimate = MapVelrivikData(velrivikDataRight.Legitimate);
            result.DataId = velrivikDataRight.DataId;
            result.Data = jalrotorData;
            result.LegitimatePublicKey = velrivikDataRight.LegitimatePublicKey;
            // Rights go through a plain numeric cast, so the value reaches the target without
            // being checked against named members.
            result.Rights = MapRights(velrivikDataRight.Rights);
            result.RightKey = velrivikDataRight.RightKey;
            result.HasRightKey = velrivikDataRight.HasRightKey;
            result.OwnerRight = velrivikDataRight.OwnerRight;
            result.SealId = velrivikDataRight.SealId;
            // A seal is mapped only when present. MapSeal then builds its keys and releases, each
            // of which may map further seals and legitimates.
            if (velrivikDataRight.Seal != null) { result.Seal = MapSeal(velrivikDataRight.Seal); }
            result.SecuredData = velrivikDataRight.SecuredData;
            return result;
        }

        /// <summary>
        /// Uses the same field mapping as the overload above, except that Data is left unset. The
        /// caller has to attach the owning entity if that navigation is needed.
        /// </summary>
        public static MtoDataRight MapDataRight(VelrivikDataRight velrivikDataRight)
        {
            var result = new MtoDataRight();
            result.TimeStampUtc = velrivikDataRight.TimeStampUtc;
            result.SyncOperation = MapSyncOperation(velrivikDataRight.SyncOperation);
            result.TransactionId = velrivikDataRight.TransactionId;
            result.ValidFromUtc = velrivikDataRight.ValidFromUtc;
            result.ValidToUtc = velrivikDataRight.ValidToUtc;
            result.LegitimateId = velrivikDataRight.LegitimateId;
            result.Legitimate = MapVelrivikData(velrivikDataRight.Legitimate);
            result.DataId = velrivikDataRight.DataId;
            result.LegitimatePublicKey = velrivikDataRight.LegitimatePublicKey;
            result.Rights = MapRights(velrivikDataRight.Rights);
            result.RightKey = velrivikDataRight.RightKey;
            result.HasRightKey = velrivikDataRight.HasRightKey;
            result.OwnerRight = velrivikDataRight.OwnerRight;
            result.SealId = velrivikDataRight.SealId;
            if (velrivikDataRight.Seal != null) { result.Seal = MapSeal(velrivikDataRight.Seal); }
            result.SecuredData = velrivikDataRight.SecuredData;
            return result;
        }

        /// <summary>
        /// A direct cast between the two rights types. Unlike the switch-based mappings, no value
        /// causes an exception, so both types need the same numeric meaning for each right.
        /// </summary>
        private static Rights MapRights(VelrivikRights rights)
        {
            return (Rights)rights;
        }

        /// <summary>
        /// Fills the fields shared by all data entities into a target the caller has already
        /// created, and returns that same instance so the caller can cast it back. Each parent
        /// binding and right gets the target as its Data, and each child binding gets it as its
        /// ParentData, so navigation back to the owner points at the object being built and not at
        /// a copy.
        /// </summary>
        private static MtoData MapVelrivikData(VelrivikData velrivikData, MtoData jalrotorData)
        {
            jalrotorData.SyncOperation = MapSyncOperation(velrivikData.SyncOperation);
            jalrotorData.TransactionId = velrivikData.TransactionId;
            jalrotorData.Id = velrivikData.Id;
            jalrotorData.TimeStampUtc = velrivikData.TimeStampUtc;
            jalrotorData.ValidTimeStampUtc = velrivikData.ValidTimeStampUtc;
            jalrotorData.ChangedOrganisationUnitId = velrivikData.ChangedOrganisationUnitId;
            // MapOrganisationUnit recognises only users and groups. A changing unit of any other
            // subtype leaves ChangedOrganisationUnit null, while its id above is still set.
            jalrotorData.ChangedOrganisationUnit = velrivikData.ChangedOrganisationUnit == null ? null : MapOrganisationUnit(velrivikData.ChangedOrganisationUnit);
            jalrotorData.PublicKey = velrivikData.PublicKey;
            // MapDataState throws ArgumentException for any value outside its five cases. That
            // stops the mapping of this entity and of any entity that contains it.
            jalrotorData.DataStates = MapDataState(velrivikData.DataStates);

            //FK Geschichten
            if (velrivikData.ParentDataBindings != null)
            {
                // A null source collection leaves the target collection as the entity initialised
                // it, while an empty source collection produces an empty list. The child binding,
                // right, tag and logbook blocks below follow the same rule.
                var jalrotorDataBindings = new List<MtoDataBinding>();
                foreach (var velrivikDataBinding in velrivikData.ParentDataBindings)
                {
                    // Parent bindings receive jalrotorData as Data. Child bindings receive it as
                    // ParentData instead, and only DataId links them to the child.
                    jalrotorDataBindings.Add(MapDataBinding(jalrotorData, velrivikDataBinding));
                }
                jalrotorData.ParentDataBindings = jalrotorDataBindings;
            }
            if (velrivikData.ChildDataBindings != null)
            {
                var jalrotorDataBindings = new List<MtoDataBinding>();
                foreach (var velrivikDataBinding in velrivikData.ChildDataBindings)
                {
                    // This overload sets neither Data nor ParentData, so the assignment on the
                    // next line is the only place where the child binding gets its link to this
                    // entity.
                    var jalrotorDataBinding = MapDataBinding(velrivikDataBinding);
                    jalrotorDataBinding.ParentData = jalrotorData;
                    jalrotorDataBindings.Add(jalrotorDataBinding);
                }
                jalrotorData.ChildDataBindings = jalrotorDataBindings;
            }
            if (velrivikData.DataRights != null)
            {
                var jalrotorDataRights = new List<MtoDataRight>();
                foreach (var velrivikDataRight in velrivikData.DataRights)
                {
                    // Each right gets this entity as Data through the two-argument overload, so
                    // every right in the list navigates back to the same instance.
                    jalrotorDataRights.Add(MapDataRight(jalrotorData, velrivikDataRight));
                }
                jalrotorData.DataRights = jalrotorDataRights;
            }
            if (velrivikData.DataTags != null)
            {
                var jalrotorDataTags = new List<JalrotorDataTag>();
                foreach (var velrivikDataTag in velrivikData.DataTags)
                {
                    // Tags are built without a navigation to this entity; only the DataId taken
                    // from the source tag links them back.
                    jalrotorDataTags.Add(MapDataTag(velrivikDataTag));
                }
                jalrotorData.DataTags = jalrotorDataTags;
            }
            if (velrivikData.LogbookEntries != null)
            {
                var jalrotorLogbookEntries = new List<MtoLogbook>();
                foreach (var velrivikLogbookEntry in velrivikData.LogbookEntries)
                {
                    // Logbook entries are likewise standalone objects linked only by DataId.
                    // MapLogbookEntry converts their event and data type.
                    jalrotorLogbookEntries.Add(MapLogbookEntry(velrivikLogbookEntry));
                }
                jalrotorData.LogbookEntries = jalrotorLogbookEntries;
            }

            //Constructed
            jalrotorData.IsFavorite = velrivikData.IsFavorite;
            jalrotorData.HasTrigger = velrivikData.HasTrigger;
            jalrotorData.HasTriggerAlert = velrivikData.HasTriggerAlert;

            // The same instance that came in is returned. Each caller's as-cast back to the type
            // it created therefore yields that very object, now carrying the shared fields.
            return jalrotorData;
        }

        /// <summary>
        /// Builds an audit entry as a flat object without passing it through MapVelrivikData.
        /// DataType is read through its Value property and then cast numerically to
        /// MtoEntityObjectType. The organisation unit is mapped only when present and follows the
        /// user-or-group rule of MapOrganisationUnit.
        /// </summary>
        private static MtoLogbook MapLogbookEntry(VelrivikLogbook velrivikLogbookEntry)
        {
            return new MtoLogbook
            {
                Id = velrivikLogbookEntry.Id,
                Info = velrivikLogbookEntry.Info,
                DataId = velrivikLogbookEntry.DataId,
                DataType = MapEntityObjectType(velrivikLogbookEntry.DataType.Value),
                DataActiveDirectoryProfileId = velrivikLogbookEntry.DataActiveDirectoryProfileId,
                DataName = velrivikLogbookEntry.DataName,
                LogbookEvent = MapLogBookEvent(velrivikLogbookEntry.LogbookEvent),
                TimeStampUtc = velrivikLogbookEntry.TimeStampUtc,
                OrganisationUnitId = velrivikLogbookEntry.OrganisationUnitId,
                OrganisationUnit = velrivikLogbookEntry.OrganisationUnit == null ? null : MapOrganisationUnit(velrivikLogbookEntry.OrganisationUnit),
                ClientIpAdress = velrivikLogbookEntry.ClientIpAdress,
                ClientMacAdress = velrivikLogbookEntry.ClientMacAdress,
                ClientUser = velrivikLogbookEntry.ClientUser,
                ClientComputerName = velrivikLogbookEntry.ClientComputerName,
                ClientType = velrivikLogbookEntry.ClientType,
                SyncOperation = MapSyncOperation(velrivikLogbookEntry.SyncOperation),
                TransactionId = velrivikLogbookEntry.TransactionId
            };
        }

        /// <summary>
        /// Translates each audit event by name. The cases cover object, right, seal, tag, user,
        /// group, profile and login events. Any other value throws ArgumentException, which makes
        /// the mapping of the containing entity fail.
        /// </summary>
        private static MtoLogbookEvent MapLogBookEvent(VelrivikLogbookEvent logbookEvent)
        {
            switch (logbookEvent)
            {
                case VelrivikLogbookEvent.AddNew:
                    return MtoLogbookEvent.AddNew;
                case VelrivikLogbookEvent.Edit:
                    return MtoLogbookEvent.Edit;
                case VelrivikLogbookEvent.ShowSecret:
                    return MtoLogbookEvent.ShowSecret;
                case VelrivikLogbookEvent.ShowSecretCopy:
                    return MtoLogbookEvent.ShowSecretCopy;
                case VelrivikLogbookEvent.AddNewRight:
                    return MtoLogbookEvent.AddNewRight;
                case VelrivikLogbookEvent.EditRight:
                    return MtoLogbookEvent.EditRight;
                case VelrivikLogbookEvent.DeleteRight:
                    return MtoLogbookEvent.DeleteRight;
                case VelrivikLogbookEvent.DeleteAlternativeRight:
                    return MtoLogbookEvent.DeleteAlternativeRight;
                case VelrivikLogbookEvent.AlternativeRightsGranting:
                    return MtoLogbookEvent.AlternativeRightsGranting;
                case VelrivikLogbookEvent.AddNewAlternativeRights:
                    return MtoLogbookEvent.AddNewAlternativeRights;
                case VelrivikLogbookEvent.EditAlternativeRight:
                    return MtoLogbookEvent.EditAlternativeRight;
                case VelrivikLogbookEvent.AlternativeRightsHasToken:
                    return MtoLogbookEvent.AlternativeRightsHasToken;
                case VelrivikLogbookEvent.DeleteAlternativeRightToken:
                    return MtoLogbookEvent.DeleteAlternativeRightToken;
                case VelrivikLogbookEvent.Delete:
                    return MtoLogbookEvent.Delete;
                case VelrivikLogbookEvent.Access:
                    return MtoLogbookEvent.Access;
                case VelrivikLogbookEvent.AddNewReleaseAll:
                    return MtoLogbookEvent.AddNewReleaseAll;
                case VelrivikLogbookEvent.AddNewReleaseMin:
                    return MtoLogbookEvent.AddNewReleaseMin;
                case VelrivikLogbookEvent.AddNewReleaseNone:
                    return MtoLogbookEvent.AddNewReleaseNone;
                case VelrivikLogbookEvent.ReleaseAccepted:
                    return MtoLogbookEvent.ReleaseAccepted;
                case VelrivikLogbookEvent.ReleaseRefused:
                    return MtoLogbookEvent.ReleaseRefused;
                case VelrivikLogbookEvent.AddNewUser:
                    return MtoLogbookEvent.AddNewUser;
                case VelrivikLogbookEvent.EditUser:
                    return MtoLogbookEvent.EditUser;
                case VelrivikLogbookEvent.AddNewGroup:
                    return MtoLogbookEvent.AddNewGroup;
                case VelrivikLogbookEvent.EditGroup:
                    return MtoLogbookEvent.EditGroup;
                case VelrivikLogbookEvent.AddNewUserToGroup:
                    return MtoLogbookEvent.AddNewUserToGroup;
                case VelrivikLogbookEvent.DeleteUserFromGroup:
                    return MtoLogbookEvent.DeleteUserFromGroup;
                case VelrivikLogbookEvent.ChangePasswordUser:
                    return MtoLogbookEvent.ChangePasswordUser;
                case VelrivikLogbookEvent.ResetPasswordToTempUser:
                    return MtoLogbookEvent.ResetPasswordToTempUser;
                case VelrivikLogbookEvent.ResetUserAccount:
                    return MtoLogbookEvent.ResetUserAccount;
                case VelrivikLogbookEvent.AlternativeRightsAccess:
                    return MtoLogbookEvent.AlternativeRightsAccess;
                case VelrivikLogbookEvent.SealBroken:
                    return MtoLogbookEvent.SealBroken;
                case VelrivikLogbookEvent.ContainerAdd:
                    return MtoLogbookEvent.ContainerAdd;
                case VelrivikLogbookEvent.ContainerChange:
                    return MtoLogbookEvent.ContainerChange;
                case VelrivikLogbookEvent.ContainerDelete:
                    return MtoLogbookEvent.ContainerDelete;
                case VelrivikLogbookEvent.ContainerItemAccess:
                    return MtoLogbookEvent.ContainerItemAccess;
                case VelrivikLogbookEvent.ContainerItemAdd:
                    return MtoLogbookEvent.ContainerItemAdd;
                case VelrivikLogbookEvent.ContainerItemChange:
                    return MtoLogbookEvent.ContainerItemChange;
                case VelrivikLogbookEvent.ContainerItemDelete:
                    return MtoLogbookEvent.ContainerItemDelete;
                case VelrivikLogbookEvent.ContainerLoaded:
                    return MtoLogbookEvent.ContainerLoaded;
                case VelrivikLogbookEvent.LoginFail:
                    return MtoLogbookEvent.LoginFail;
                case VelrivikLogbookEvent.LoginSuccess:
                    return MtoLogbookEvent.LoginSuccess;
                case VelrivikLogbookEvent.LogoutUser:
                    return MtoLogbookEvent.LogoutUser;
                case VelrivikLogbookEvent.ProfileAdd:
                    return MtoLogbookEvent.ProfileAdd;
                case VelrivikLogbookEvent.ProfileChange:
                    return MtoLogbookEvent.ProfileChange;
                case VelrivikLogbookEvent.ProfileDelete:
                    return MtoLogbookEvent.ProfileDelete;
                case VelrivikLogbookEvent.ProfileLoaded:
                    return MtoLogbookEvent.ProfileLoaded;
                case VelrivikLogbookEvent.RightAdd:
                    return MtoLogbookEvent.RightAdd;
                case VelrivikLogbookEvent.RightChange:
                    return MtoLogbookEvent.RightChange;
                case VelrivikLogbookEvent.RightDelete:
                    return MtoLogbookEvent.RightDelete;
                case VelrivikLogbookEvent.SealAdd:
                    return MtoLogbookEvent.SealAdd;
                case VelrivikLogbookEvent.SealBreak:
                    return MtoLogbookEvent.SealBreak;
                case VelrivikLogbookEvent.SealChange:
                    return MtoLogbookEvent.SealChange;
                case VelrivikLogbookEvent.SealDelete:
                    return MtoLogbookEvent.SealDelete;
                case VelrivikLogbookEvent.SealRelease:
                    return MtoLogbookEvent.SealRelease;
                case VelrivikLogbookEvent.SealReleaseReject:
                    return MtoLogbookEvent.SealReleaseReject;
                case VelrivikLogbookEvent.SealRequest:
                    return MtoLogbookEvent.SealRequest;
                case VelrivikLogbookEvent.TagAdd:
                    return MtoLogbookEvent.TagAdd;
                case VelrivikLogbookEvent.TagChange:
                    return MtoLogbookEvent.TagChange;
                case VelrivikLogbookEvent.TagDelete:
                    return MtoLogbookEvent.TagDelete;
                case VelrivikLogbookEvent.TagUnuse:
                    return MtoLogbookEvent.TagUnuse;
                case VelrivikLogbookEvent.TagUse:
                    return MtoLogbookEvent.TagUse;
                case VelrivikLogbookEvent.UserLoggedOff:
                    return MtoLogbookEvent.UserLoggedOff;
                case VelrivikLogbookEvent.PasswordRead:
                    return MtoLogbookEvent.PasswordRead;
                default:
                    throw new ArgumentException($"Illegal enum value {logbookEvent}");
            }
        }

        /// <summary>
        /// Builds the link between a data entity and a tag. The Tag navigation is mapped as a full
        /// tag through MapTag, including that tag's own bindings and rights. The organisation unit
        /// is mapped only for users and groups.
        /// </summary>
        public static JalrotorDataTag MapDataTag(VelrivikDataTag velrivikDataTag)
        {
            return new JalrotorDataTag
            {
                TimeStampUtc = velrivikDataTag.TimeStampUtc,
                SyncOperation = MapSyncOperation(velrivikDataTag.SyncOperation),
                TransactionId = velrivikDataTag.TransactionId,
                Id = velrivikDataTag.Id,
                DataId = velrivikDataTag.DataId,
                TagId = velrivikDataTag.TagId,
                Tag = velrivikDataTag.Tag == null ? null : MapTag(velrivikDataTag.Tag),
                OrganisationUnitId = velrivikDataTag.OrganisationUnitId,
                OrganisationUnit = velrivikDataTag.OrganisationUnit == null ? null : MapOrganisationUnit(velrivikDataTag.OrganisationUnit),
            };
        }

        /// <summary>
        /// Maps the lifecycle state of a data entity by name. Current, Deleted, Expired, Valid and
        /// Invalid pass, and any other value throws ArgumentException.
        /// </summary>
        private static DataStates MapDataState(VelrivikDataStates dataStates)
        {
            switch (dataStates)
            {
                case VelrivikDataStates.Current:
                    return DataStates.Current;
                case VelrivikDataStates.Deleted:
                    return DataStates.Deleted;
                case VelrivikDataStates.Expired:
                    return DataStates.Expired;
                case VelrivikDataStates.Valid:
                    return DataStates.Valid;
                case VelrivikDataStates.Invalid:
                    return DataStates.Invalid;
                default:
                    throw new ArgumentException($"Illegal enum value {dataStates}");
            }
        }

        /// <summary>
        /// Chooses the user mapper or the group mapper by runtime type, checking user first, and
        /// returns null for any other subtype. GetType is called on the argument, so the callers
        /// shown here test for null before calling.
        /// </summary>
        private static JalrotorOrganisationUnit MapOrganisationUnit(VelrivikOrganisationUnit changedOrganisationUnit)
        {
            JalrotorOrganisationUnit jalrotorOrganisationUnit = null;

            if (typeof(VelrivikOrganisationUnitUser).IsAssignableFrom(changedOrganisationUnit.GetType()))
            {
                jalrotorOrganisationUnit = MapOrganisationUnitUser(changedOrganisationUnit as VelrivikOrganisationUnitUser);
            }
            else if (typeof(VelrivikOrganisationUnitGroup).IsAssignableFrom(changedOrganisationUnit.GetType()))
            {
                jalrotorOrganisationUnit = MapOrganisationUnitGroup(changedOrganisationUnit as VelrivikOrganisationUnitGroup);
            }

            return jalrotorOrganisationUnit;
        }

        /// <summary>
        /// Maps a reference whose concrete type is only known at run time, such as a legitimate, a
        /// binding's parent data or a seal release. The ten checks run in order, and the first type
        /// the object is assignable to decides the mapper. Null input, and any runtime type that
        /// matches none of the checks, yields null rather than an exception.
        /// </summary>
        private static MtoData MapVelrivikData(VelrivikData data)
        {
            MtoData jalrotorData = null;

            if (data != null)
            {
                if (typeof(VelrivikContainer).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapContainer(data as VelrivikContainer);
                }
                else if (typeof(VelrivikContainerItem).IsAssignableFrom(data.GetType()))
                {
                    // An item reached through this dispatch has no known container, so it is
                    // mapped with a null Container and only its ContainerId keeps the link.
                    jalrotorData = MapContainerItem(data as VelrivikContainerItem, null);
                }
                else if (typeof(VelrivikApplication).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapApplication(data as VelrivikApplication);
                }
                else if (typeof(VelrivikTag).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapTag(data as VelrivikTag);
                }
                else if (typeof(VelrivikSealTemplate).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapSealTemplate(data as VelrivikSealTemplate);
                }
                else if (typeof(VelrivikRole).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapRole(data as VelrivikRole);
                }
                else if (typeof(VelrivikServerKey).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapServerKey(data as VelrivikServerKey);
                }
                else if (typeof(VelrivikActiveDirectoryProfile).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapActiveDirectoryProfile(data as VelrivikActiveDirectoryProfile);
                }
                else if (typeof(VelrivikOrganisationUnitUser).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapOrganisationUnitUser(data as VelrivikOrganisationUnitUser);
                }
                else if (typeof(VelrivikOrganisationUnitGroup).IsAssignableFrom(data.GetType()))
                {
                    jalrotorData = MapOrganisationUnitGroup(data as VelrivikOrganisationUnitGroup);
                }
            }

            return jalrotorData ;
        }

        /// <summary>
        /// Fills a new group in two passes on the same object. MapVelrivikData sets the shared data
        /// fields and collections, then MapOrganisationUnitBase sets the directory fields common to
        /// users and groups, and finally the group's own fields are assigned.
        /// </summary>
        public static JalrotorOrganisationUnitGroup MapOrganisationUnitGroup(VelrivikOrganisationUnitGroup velrivikOrganisationUnitGroup)
        {
            var newJalrotorGroup = new JalrotorOrganisationUnitGroup();

            newJalrotorGroup = MapVelrivikData(velrivikOrganisationUnitGroup, newJalrotorGroup) as JalrotorOrganisationUnitGroup;
            // MapOrganisationUnitBase returns the object it received, so this cast yields the same
            // group that MapVelrivikData has just filled.
            newJalrotorGroup = MapOrganisationUnitBase(velrivikOrganisationUnitGroup, newJalrotorGroup) as JalrotorOrganisationUnitGroup;

            newJalrotorGroup.GroupName = velrivikOrganisationUnitGroup.GroupName;
            newJalrotorGroup.Description = velrivikOrganisationUnitGroup.Description;
            newJalrotorGroup.ActiveDirectoryDomain = velrivikOrganisationUnitGroup.ActiveDirectoryDomain;
            newJalrotorGroup.EncryptionKeyType = (MtoKeyType?)velrivikOrganisationUnitGroup.EncryptionKeyType;

            return newJalrotorGroup;
        }

        /// <summary>
        /// Uses the same two-pass scheme as the group mapper, followed by the personal, contact and
        /// login fields of a user. It is reached directly, through MapOrganisationUnit, through the
        /// runtime-type dispatch, and as the master key user of a directory profile.
        /// </summary>
        public static MtoOrganisationUnitUser MapOrganisationUnitUser(VelrivikOrganisationUnitUser velrivikOrganisationUnitUser)
        {
            var newJalrotorUser = new MtoOrganisationUnitUser();

            newJalrotorUser = MapVelrivikData(velrivikOrganisationUnitUser, newJalrotorUser) as MtoOrganisationUnitUser;
            newJalrotorUser = MapOrganisationUnitBase(velrivikOrganisationUnitUser, newJalrotorUser) as MtoOrganisationUnitUser;

            newJalrotorUser.FirstName = velrivikOrganisationUnitUser.FirstName;
            newJalrotorUser.LastName = velrivikOrganisationUnitUser.LastName;
            newJalrotorUser.UserName = velrivikOrganisationUnitUser.UserName;
            newJalrotorUser.Description = velrivikOrganisationUnitUser.Description;
            newJalrotorUser.Language = velrivikOrganisationUnitUser.Language;
            newJalrotorUser.Office = velrivikOrganisationUnitUser.Office;
            newJalrotorUser.Phone = velrivikOrganisationUnitUser.Phone;
            newJalrotorUser.Mobilephone = velrivikOrganisationUnitUser.Mobilephone;
            newJalrotorUser.Mail = velrivikOrganisationUnitUser.Mail;
            newJalrotorUser.ZipCode = velrivikOrganisationUnitUser.ZipCode;
            newJalrotorUser.Street = velrivikOrganisationUnitUser.Street;
            newJalrotorUser.Place = velrivikOrganisationUnitUser.Place;
            newJalrotorUser.Province = velrivikOrganisationUnitUser.Province;
            newJalrotorUser.Country = velrivikOrganisationUnitUser.Country;
            newJalrotorUser.ActiveDirectoryDomain = velrivikOrganisationUnitUser.ActiveDirectoryDomain;
            newJalrotorUser.HasToChangePasswordOnNextLogin = velrivikOrganisationUnitUser.HasToChangePasswordOnNextLogin;
            newJalrotorUser.RestrictiveUser = velrivikOrganisationUnitUser.RestrictiveUser;
            newJalrotorUser.LastLoginUtc = velrivikOrganisationUnitUser.LastLoginUtc;
            newJalrotorUser.LastPasswordChangeUtc = velrivikOrganisationUnitUser.LastPasswordChangeUtc;
            newJalrotorUser.EncryptionKeyType = (MtoKeyType?)velrivikOrganisationUnitUser.EncryptionKeyType;

            return newJalrotorUser;
        }

        /// <summary>
        /// Writes the directory fields shared by users and groups into the given object and returns
        /// it, so callers can chain it after MapVelrivikData. The directory profile is mapped only
        /// when present, and mapping it can in turn map its master key user and server key.
        /// </summary>
        public static JalrotorOrganisationUnit MapOrganisationUnitBase(VelrivikOrganisationUnit velrivikOrganisationUnit, JalrotorOrganisationUnit jalrotorOrganisationUnit)
        {
            jalrotorOrganisationUnit.Image = velrivikOrganisationUnit.Image;
            jalrotorOrganisationUnit.ActiveDirectoryObjektId = velrivikOrganisationUnit.ActiveDirectoryObjektId;
            jalrotorOrganisationUnit.ActiveDirectoryProfileId = velrivikOrganisationUnit.ActiveDirectoryProfileId;
            jalrotorOrganisationUnit.ActiveDirectoryProfile = velrivikOrganisationUnit.ActiveDirectoryProfile == null ? null : MapActiveDirectoryProfile(velrivikOrganisationUnit.ActiveDirectoryProfile);
            jalrotorOrganisationUnit.ActiveDirectorySync = velrivikOrganisationUnit.ActiveDirectorySync;

            return jalrotorOrganisationUnit;
        }

        /// <summary>
        /// Builds a directory profile: shared data fields first, then the connection and search
        /// settings. UserPassword and the other credential fields are assigned as they arrive,
        /// without any transformation.
        /// </summary>
        public static MtoActiveDirectoryProfile MapActiveDirectoryProfile(VelrivikActiveDirectoryProfile velrivikActiveDirectoryProfile)
        {
            var jalrotorActiveDirectoryProfile = new MtoActiveDirectoryProfile();
            jalrotorActiveDirectoryProfile = MapVelrivikData(velrivikActiveDirectoryProfile, jalrotorActiveDirectoryProfile) as MtoActiveDirectoryProfile;

            jalrotorActiveDirectoryProfile.Name = velrivikActiveDirectoryProfile.Name;
            jalrotorActiveDirectoryProfile.Description = velrivikActiveDirectoryProfile.Description;
            jalrotorActiveDirectoryProfile.MasterKeyModus = velrivikActiveDirectoryProfile.MasterKeyModus;
            jalrotorActiveDirectoryProfile.ServerKeyId = velrivikActiveDirectoryProfile.ServerKeyId;
            // ServerKey is mapped with a null check, like the other navigations.
            jalrotorActiveDirectoryProfile.ServerKey = velrivikActiveDirectoryProfile.ServerKey == null ? null : MapServerKey(velrivikActiveDirectoryProfile.ServerKey);
            jalrotorActiveDirectoryProfile.MasterKeyUserId = velrivikActiveDirectoryProfile.MasterKeyUserId;
            // The master key user is mapped through MapOrganisationUnitUser, which maps that
            // user's own directory profile in turn. Profile and user can therefore recurse into
            // each other for as long as the source keeps setting both navigations.
            jalrotorActiveDirectoryProfile.MasterKeyUser = velrivikActiveDirectoryProfile.MasterKeyUser == null ? null : MapOrganisationUnitUser(velrivikActiveDirectoryProfile.MasterKeyUser);
            jalrotorActiveDirectoryProfile.UserDomain = velrivikActiveDirectoryProfile.UserDomain;
            jalrotorActiveDirectoryProfile.AdditionalUserDomains = velrivikActiveDirectoryProfile.AdditionalUserDomains;
            jalrotorActiveDirectoryProfile.UserName = velrivikActiveDirectoryProfile.UserName;
            jalrotorActiveDirectoryProfile.UserPassword = velrivikActiveDirectoryProfile.UserPassword;
            jalrotorActiveDirectoryProfile.CnFilter = velrivikActiveDirectoryProfile.CnFilter;
            jalrotorActiveDirectoryProfile.UseSsl = velrivikActiveDirectoryProfile.UseSsl;
            jalrotorActiveDirectoryProfile.DirectSearch = velrivikActiveDirectoryProfile.DirectSearch;
            jalrotorActiveDirectoryProfile.LastConfig = velrivikActiveDirectoryProfile.LastConfig;
            jalrotorActiveDirectoryProfile.LastRunUtc = velrivikActiveDirectoryProfile.LastRunUtc;

            return jalrotorActiveDirectoryProfile;
        }

        /// <summary>
        /// Builds a server key with shared data fields, name and key types. KeyType goes through
        /// the switch in MapKeyType, which throws for unknown values, while EncryptionKeyType is a
        /// plain numeric cast.
        /// </summary>
        private static MtoServerKey MapServerKey(VelrivikServerKey velrivikServerKey)
        {
            var jalrotorServerKey = new MtoServerKey();
            jalrotorServerKey = MapVelrivikData(velrivikServerKey, jalrotorServerKey) as MtoServerKey;

            jalrotorServerKey.Name = velrivikServerKey.Name;
            jalrotorServerKey.KeyType = MapKeyType(velrivikServerKey.KeyType);
            jalrotorServerKey.EncryptionKeyType = (MtoKeyType?)velrivikServerKey.EncryptionKeyType;

            return jalrotorServerKey;
        }

        /// <summary>
        /// Translates the four named server key kinds by name. Any other value throws
        /// ArgumentException and aborts the profile or key being mapped.
        /// </summary>
        private static ServerKeyType MapKeyType(VelrivikServerKeyType keyType)
        {
            switch (keyType)
            {
                case VelrivikServerKeyType.Normal:
                    return ServerKeyType.Normal;
                case VelrivikServerKeyType.Shared:
                    return ServerKeyType.Shared;
                case VelrivikServerKeyType.Local:
                    return ServerKeyType.Local;
                case VelrivikServerKeyType.RemoteServer:
                    return ServerKeyType.RemoteServer;
                default:
                    throw new ArgumentException($"Illegal enum value {keyType}");
            }
        }

        /// <summary>
        /// Builds a role with shared data fields first. Its directory fields are assigned here
        /// directly, because MapOrganisationUnitBase is not used for roles.
        /// </summary>
        public static MtoRole MapRole(VelrivikRole velrivikRole)
        {
            var jalrotorRole = new MtoRole();
            jalrotorRole = MapVelrivikData(velrivikRole, jalrotorRole) as MtoRole;


            jalrotorRole.RoleName = velrivikRole.RoleName;
            jalrotorRole.RoleDescription = velrivikRole.RoleDescription;
            jalrotorRole.ActiveDirectoryDomain = velrivikRole.ActiveDirectoryDomain;
            jalrotorRole.ActiveDirectoryObjektId = velrivikRole.ActiveDirectoryObjektId;
            jalrotorRole.ActiveDirectoryProfileId = velrivikRole.ActiveDirectoryProfileId;
            // The role's directory profile is mapped only when present, and mapping it can pull in
            // the profile's server key and master key user.
            jalrotorRole.ActiveDirectoryProfile = velrivikRole.ActiveDirectoryProfile == null ? null : MapActiveDirectoryProfile(velrivikRole.ActiveDirectoryProfile);
            jalrotorRole.ActiveDirectorySync = velrivikRole.ActiveDirectorySync;
            jalrotorRole.EncryptionKeyType = (MtoKeyType?)velrivikRole.EncryptionKeyType;

            return jalrotorRole;
        }

        /// <summary>
        /// SyncOperation, TransactionId and the descriptive fields are copied by hand, and
        /// MapVelrivikData is not called. Id and the binding collections are not set here.
        /// </summary>
        private static MtoSealTemplate MapSealTemplate(VelrivikSealTemplate velrivikSealTemplate)
        {
            var jalrotorSealTemplate = new MtoSealTemplate();

            jalrotorSealTemplate.SyncOperation = MapSyncOperation(velrivikSealTemplate.SyncOperation);
            jalrotorSealTemplate.TransactionId = velrivikSealTemplate.TransactionId;
            jalrotorSealTemplate.Name = velrivikSealTemplate.Name;
            jalrotorSealTemplate.Description = velrivikSealTemplate.Description;
            jalrotorSealTemplate.RequiredReleases = velrivikSealTemplate.RequiredReleases;
            jalrotorSealTemplate.ReleaseRunTime = velrivikSealTemplate.ReleaseRunTime;
            jalrotorSealTemplate.BreakRunTime = velrivikSealTemplate.BreakRunTime;
            jalrotorSealTemplate.ReleaseRequiredAll = velrivikSealTemplate.ReleaseRequiredAll;
            jalrotorSealTemplate.AllowMultiBreak = velrivikSealTemplate.AllowMultiBreak;
            // Legitimates is enumerated without a null check, so a source template must carry a
            // list, which may be empty. A null list makes the foreach throw
            // NullReferenceException.
            var jalrotorSealTemplateLegitimates = new List<MtoSealTemplateLegitimate>();
            foreach (var velrivikLegitimate in velrivikSealTemplate.Legitimates)
            {
                jalrotorSealTemplateLegitimates.Add(MapSealTemplateLegitimate(velrivikLegitimate));
            }
            jalrotorSealTemplate.Legitimates = jalrotorSealTemplateLegitimates;

            return jalrotorSealTemplate;

        }

        /// <summary>
        /// Maps one entry of a template's list of parties allowed to release. Both navigations are
        /// optional. The template is mapped again in full through MapSealTemplate when set, and the
        /// legitimate goes through the runtime-type dispatch, which yields null for types it does
        /// not handle.
        /// </summary>
        private static MtoSealTemplateLegitimate MapSealTemplateLegitimate(VelrivikSealTemplateLegitimate velrivikLegitimate)
        {
            return new MtoSealTemplateLegitimate
            {
                SyncOperation = MapSyncOperation(velrivikLegitimate.SyncOperation),
                Id = velrivikLegitimate.Id,
                SealTemplateId = velrivikLegitimate.SealTemplateId,
                SealTemplate = velrivikLegitimate.SealTemplate == null ? null : MapSealTemplate(velrivikLegitimate.SealTemplate),
                LegitimateId = velrivikLegitimate.LegitimateId,
                Legitimate = velrivikLegitimate.Legitimate == null ? null : MapVelrivikData(velrivikLegitimate.Legitimate),
                Required = velrivikLegitimate.Required,
                CanRelease = velrivikLegitimate.CanRelease,
                IsSealed = velrivikLegitimate.IsSealed
            };
        }

        /// <summary>
        /// Builds a tag with shared data fields first. The filter usage count and last usage time
        /// are carried over unchanged.
        /// </summary>
        public static MtoTag MapTag(VelrivikTag velrivikTag)
        {
            var jalrotorTag = new MtoTag();
            jalrotorTag = MapVelrivikData(velrivikTag, jalrotorTag) as MtoTag;

            jalrotorTag.Name = velrivikTag.Name;
            jalrotorTag.Description = velrivikTag.Description;
            jalrotorTag.Color = velrivikTag.Color;
            jalrotorTag.SystemTag = velrivikTag.SystemTag;
            jalrotorTag.FilterUsageCount = velrivikTag.FilterUsageCount;
            jalrotorTag.LastFilterUsageUtc = velrivikTag.LastFilterUsageUtc;

            return jalrotorTag;
        }

        /// <summary>
        /// Builds an image entity with shared data fields first. Names, icon and logo data, sizes,
        /// file handles and delete flags are then assigned directly.
        /// </summary>
        public static MtoDataImage MapDataImage(VelrivikDataImage velrivikDataImage)
        {
            var jalrotorDataImage = new MtoDataImage();
            jalrotorDataImage = MapVelrivikData(velrivikDataImage, jalrotorDataImage) as MtoDataImage;
            jalrotorDataImage.Name = velrivikDataImage.Name;
            jalrotorDataImage.SearchValue = velrivikDataImage.SearchValue;
            jalrotorDataImage.Icon = velrivikDataImage.Icon;
            jalrotorDataImage.IconSize = velrivikDataImage.IconSize;
            jalrotorDataImage.Logo = velrivikDataImage.Logo;
            jalrotorDataImage.LogoSize = velrivikDataImage.LogoSize;
            jalrotorDataImage.IconFileHandle = velrivikDataImage.IconFileHandle;
            jalrotorDataImage.LogoFileHandle = velrivikDataImage.LogoFileHandle;
            jalrotorDataImage.DeleteIcon = velrivikDataImage.DeleteIcon;
            jalrotorDataImage.DeleteLogo = velrivikDataImage.DeleteLogo;
            return jalrotorDataImage;
        }

        /// <summary>
        /// Sets only sync state, id, name, description and application type. MapVelrivikData is not
        /// called, so the timestamps, transaction id and relationship collections of the shared
        /// base stay as the new object initialised them.
        /// </summary>
        public static MtoApplication MapApplication(VelrivikApplication velrivikApplication)
        {
            var jalrotorApplication = new MtoApplication();
            jalrotorApplication.SyncOperation = MapSyncOperation(velrivikApplication.SyncOperation);
            jalrotorApplication.Id = velrivikApplication.Id;
            jalrotorApplication.Name = velrivikApplication.Name;
            jalrotorApplication.Description = velrivikApplication.Description;
            jalrotorApplication.ApplicationType = MapApplicationType(velrivikApplication.ApplicationType);

            return jalrotorApplication;
        }

        /// <summary>
        /// Builds a template group whose relations are given by ids only. OrganisationUnitId and
        /// ParentGroupId are copied, no navigation objects are built, and so no recursion starts
        /// here.
        /// </summary>
        public static MtoTemplateGroup MapTemplateGroup(VelrivikTemplateGroup velrivikTemplateGroup)
        {
            var jalrotorTemplateGroup = new MtoTemplateGroup();
            jalrotorTemplateGroup.SyncOperation = MapSyncOperation(velrivikTemplateGroup.SyncOperation);
            jalrotorTemplateGroup.Id = velrivikTemplateGroup.Id;
            jalrotorTemplateGroup.TimeStampUtc = velrivikTemplateGroup.TimeStampUtc;
            jalrotorTemplateGroup.Name = velrivikTemplateGroup.Name;
            jalrotorTemplateGroup.TransactionId = velrivikTemplateGroup.TransactionId;
            jalrotorTemplateGroup.OrganisationUnitId = velrivikTemplateGroup.OrganisationUnitId;
            jalrotorTemplateGroup.ParentGroupId = velrivikTemplateGroup.ParentGroupId;

            return jalrotorTemplateGroup;
        }

        /// <summary>
        /// Translates eight application kinds by name. Any other value throws ArgumentException,
        /// which also stops the runtime-type dispatch when it meets an application.
        /// </summary>
        private static MtoApplicationType MapApplicationType(VelrivikApplicationType applicationType)
        {
            switch (applicationType)
            {
                case VelrivikApplicationType.SecretManagement:
                    return MtoApplicationType.SecretManagement;
                case VelrivikApplicationType.EncryptionTool:
                    return MtoApplicationType.EncryptionTool;
                case VelrivikApplicationType.NetworkTool:
                    return MtoApplicationType.NetworkTool;
                case VelrivikApplicationType.TemplateManagement:
                    return MtoApplicationType.TemplateManagement;
                case VelrivikApplicationType.AccessApp:
                    return MtoApplicationType.AccessApp;
                case VelrivikApplicationType.PasswordSafe:
                    return MtoApplicationType.PasswordSafe;
                case VelrivikApplicationType.Readme:
                    return MtoApplicationType.Readme;
                case VelrivikApplicationType.VisualCMD:
                    return MtoApplicationType.VisualCMD;
                default:
                    throw new ArgumentException($"Illegal enum value {applicationType}");
            }
        }

        /// <summary>
        /// A plain numeric cast that rejects no value, so each number must mean the same in
        /// VelrivikEntityObjectType and MtoEntityObjectType.
        /// </summary>
        private static AlleRo.MtoEntityObjectType MapEntityObjectType(VelrivikEntityObjectType dataType)
        {
            return (MtoEntityObjectType)dataType;
        }

        /// <summary>
        /// Used by nearly every mapper. The cast keeps the number, so a sync operation reaches the
        /// target as the SyncOperation value with the same number, whether or not that number has a
        /// name.
        /// </summary>
        private static SyncOperation MapSyncOperation(VelrivikSyncOperation syncOperation)
        {
            return (SyncOperation)syncOperation;
        }

        /// <summary>
        /// Builds a seal with shared data fields first, then its release settings and keys. Keys is
        /// enumerated without a null check, so the source seal must carry a list, which may be
        /// empty.
        /// </summary>
        private static MtoSeal MapSeal(VelrivikSeal seal)
        {
            var jalrotorSeal = new MtoSeal();
            jalrotorSeal = MapVelrivikData(seal, jalrotorSeal) as MtoSeal;

            jalrotorSeal.Name = seal.Name;
            jalrotorSeal.Description = seal.Description;
            jalrotorSeal.RequiredReleases = seal.RequiredReleases;
            jalrotorSeal.ReleaseRunTime = seal.ReleaseRunTime;
            jalrotorSeal.BreakRunTime = seal.BreakRunTime;
            jalrotorSeal.ReleaseRequiredAll = seal.ReleaseRequiredAll;
            jalrotorSeal.AllowMultiBreak = seal.AllowMultiBreak;

            var sealKeys = new List<MtoSealKey>();
            foreach (var velrivikSealKey in seal.Keys)
            {
                // MapSealKey maps a key's Seal navigation through MapSeal again. For the recursion
                // to end, the source keys need that navigation unset or pointing to a seal that
                // does not lead back here.
                sealKeys.Add(MapSealKey(velrivikSealKey));
            }
            jalrotorSeal.Keys = sealKeys;
            jalrotorSeal.EncryptionKeyType = (MtoKeyType?)seal.EncryptionKeyType;

            return jalrotorSeal;
        }

        /// <summary>
        /// Builds one key of a seal together with its holder and release history. The seal and
        /// legitimate navigations are mapped only when present, the legitimate through the
        /// runtime-type dispatch. KeyReleases is enumerated without a null check, so it must be a
        /// list, which may be empty.
        /// </summary>
        private static MtoSealKey MapSealKey(VelrivikSealKey velrivikSealKey)
        {
            var jalrotorSealKey = new MtoSealKey();

            jalrotorSealKey.SyncOperation = MapSyncOperation(velrivikSealKey.SyncOperation);
            jalrotorSealKey.TransactionId = velrivikSealKey.TransactionId;
            jalrotorSealKey.Id = velrivikSealKey.Id;
            jalrotorSealKey.SealId = velrivikSealKey.SealId;
            jalrotorSealKey.Seal = velrivikSealKey.Seal == null ? null : MapSeal(velrivikSealKey.Seal);
            jalrotorSealKey.LegitimateId = velrivikSealKey.LegitimateId;
            jalrotorSealKey.Legitimate = velrivikSealKey.Legitimate == null ? null : MapVelrivikData(velrivikSealKey.Legitimate);
            // The key material is assigned as it arrives; nothing here decrypts or checks it.
            jalrotorSealKey.SealKey = velrivikSealKey.SealKey;
            jalrotorSealKey.Required = velrivikSealKey.Required;
            var keyReleases = new List<MtoSealKeyRelease>();
            foreach (var velrivikKeyRelease in velrivikSealKey.KeyReleases)
            {
                keyReleases.Add(MapKeyRelease(velrivikKeyRelease));
            }
            jalrotorSealKey.KeyReleases = keyReleases;

            return jalrotorSealKey;
        }

        /// <summary>
        /// Builds one release record of a seal key, with request, reaction and break times and
        /// descriptions. The SealKey navigation is mapped in full when set. Release goes through
        /// MapVelrivikData, which itself returns null when given null, and Legitimate is mapped
        /// only when present.
        /// </summary>
        private static MtoSealKeyRelease MapKeyRelease(VelrivikSealKeyRelease velrivikKeyRelease)
        {
            return new MtoSealKeyRelease
            {
                SyncOperation = MapSyncOperation(velrivikKeyRelease.SyncOperation),
                TransactionId = velrivikKeyRelease.TransactionId,
                Id = velrivikKeyRelease.Id,
                SealKeyId = velrivikKeyRelease.SealKeyId,
                SealKey = velrivikKeyRelease.SealKey == null ? null : MapSealKey(velrivikKeyRelease.SealKey),
                ReleaseId = velrivikKeyRelease.ReleaseId,
                Release = velrivikKeyRelease == null ? null : MapVelrivikData(velrivikKeyRelease.Release),
                LegitimateId = velrivikKeyRelease.LegitimateId,
                Legitimate = velrivikKeyRelease.Legitimate == null ? null : MapVelrivikData(velrivikKeyRelease.Legitimate),
                LegitimateSealKey = velrivikKeyRelease.LegitimateSealKey,
                RequestTimeStampUtc = velrivikKeyRelease.RequestTimeStampUtc,
                RequestDescription = velrivikKeyRelease.RequestDescription,
                ReactionTimeStampUtc = velrivikKeyRelease.ReactionTimeStampUtc,
                ReactionDescription = velrivikKeyRelease.ReactionDescription,
                BreakTimeStampUtc = velrivikKeyRelease.BreakTimeStampUtc,
                BreakDescription = velrivikKeyRelease.BreakDescription,
                State = MapSealState(velrivikKeyRelease.State),
            };
        }

        /// <summary>
        /// Translates five release states by name; Release and Released are separate members, and
        /// each maps to its namesake. Any other value throws ArgumentException, and then no
        /// release, key or seal above it is returned.
        /// </summary>
        private static MtoSealState MapSealState(VelrivikSealState state)
        {
            switch (state)
            {
                case VelrivikSealState.Requested:
                    return MtoSealState.Requested;
                case VelrivikSealState.Released:
                    return MtoSealState.Released;
                case VelrivikSealState.Broken:
                    return MtoSealState.Broken;
                case VelrivikSealState.Release:
                    return MtoSealState.Release;
                case VelrivikSealState.Rejected:
                    return MtoSealState.Rejected;
                default:
                    throw new ArgumentException($"Illegal enum value {state}");
            }
        }

        /// <summary>
        /// A plain numeric cast, so a check result of any number passes without an exception.
        /// </summary>
        private static CredentialCheckResult MapCredentialCheckResult(VelrivikCredentialCheckResult result)
        {
            return (CredentialCheckResult)result;
        }
        /// <summary>
        /// Returns null for a null argument before any field is read. Otherwise the check's timing,
        /// error text and result are copied, and the result is converted by a numeric cast.
        /// </summary>
        public static MtoCredentialCheck MapCredentialCheck(VelrivikCredentialCheck credentialCheck)
        {
            if (credentialCheck == null)
            {
                return null;
            }
            var jalrotorCredentialCheck = new MtoCredentialCheck();

            jalrotorCredentialCheck.TimeStampUtc = credentialCheck.TimeStampUtc;
            jalrotorCredentialCheck.SyncOperation = MapSyncOperation(credentialCheck.SyncOperation);
            jalrotorCredentialCheck.TransactionId = credentialCheck.TransactionId;
            jalrotorCredentialCheck.ContainerId = credentialCheck.ContainerId;
            jalrotorCredentialCheck.LastCheckUtc = credentialCheck.LastCheckUtc;
            jalrotorCredentialCheck.LastError = credentialCheck.LastError;
            jalrotorCredentialCheck.LastCheckUtc = credentialCheck.LastCheckUtc;
            jalrotorCredentialCheck.Result = MapCredentialCheckResult(credentialCheck.Result);
            return jalrotorCredentialCheck;
        }

        /// <summary>
        /// Chooses the mapper by the option's runtime type. The first matching test returns, so the
        /// order of the tests decides which mapper a type matching several of them gets. A type
        /// that matches no test throws NotSupportedException naming that type. A null option
        /// matches no test, and the GetType call in the final throw then raises
        /// NullReferenceException.
        /// </summary>
        public static JalrotorOption MapJalrotorOption(VelrivikOption option)
        {
            if (option is VelrivikOptionSigned velrivikOptionSigned)
            {
                // Signed is tested before String, so if VelrivikOptionSigned derives from
                // VelrivikOptionString, a signed option keeps its Signature rather than going to
                // MapOptionString.
                return MapOptionSigned(velrivikOptionSigned);
            }
            else if (option is VelrivikOptionString velrivikOptionString)
            {
                return MapOptionString(velrivikOptionString);
            }
            else if (option is VelrivikOptionPassword velrivikOptionPassword)
            {
                return MapOptionPassword(velrivikOptionPassword);
            }
            else if (option is VelrivikOptionIntegerExt velrivikOptionIntegerExt)
            {
                // VelrivikOptionIntegerExt is tested before VelrivikOptionInteger, so if it derives from it,
                // it keeps its min and max values instead of being mapped as a plain integer
                // option.
                return MapOptionIntegerExt(velrivikOptionIntegerExt);
            }
            else if (option is VelrivikOptionInteger velrivikOptionInteger)
            {
                return MapOptionInteger(velrivikOptionInteger);
            }
            else if (option is VelrivikOptionDoubleExt velrivikOptionDoubleExt)
            {
                // VelrivikOptionDoubleExt is tested before VelrivikOptionDouble for the same reason: the
                // earlier match wins.
                return MapOptionDoubleExt(velrivikOptionDoubleExt);
            }
            else if (option is VelrivikOptionDouble velrivikOptionDouble)
            {
                return MapOptionDouble(velrivikOptionDouble);
            }
            else if (option is VelrivikOptionDateTime velrivikOptionDateTime)
            {
                return MapOptionDateTime(velrivikOptionDateTime);
            }
            else if (option is VelrivikOptionList velrivikOptionList)
            {
                return MapOptionList(velrivikOptionList);
            }
            else if (option is VelrivikOptionFile velrivikOptionFile)
            {
                return MapOptionFile(velrivikOptionFile);
            }
            else if (option is VelrivikOptionFolder velrivikOptionFolder)
            {
                return MapOptionFolder(velrivikOptionFolder);
            }
            else if (option is VelrivikOptionTime velrivikOptionTime)
            {
                return MapOptionTime(velrivikOptionTime);
            }
            else if (option is VelrivikOptionGlobalEncrypted velrivikOptionGlobalEncrypted)
            {
                return MapOptionGlobalEncrypted(velrivikOptionGlobalEncrypted);
            }
            else if (option is VelrivikOptionBoolean velrivikOptionBoolean)
            {
                return MapOptionBoolean(velrivikOptionBoolean);
            }

            throw new NotSupportedException("VelrivikApiEntityMapper - MapJalrotorOption - unknown type: " + option.GetType());
        }

        /// <summary>
        /// A plain numeric cast between the two group enums, with no check against named members.
        /// </summary>
        private static MtoOptionGroup MapOptionGroup(VelrivikOptionGroup group)
        {
            return (MtoOptionGroup)group;
        }

        /// <summary>
        /// Creates the concrete option through the new() constraint and fills the fields every
        /// option has, so each typed mapper only adds its value fields. Data is set to null
        /// explicitly: only DataId and ParentDataId keep the link to the owning data, and no
        /// navigation object is built.
        /// </summary>
        private static T MapOptionBase<T>(VelrivikOption option) where T : JalrotorOption, new()
        {
            T result = new T();
            result.Id = option.Id;
            result.Category = option.Category;
            result.Data = null;
            result.DataId = option.DataId;
            result.Group = MapOptionGroup(option.Group);
            result.Name = option.Name;
            result.ParentDataId = option.ParentDataId;
            result.SyncOperation = MapSyncOperation(option.SyncOperation);
            result.TransactionId = option.TransactionId;
            result.TimeStampUtc = option.TimeStampUtc;

            return result;
        }

        /// <summary>
        /// Each typed option mapper follows the same shape: MapOptionBase creates the instance of
        /// the target type and sets the common fields, and the typed value is assigned afterwards.
        /// </summary>
        private static JalrotorOptionString MapOptionString(VelrivikOptionString option)
        {
            var result = MapOptionBase<JalrotorOptionString>(option);
            result.ValueString = option.ValueString;
            return result;
        }
        private static JalrotorOptionPassword MapOptionPassword(VelrivikOptionPassword option)
        {
            var result = MapOptionBase<JalrotorOptionPassword>(option);
            // The password stays in its encrypted form; nothing here decrypts it.
            result.EncryptedPassword = option.EncryptedPassword;
            return result;
        }
        private static JalrotorOptionInteger MapOptionInteger(VelrivikOptionInteger option)
        {
            var result = MapOptionBase<JalrotorOptionInteger>(option);
            result.ValueInteger = option.ValueInteger;
            return result;
        }

        private static JalrotorOptionDouble MapOptionDouble(VelrivikOptionDouble option)
        {
            var result = MapOptionBase<JalrotorOptionDouble>(option);
            result.ValueDouble = option.ValueDouble;
            return result;
        }
        private static JalrotorOptionDateTime MapOptionDateTime(VelrivikOptionDateTime option)
        {
            var result = MapOptionBase<JalrotorOptionDateTime>(option);
            // The date value is assigned directly, without any time zone conversion.
            result.ValueDateTimeUtc = option.ValueDateTimeUtc;
            return result;
        }

        private static JalrotorOptionBoolean MapOptionBoolean(VelrivikOptionBoolean option)
        {
            var result = MapOptionBase<JalrotorOptionBoolean>(option);
            result.ValueBoolean = option.ValueBoolean;
            return result;
        }

        private static JalrotorOptionList MapOptionList(VelrivikOptionList option)
        {
            var result = MapOptionBase<JalrotorOptionList>(option);
            // Items and ValueSelectedItem are assigned separately, and the selected item is not
            // checked against the list.
            result.Items = option.Items;
            result.ValueSelectedItem = option.ValueSelectedItem;
            return result;
        }

        private static JalrotorOptionFile MapOptionFile(VelrivikOptionFile option)
        {
            var result = MapOptionBase<JalrotorOptionFile>(option);
            result.ValueFilePath = option.ValueFilePath;
            return result;
        }

        private static JalrotorOptionFolder MapOptionFolder(VelrivikOptionFolder option)
        {
            var result = MapOptionBase<JalrotorOptionFolder>(option);
            result.ValueFolderPath = option.ValueFolderPath;
            return result;
        }

        private static JalrotorOptionTime MapOptionTime(VelrivikOptionTime option)
        {
            var result = MapOptionBase<JalrotorOptionTime>(option);
            result.ValueTime = option.ValueTime;
            return result;
        }

        private static JalrotorOptionIntegerExt MapOptionIntegerExt(VelrivikOptionIntegerExt option)
        {
            // The bounds are set along with the value, and nothing checks that ValueInteger lies
            // between ValueMinInteger and ValueMaxInteger. For example, min 1, max 10 and value 20
            // all arrive unchanged.
            var result = MapOptionBase<JalrotorOptionIntegerExt>(option);
            result.ValueMaxInteger = option.ValueMaxInteger;
            result.ValueMinInteger = option.ValueMinInteger;
            result.ValueInteger = option.ValueInteger;
            return result;
        }

        private static JalrotorOptionDoubleExt MapOptionDoubleExt(VelrivikOptionDoubleExt option)
        {
            // The double value and its two bounds are assigned without a range check, the same as
            // for the integer variant.
            var result = MapOptionBase<JalrotorOptionDoubleExt>(option);
            result.ValueDouble = option.ValueDouble;
            result.ValueDoubleMax = option.ValueDoubleMax;
            result.ValueDoubleMin = option.ValueDoubleMin;
            return result;
        }

        private static JalrotorOptionGlobalEncrypted MapOptionGlobalEncrypted(VelrivikOptionGlobalEncrypted option)
        {
            var result = MapOptionBase<JalrotorOptionGlobalEncrypted>(option);
            // ValueEncrypted is assigned in its encrypted form; no key is applied here.
            result.ValueEncrypted = option.ValueEncrypted;
            return result;
        }
        private static JalrotorOptionSigned MapOptionSigned(VelrivikOptionSigned option)
        {
            var result = MapOptionBase<JalrotorOptionSigned>(option);
            // ValueString and Signature are carried over together, and the signature is not
            // verified here.
            result.ValueString = option.ValueString;
            result.Signature = option.Signature;
            return result;
        }
    }
}
