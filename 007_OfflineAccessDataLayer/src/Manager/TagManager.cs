/*
 * Manages tags and the links between tags and data records. Tags are read and created or updated
 * through DataRepository, and the user's right options decide whether a tag may be created or
 * changed. Links are added or removed only after RightManager checks rights on the data record
 * and, if given, on the organisation unit. SetDataTags ties these together: it compares the wanted
 * links with the stored ones, creates missing tags and links, deletes surplus links and refreshes
 * changed tags.
 */
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.UserContext;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using VelrivikApi;
using System;
using System.Collections.Generic;
using System.Linq;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Repository and user context come from BaseManager; DataManager, OptionManager and
    /// RightManager are taken from it and disposed after each use.
    /// </summary>
    public class TagManager : BaseManager, IDisposable
    {
        public TagManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        { }

        /// <summary>
        /// Uses GetFirstOrDefault, so an unknown id gives null and a duplicate id does not throw,
        /// unlike GetMtoTag.
        /// </summary>
        public MtoTag GetTag(Guid id)
        {
            return DataRepository.GetFirstOrDefault<MtoTag>(x => x.Id == id);
        }

        /// <summary>
        /// Builds the query from the filter without any rights check, then narrows it to non-system
        /// tags.
        /// </summary>
        public IList<MtoTag> GetTagList(ListFilter filter)
        {
            using (var dataManager = DataManager)
            {
                var expr = dataManager.GetListExpressionWithoutRights<MtoTag>(filter);
                // Expand (LinqKit) inlines the combined predicate so Entity Framework can
                // translate it to SQL.
                expr = expr.And(x => x.SystemTag == false).Expand();

                // Loads ParentDataBindings and DataTags eagerly with each tag.
                return DataRepository.Get(
                    expr,
                    NavigationProperties<MtoTag>
                        .With(x => x.ParentDataBindings)
                        .And(x => x.DataTags));
            }
        }

        /// <summary>
        /// A Guid.Empty id skips the database lookup and returns null.
        /// </summary>
        public MtoTag GetMtoTag(Guid tagId)
        {
            MtoTag tag = null;
            if (tagId != Guid.Empty)
            {
                tag = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Id == tagId);
            }
            return tag;
        }

        /// <summary>
        /// Delegates to SetDataTags with the data record's id and discards the refreshed list it
        /// returns.
        /// </summary>
        internal void SynchronizeDataTags(List<JalrotorDataTag> dataTags, MtoData data)
        {
            SetDataTags(dataTags, data.Id);
        }

        /// <summary>
        /// Check if existing tag is same and return it or create new and return it.
        /// </summary>
        /// <param name="name">Name of tag</param>
        /// <param name="description">Description of tag</param>
        /// <param name="systemTag">Is system tag</param>
        /// <param name="color">Color of tag</param>
        /// <returns>the added tag or if there is one with the same name the exists tag.</returns>
        public MtoTag AddTagIfNotExists(string name, string description, bool systemTag, int? color)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("AddOrUpdateTag: Empty names are not allowed.");
            }

            if (name.Length > 255)
            {
                throw new ArgumentOutOfRangeException("AddOrUpdateTag: The name must not exceed the maximum length of 255 chars.");
            }

            // A tag is matched on both name and SystemTag, so one name can exist once as a system
            // tag and once as a user tag.
            var mtoTag = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Name == name && t.SystemTag == systemTag);
            if (mtoTag != null)
            {
                // An existing tag is returned unchanged, even if the description or colour passed
                // in differ.
                return mtoTag;
            }
            else
            {
                using (var om = OptionManager)
                {
                    // Creating a tag requires the user option UserRightOptionCanAddTag; a user
                    // without that option is treated as not having it.
                    if (!om.GetUserOptionBool("UserRightOptionCanAddTag", false))
                    {
                        // can not add tags, plausibility error
                        throw new MtoExceptionPlausibility(
                            "AddOrUpdateTag: No add right",
                            VelrivikApiExceptionCode.MtoMissingCanAddTagRight);
                    }
                }

                using (var dm = DataManager)
                {
                    mtoTag = dm.PrepareForAdd<MtoTag>(UserContext.UserId);
                    mtoTag.EntityState = MtoEntityState.Added;
                    mtoTag.Name = name;
                    mtoTag.Description = description;
                    mtoTag.SystemTag = systemTag;
                    mtoTag.DataStates = DataStates.StateActive;
                    mtoTag.ChangedOrganisationUnitId = UserContext.UserId;

                    // A null colour leaves whatever value PrepareForAdd set.
                    if (color != null)
                    {
                        mtoTag.Color = color.GetValueOrDefault();
                    }
                }

                if (mtoTag.EntityState == MtoEntityState.Added)
                {
                    DataRepository.Add(mtoTag);
                }
                else
                {
                    DataRepository.Update(mtoTag);
                }

                return mtoTag;
            }
        }

        /// <summary>
        /// Add a tag to the database, or if already exist, update it
        /// </summary>
        /// <param name="name">Name of tag</param>
        /// <param name="color">Color of tag</param>
        /// <returns>the added / existing tag</returns>
        public MtoTag AddOrUpdateTag(string name, string description, bool systemTag, int? color, bool checkUserRightOptionManageTags = true)
        {
            // Unlike AddTagIfNotExists, an existing tag found by name and SystemTag is overwritten
            // with the new description and colour.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("AddOrUpdateTag: Empty names are not allowed.");
            }

            if (name.Length > 255)
            {
                throw new ArgumentOutOfRangeException("AddOrUpdateTag: The name must not exceed the maximum length of 255 chars.");
            }

            var mtoTag = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Name == name && t.SystemTag == systemTag);
            if (mtoTag == null)
            {
                using (var om = OptionManager)
                {
                    if (!om.GetUserOptionBool("UserRightOptionCanAddTag", false))
                    {
                        // can not add tags, plausibility error
                        throw new MtoExceptionPlausibility(
                            "AddOrUpdateTag: No add right",
                            VelrivikApiExceptionCode.MtoMissingCanAddTagRight);
                    }
                }

                using (var dm = DataManager)
                {
                    mtoTag = dm.PrepareForAdd<MtoTag>(UserContext.UserId);
                    mtoTag.EntityState = MtoEntityState.Added;
                }
            }
            else
            {
                // Callers such as internal synchronisation can pass false to skip the manage right
                // check; creating a tag always checks the add right.
                if (checkUserRightOptionManageTags)
                {
                    using (var om = OptionManager)
                    {
                        if (!om.GetUserOptionBool("UserRightOptionManageTags", false))
                        {
                            throw new MtoExceptionPlausibility(
                                "AddOrUpdateTag: No manage right",
                                VelrivikApiExceptionCode.MtoMissingCanAddTagRight);
                        }
                    }
                }

                // Marking the tag Modified sends it to Update below instead of Add.
                mtoTag.EntityState = MtoEntityState.Modified;
            }

            mtoTag.Name = name;
            mtoTag.Description = description;
            mtoTag.SystemTag = systemTag;
            // Resets the state to active, so saving a tag that has been deactivated makes it
            // active again.
            mtoTag.DataStates = DataStates.StateActive;
            mtoTag.ChangedOrganisationUnitId = UserContext.UserId;

            // A null colour keeps the stored colour of an existing tag.
            if (color != null)
            {
                mtoTag.Color = color.GetValueOrDefault();
            }

            if (mtoTag.EntityState == MtoEntityState.Added)
            {
                DataRepository.Add(mtoTag);
            }
            else
            {
                DataRepository.Update(mtoTag);
            }

            return mtoTag;
        }

        public void AddDataTag(Guid tagId, Guid dataId, Guid? organisationUnitId)
        {
            //Verify
            using (var rm = RightManager)
            {
                // A link to an organisation unit needs read-write on the data record plus write on
                // the unit; a link without a unit needs owner rights on the data record.
                rm.VerifyObjectRight(dataId,
                    organisationUnitId != null ? Rights.RightReadWrite : Rights.RightOwner);

                if (organisationUnitId != null)
                {
                    rm.VerifyObjectRight((Guid)organisationUnitId, Rights.RightWrite);
                }
            }

            //Check if dataTag exists
            var existing =
                DataRepository.GetSingleOrDefault<JalrotorDataTag>(
                    d =>
                        d.TagId == tagId && d.DataId == dataId &&
                        d.OrganisationUnitId == organisationUnitId);
            // The triple of tag, data and organisation unit identifies a link, so repeating a call
            // adds nothing.
            if (existing != null)
            {
                return;
            }

            existing = new JalrotorDataTag
            {
                Id = Guid.NewGuid(),
                TagId = tagId,
                DataId = dataId,
                OrganisationUnitId = organisationUnitId,
                EntityState = MtoEntityState.Added,
            };

            DataRepository.Add(existing);
        }

        /// <summary>
        /// Returns null without changes when the list is null, the data id is Guid.Empty or there
        /// is no current user.
        /// </summary>
        public List<JalrotorDataTag> SetDataTags(List<JalrotorDataTag> dataTags, Guid dataId)
        {
            if (dataTags == null || dataId == Guid.Empty || UserContext.User == null)
            {
                return null;
            }

            // The favourite system tag is left out of the stored set, so this sync never deletes a
            // favourite link.
            var sysTagFavorite =
                DataRepository.GetSingleOrDefault<MtoTag>(t => t.Name == "SysTagFavorite");
            var sysTagFavoriteId = sysTagFavorite?.Id ?? Guid.Empty;

            var currentDataTags = DataRepository.Get<JalrotorDataTag>(d =>
                d.DataId == dataId && d.TagId != sysTagFavoriteId);

            // Links are compared by TagId only. For stored tags {A, B} and wanted tags {B, C}: C
            // is added, A is removed and B is kept.
            var dataTagsAdd =
                dataTags.Where(
                    d => currentDataTags.All(d2 => d2.TagId != d.TagId));

            var dataTagsDel =
                currentDataTags.Where(
                    d => dataTags.All(d2 => d2.TagId != d.TagId));

            // Because items in the delete set are never among the wanted tags, the kept set is the
            // wanted entries whose TagId is already stored.
            var dataTagsKeep = dataTags.Where(t =>
                dataTagsAdd.All(dt => dt.TagId != t.TagId) && dataTagsDel.All(dt => dt.TagId != t.TagId));

            foreach (var dataTag in dataTagsAdd)
            {
                MtoTag tag = null;
                // A wanted entry that carries tag details can create its tag by name; an entry
                // with only a TagId is linked only if that tag exists, and otherwise it is
                // skipped.
                if (dataTag.Tag != null)
                {
                    //Will create tag if not exists
                    tag = AddTagIfNotExists(dataTag.Tag.Name, dataTag.Tag.Description, dataTag.Tag.SystemTag, dataTag.Tag.Color);
                }
                else
                {
                    tag = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Id == dataTag.TagId);
                }

                if (tag != null)
                {
                    AddDataTag(tag.Id, dataId, dataTag.OrganisationUnitId);
                }
            }

            foreach (var dataTag in dataTagsDel)
            {
                // Each removal checks rights again and does nothing if the link is already gone.
                RemoveDataTag(dataTag.TagId, dataId, dataTag.OrganisationUnitId);
            }

            foreach (var dataTag in dataTagsKeep)
            {
                // A kept tag is only saved when it reports a change; AddTagIfNotExists returns an
                // existing tag with the same name without altering it.
                if (dataTag?.Tag != null && dataTag.Tag.HasChanged)
                {
                    //Ensure the tag exists if anything has changed.
                    AddTagIfNotExists(dataTag.Tag.Name, dataTag.Tag.Description, dataTag.Tag.SystemTag, dataTag.Tag.Color);
                }

            }

            // Reads the links back after all changes, again leaving out the favourite tag.
            return DataRepository.Get<JalrotorDataTag>(d =>
                d.DataId == dataId && d.TagId != sysTagFavoriteId
            ).ToList();
        }

        /// <summary>
        /// Uses the same rights rules as AddDataTag; a missing link is ignored, not reported.
        /// </summary>
        public void RemoveDataTag(Guid tagId, Guid dataId, Guid? organisationUnitId)
        {
            //Verify
            using (var rm = RightManager)
            {
                rm.VerifyObjectRight(dataId,
                    organisationUnitId != null ? Rights.RightReadWrite : Rights.RightOwner);

                if (organisationUnitId != null)
                {
                    rm.VerifyObjectRight((Guid)organisationUnitId, Rights.RightWrite);
                }
            }

            //Check if dataTag exists
            var existing =
                DataRepository.GetSingleOrDefault<JalrotorDataTag>(d =>
                    d.TagId == tagId && d.DataId == dataId && d.OrganisationUnitId == organisationUnitId);
            if (existing == null)
            {
                return;
            }

            DataRepository.Delete(new List<JalrotorDataTag> { existing });
        }
    }
}
