using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Handler;
using OfflineAccessDataLayer.UserContext;
using AppUtils.Extensions;
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Manages all mto data.
    /// </summary>
    public class DataManager : BaseManager
    {
        public DataManager(Repository repository, UserContext.UserContext userContext) : base(repository, userContext)
        {
        }

        /// <summary>
        /// Updates an existing data bearing object with a new vale.
        /// </summary>
        /// <typeparam name="T">The exact type of the data based object to save.</typeparam>
        /// <param name="data">The data base object to be saved.</param>
        /// <param name="checkRight">if set to <c>true</c> perform check on right for creator organisation unit.</param>
        /// <param name="resetTimeStamp">if set to <c>true</c> the time stamp will be updated.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// UpdateData: data is null
        /// or
        /// UpdateData: DeviceOwningUser.OrganisationUnit is null but a value was expected
        /// </exception>
        public bool UpdateData<T>(T data, bool update_local, bool checkRight = true, bool generateHistory = true, bool resetTimeStamp = true) where T : MtoData
        {
            if (data == null)
            {
                throw new ArgumentNullException("UpdateData: data is null.");
            }

            if (UserContext.UserId == Guid.Empty)
            {
                throw new ArgumentNullException(
                    "UpdateData: DeviceOwningUser.OrganisationUnit is null but a value was expected.");
            }

            // tag
            using (var tagManager = TagManager)
            {
                // Tags are synchronised before the change check, so they are written even when the
                // method later returns false.
                tagManager.SynchronizeDataTags(data.DataTags, data);
                // Tags are cleared after syncing so that Compare and Update below run without the
                // tag collection.
                data.DataTags = null;
            }

            var local = DataRepository.GetSingleOrDefault<T>(d => d.Id == data.Id);

            // nothing stored or nothing changed, no update needed
            if (local == null || local.Compare(data))
            {
                // Returns false when the record is not stored locally. Nothing is created in that
                // case.
                return false;
            }

            // if check right is needed
            if (checkRight)
            {
                using (var rightManager = RightManager)
                {
                    // The right is checked only after a change is detected, so unchanged data
                    // returns false without a right check.
                    rightManager.VerifyObjectRight(data.Id, Rights.RightWrite);
                }
            }

            // reset time stamp is needed
            if (resetTimeStamp)
            {
                // When resetTimeStamp is false, the caller's TimeStampUtc is kept as is.
                data.TimeStampUtc = DateTime.UtcNow;
            }

            data.ChangedOrganisationUnitId = UserContext.UserId;
            // Marks the record as Modified before it is handed to the repository.
            data.EntityState = MtoEntityState.Modified;

            DataRepository.Update(data);

            return true;
        }

        /// <summary>
        /// Deletes the specified mto data.
        /// </summary>
        /// <typeparam name="T">The type of the data based object.</typeparam>
        /// <param name="data">The base data to be deleted.</param>
        /// <param name="checkRights">if set to <c>true</c> verify Right delete for current user.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// DeleteData: data is null but nonnull value is necessary
        /// or
        /// DeleteData: DeviceOwningUser is null
        /// </exception>
        /// <exception cref="MtoSecurityDataAccessDenied">
        /// No delete right on object.
        /// </exception>
        public bool DeleteData<T>(T data, bool checkRights = true, bool resetTimeStamp = true) where T : MtoData
        {
            if (data == null)
            {
                throw new ArgumentNullException("DeleteData: data is null but nonnull value is necessary.");
            }

            if (UserContext.UserId == Guid.Empty)
            {
                throw new ArgumentNullException("DeleteData: DeviceOwningUser is null");
            }

            if (checkRights)
            {
                using (var rightManager = RightManager)
                {
                    // This check runs before any rights or bindings are removed.
                    rightManager.VerifyObjectRight(data.Id, Rights.RightDelete);
                }
            }

            data.DataTags = null;

            // Rights and bindings of the record are removed before the record itself is marked
            // deleted.
            using (var rightManager = RightManager)
            {
                var rightsOfData = rightManager.GetAllRightsWithDataId(data.Id);

                DataRepository.Delete(rightsOfData);
            }

            using (var bindingManager = BindingManager)
            {
                var bindingsOfData = bindingManager.GetAllBindingsWithDataId(data.Id);

                DataRepository.Delete(bindingsOfData);
            }

            data.ChangedOrganisationUnitId = UserContext.UserId;
            // The record is not removed by this assignment. The deleted state and the Modified
            // entity state are set before the record is passed to Delete.
            data.DataStates = DataStates.StateDeleted;
            data.EntityState = MtoEntityState.Modified;

            DataRepository.Delete(new List<T> { data });

            using (var tagManager = TagManager)
            {
                var dataTags = DataRepository.Get<JalrotorDataTag>(dataTag => dataTag.DataId == data.Id);
                foreach(var dataTag in dataTags)
                {
                    tagManager.RemoveDataTag(dataTag.TagId, data.Id, dataTag.OrganisationUnitId);
                }
            }
            return true;
        }

        /// <summary>
        /// Prepares for add.
        /// </summary>
        /// <typeparam name="T">Any data that inherits from MtoData to be created.</typeparam>
        /// <param name="creatorOrganisationUnitId">The creator organisation unit id.</param>
        public T PrepareForAdd<T>(Guid? creatorOrganisationUnitId) where T : MtoData
        {
            // T needs a public parameterless constructor, otherwise Activator throws.
            var data = (T)Activator.CreateInstance(typeof(T));

            data.Id = Guid.NewGuid();
            data.ChangedOrganisationUnitId = creatorOrganisationUnitId;
            data.TimeStampUtc = DateTime.UtcNow;
            data.EntityState = MtoEntityState.Added;
            data.DataStates = DataStates.StateActive;

            // The new object is only prepared here. The shown code does not store it.
            return data;
        }

        /// <summary>
        /// Gets the list expression.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter to apply</param>
        /// <returns></returns>
        public Expression<Func<T, bool>> GetListExpression<T>(ListFilter filter) where T : MtoData
        {
            // Start with where statement     
            Expression<Func<T, bool>> predicate = PredicateBuilder.True<T>();

            // Roles are passed as null here.
            predicate = ApplyListExpressionWithoutRights(filter, predicate, null);
            return predicate;
        }

        /// <summary>
        /// Antwendung des List Filters ohne zusätzliche Rechte Verifizierung (für Auswertungen in die Vergangenheit).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter to apply</param>
        /// <param name="predicate">The predicate.</param>
        /// <param name="roles">The roles to filter rights for.</param>
        /// <returns></returns>
        private Expression<Func<T, bool>> ApplyListExpressionWithoutRights<T>(ListFilter filter, Expression<Func<T, bool>> predicate, List<Guid> roles) where T : MtoData
        {
            if (filter == null)
            {
                // With no filter, only active records match.
                predicate = predicate.And(d => d.DataStates == DataStates.StateActive);

                return predicate.Expand();
            }

            if (filter.TimeStampUtcFrom.HasValue)
            {
                // The lambda captures the filter object, so its values are read when the
                // expression is evaluated, not when it is built.
                predicate = predicate.And(t => t.TimeStampUtc >= filter.TimeStampUtcFrom);
            }

            // if timestamp range set
            if (filter.TimeStampUtcTo.HasValue)
            {
                predicate = predicate.And(t => t.TimeStampUtc <= filter.TimeStampUtcTo);
            }

            if (filter.ValidTimeStampUtcFrom.HasValue)
            {
                predicate = predicate.And(t => t.ValidTimeStampUtc >= filter.ValidTimeStampUtcFrom.Value);
            }

            if (filter.ValidTimeStampUtcTo.HasValue)
            {
                predicate = predicate.And(t => t.ValidTimeStampUtc <= filter.ValidTimeStampUtcTo.Value);
            }

            // Each handler may AND further conditions onto predicate through the ref parameter.
            ListFilterHandler.FillGroupRightExpression(filter, UserContext, Repository, ref predicate);
            ListFilterHandler.FillBindingExpression(filter, ref predicate);
            // This receives the roles argument, which is null when called from GetListExpression
            // and the current user's role ids when called from GetListExpressionWithoutRights.
            ListFilterHandler.FillGroupOrganisationUnitExpression(filter, roles, UserContext, Repository, ref predicate);
            ListFilterHandler.FillGroupTagExpression(filter, UserContext, Repository, ref predicate);
            ListFilterHandler.FillGroupFavouriteExpression(filter, UserContext.UserId, ref predicate, Repository);
            ListFilterHandler.FillGroupDeactivatedExpression(filter, ref predicate);
            ListFilterHandler.FillGroupLogbookExpression(filter, ref predicate);
            ListFilterHandler.FillGroupSealExpression(filter, ref predicate);
            ListFilterHandler.FillApplicationTypeExpression(filter, ref predicate);
            ListFilterHandler.FillGroupHasTagExpression(filter, ref predicate);
            ListFilterHandler.FillGroupHasLockExpression(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceTypeExpression(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceResetImportance(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceTransferedToContainer(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceTransferedToPasswordReset(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceResetable(filter, ref predicate);
            ListFilterHandler.FillGroupAccountSourceTask(filter, ref predicate);
            ListFilterHandler.FillGroupIds(filter, ref predicate);
            ListFilterHandler.FillOrganisationUnitType(filter, ref predicate);
            ListFilterHandler.FillValidStateExpression(filter, Repository, ref predicate);

            // for reports only
            if(filter.DataId.HasValue)
            {
                // DataId narrows the result to a single record.
                predicate = predicate.And(d => d.Id == filter.DataId);
            }

            // normal list filter
            if (filter.ExcludeDataState != DataStates.StateNone)
            {
                predicate = predicate.And(d => d.DataStates != filter.ExcludeDataState);
            }

            // every data specialisation needs to care about the state.
            // only clear entities will be transfered, and this for every filter..
            if (filter.DataStates != DataStates.StateNone || filter.ExcludeDataState == DataStates.StateNone)
            {
                if (filter.DataStates == DataStates.StateNone)
                {
                    // This writes StateActive back into the caller's filter object, so a later
                    // call with the same filter sees StateActive as an explicit state.
                    filter.DataStates = DataStates.StateActive;
                }

                predicate = predicate.And(d => d.DataStates == filter.DataStates);                
            }

            return predicate;
        }

        /// <summary>
        /// Pre evaluates all rights for a list filter individually per data object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="requiredRights">The required rights.</param>
        public Expression<Func<T, bool>> GetRightExpression<T>(Rights requiredRights, out List<Guid> roles) where T : MtoData
        {
            if (UserContext.UserId == Guid.Empty)
            {
                throw new MtoException("GetRightExpression: No Current OrganisationUnit.");
            }

            roles = RoleManager.GetCurrentUserRoles().Select(r => r.Id).ToList();
            // This is a separate copy of the role ids for the closure, so changes the caller makes
            // to the returned roles list do not change the built expression.
            var roleIds = roles.ToList(); 

            var parameter = Expression.Parameter(typeof(T), "d");

            // Finds the generic Enumerable.Any overload that takes a source and a predicate, then
            // closes it over MtoDataRight. Single throws unless exactly one method matches.
            var method = typeof(Enumerable).GetMethods().Single(m => m.Name == "Any" &&
                                                                      m.IsGenericMethodDefinition &&
                                                                      m.IsStatic &&
                                                                      m.GetGenericArguments().Length == 1 &&
                                                                      m.GetParameters().Length == 2 &&
                                                                      m.ReturnType == typeof(bool) &&
                                                                      m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[]
                                                                      {
                                                                          typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                                                          typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))
                                                                      })).MakeGenericMethod(typeof(MtoDataRight));

            var expr = Expression.Call(
                instance: null,    // because extension method so object instance
                                   // expressed as first parameter in following args list
                method: method,
                arguments: new Expression[]
                {
                    Expression.Property(parameter, "DataRights"), // this argument is itsef Expression so have to combine               
                    (Expression<Func<MtoDataRight, bool>>)(r => (r.Rights & requiredRights) == requiredRights
                        && (r.ValidFromUtc == null || r.ValidFromUtc <= DateTime.UtcNow)
                        && (r.ValidToUtc == null || r.ValidToUtc >= DateTime.UtcNow)
                        && (r.LegitimateId == Guid.Empty || r.LegitimateId == UserContext.UserId || roleIds.Contains(r.LegitimateId))) // this argument is a lamda expression which also needs parameter
                }
            );

            // The result has the form d => d.DataRights.Any(r => ...). A record passes if at least
            // one of its rights holds all requiredRights bits, is inside its validity window, and
            // is granted to the current user or one of the user's roles.
            var expr2 = Expression.Lambda<Func<T, bool>>(expr, parameter);

            return expr2;
        }

        /// <summary>
        /// Gets the data list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="filterType">Type of the filter.</param>
        /// <param name="typeSpecificFilterExpression">The type specific filter expression.</param>
        /// <param name="navigationProperties">The navigation properties.</param>
        /// <returns></returns>
        public IList<T> GetDataList<T>(ListFilter filter, FilterOptionName filterType, Expression<Func<T, bool>> typeSpecificFilterExpression, params Expression<Func<T, object>>[] navigationProperties) where T : MtoData
        {
            return GetDataListWithOptionalRights(filter, filterType, true, typeSpecificFilterExpression, navigationProperties);
        }

        /// <summary>
        /// Gets the root data.
        /// </summary>
        /// <typeparam name="T">Get root data</typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="typeSpecificFilterExpression">The type specific filter expression.</param>
        /// <returns></returns>
        public IList<T> GetRootData<T>(ListFilter filter, Expression<Func<T, bool>> typeSpecificFilterExpression) where T : MtoData
        {
            var predicate = GetListExpression<T>(filter);
            // Top-level records are those with no parent bindings.
            predicate = predicate.And(i => i.ParentDataBindings.Count == 0);

            if (typeSpecificFilterExpression != null) predicate = predicate.And(typeSpecificFilterExpression);

            // Paging applies only when both a page size and an order column are given; otherwise
            // the full filtered list is returned. The skip count is Page times PageSize, so Page 2
            // with PageSize 25 skips 50 rows, which makes Page zero-based.
            if (filter.PageSize > 0 && !string.IsNullOrEmpty(filter.PageOrder))
            {
                // Expand inlines LinqKit's combined sub-expressions so that Entity Framework Core
                // can translate the predicate.
                return DataRepository.GetPagedList(predicate.Expand(), filter.Page * filter.PageSize, filter.PageSize, filter.PageOrder,
                    filter.PageOrderAsc);
            }

            return DataRepository.GetList(predicate.Expand());
        }

        /// <summary>
        /// Gets the data list; with checkRights only the records the current user may read.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="filterType">Type of the filter.</param>
        /// <param name="checkRights">if set to <c>true</c> [check rights].</param>
        /// <param name="typeSpecificFilterExpression">The type specific filter expression.</param>
        /// <param name="navigationProperties">The navigation properties.</param>
        /// <returns></returns>
        public IList<T> GetDataListWithOptionalRights<T>(ListFilter filter, FilterOptionName filterType, bool checkRights, Expression<Func<T, bool>> typeSpecificFilterExpression, params Expression<Func<T, object>>[] navigationProperties) where T : MtoData
        {
            // DataTags are always included because the favourite marking below reads them.
            var favNavigation = new Expression<Func<T, object>>[]
            {
                d => d.DataTags
            };

            var navigationPlusTags = favNavigation.Concat(navigationProperties).ToArray();


            var predicate = GetListExpression<T>(filter);
            var predicateExpression = checkRights ? predicate.And(GetRightExpression<T>(Rights.RightRead, out _)).Expand() : GetListExpressionWithoutRights<T>(filter);

            // The type-specific condition is ANDed on and expanded again for translation.
            if (typeSpecificFilterExpression != null) predicateExpression = PredicateBuilder.And(predicateExpression, typeSpecificFilterExpression).Expand();

            IList<T> result;

            if (filter.PageSize > 0 && !string.IsNullOrEmpty(filter.PageOrder))
            {
                result = DataRepository.GetPagedList(predicateExpression, filter.Page * filter.PageSize, filter.PageSize,
                    filter.PageOrder, filter.PageOrderAsc, navigationPlusTags);
            }
            else
            {
                // Without paging, filter.First is passed to GetList along with the navigation
                // includes.
                result = DataRepository.GetList(predicateExpression, filter.First, navigationPlusTags);
            }

            // no fav only fav tag 
            if (!result.Any())
            {
                return result;
            }

            // The favourite tag is looked up by name. If it does not exist, records are returned
            // with IsFavorite unchanged and their tags untouched.
            var sysTagFavorite = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Name == "SysTagFavorite");
            if (sysTagFavorite == null) return result;

            foreach (var data in result)
            {
                // tag is favorite if exists a dataTag for the desiered tagIds
                var designedFavTags = data.DataTags.Where(dt => dt.TagId == sysTagFavorite.Id).ToList();
                foreach (var designedFavTag in designedFavTags)
                {
                    // Only the current user's favourite tag marks a record. Favourite tags of
                    // other organisation units do not.
                    if (designedFavTag.OrganisationUnitId == UserContext.UserId)
                    {
                        data.IsFavorite = true;
                    }
                }                

                // Every favourite tag, including those of other units, is removed from the
                // returned DataTags. Favourites are therefore reported through IsFavorite only.
                var deletableTags = designedFavTags.Select(f => f.Id).ToList();

                foreach(var deleteId in deletableTags)
                {
                    var dataTag = data.DataTags.FirstOrDefault(t => t.Id == deleteId);

                    if (dataTag != null)
                    {
                        data.DataTags.Remove(dataTag);
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Gets the expression for specified data type and the current organisation unit.
        /// </summary>
        /// <param name="filter">The list view filter to apply.</param>      
        /// <returns></returns>
        /// <exception cref="MtoException">No Current OrganisationUnit.</exception>
        internal Expression<Func<T, bool>> GetListExpressionWithoutRights<T>(ListFilter filter) where T : MtoData
        {
            // This checks the User object, not UserId as the other methods do.
            if (UserContext.User == null)
            {
                throw new MtoException("GetListExpression: No Current OrganisationUnit.");
            }

            // Start with where statement     
            Expression<Func<T, bool>> predicate = PredicateBuilder.True<T>();

            // Role ids are loaded here and passed on to the organisation unit filter.
            var roles = RoleManager.GetCurrentUserRoles().Select(r => r.Id).ToList();
            predicate = ApplyListExpressionWithoutRights(filter, predicate, roles);

            return predicate;
        }
    }
}
