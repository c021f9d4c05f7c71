/*
 * Loads and shows organisation units for the control's current selection, keeping each loaded list
 * in a cache keyed by the selected unit's id. ProvideOrganisationUnitList returns early in search
 * mode, reuses a cached list when one exists, and otherwise queries either the root units or those
 * under the selected unit. CanSelectUsers decides whether user-capable units or only groups are
 * loaded, and paths are filled in before the list is cached and displayed. When the underlying
 * data changes, OnOrganisationUnitListChanged clears the search text, the cache and the selection
 * on the UI thread.
 */
using MobileApp.Threading;
using MobileApp.Utils;
using MobileClientLayer.Events;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// Organisation unit selection list
    /// </summary>
    public partial class OrganisationUnitSelectionControl
    {
        /// <summary>
        /// Bindable property that represents whether organisation and users can be selected (false) or only organisation
        /// </summary>
        public static readonly BindableProperty CanSelectUsersProperty =
            BindableProperty.Create(
                nameof(CanSelectUsers),
                typeof(bool),
                typeof(OrganisationUnitSelectionControl),
                null,
                BindingMode.TwoWay);

        /// <summary>
        /// Bindable property that represents calback for the apply operation
        /// </summary>
        public static readonly BindableProperty ApplyCommandProperty =
            BindableProperty.Create(
                nameof(ApplyCommand),
                typeof(DelegateCommand<JalrotorOrganisationUnit>),
                typeof(OrganisationUnitSelectionControl),
                null,
                BindingMode.TwoWay);

        /// <summary>
        /// Bindable property that represents callback for the cancel operation
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(
                nameof(CancelCommand),
                typeof(DelegateCommand),
                typeof(OrganisationUnitSelectionControl),
                null,
                BindingMode.TwoWay,
                propertyChanged: CancelCommandChanged);

        /// <summary>
        /// Provides organisation unit list
        /// </summary>
        private async void ProvideOrganisationUnitList()
        {
            // In search mode the list is left alone, so neither the cache nor the data layer is
            // touched.
            if (SearchMode)
                return;

            // With nothing selected the id falls back to Guid.Empty, which both picks the
            // root-list branch below and is the cache key for the root list.
            var selectedOrganisationUnitId = SelectedOrganisationUnit?.Id ?? Guid.Empty;

            // A cache hit redisplays the stored list without setting IsLoading or querying the
            // data layer.
            if (_organisationUnitsCache.ContainsKey(selectedOrganisationUnitId))
            {
                DisplayOrganisationUnits(_organisationUnitsCache[selectedOrganisationUnitId]);
                return;
            }

            List<JalrotorOrganisationUnit> rootOrganisationUnits;

            try
            {
                // IsLoading is set before the first await and cleared in the finally block, so it
                // is reset even when a query or path fill throws.
                IsLoading = true;

                if (selectedOrganisationUnitId == Guid.Empty)
                {
                    // CanSelectUsers picks the entity type to load. Group results are cast back to
                    // JalrotorOrganisationUnit so that both branches fill the same list and cache.
                    rootOrganisationUnits = CanSelectUsers
                        ? (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitRootList<JalrotorOrganisationUnit>(new OfflineAccessDataLayer.Filter.ListFilter { FilterGroups = new List<OfflineAccessDataLayer.Filter.ListFilterGroup>() }))?.ToList()
                        : (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitRootList<JalrotorOrganisationUnitGroup>(new OfflineAccessDataLayer.Filter.ListFilter { FilterGroups = new List<OfflineAccessDataLayer.Filter.ListFilterGroup>() }))?.Cast<JalrotorOrganisationUnit>().ToList();
                }
                else
                {
                    // The filter narrows the query to units under the selected one, with
                    // FilterActive switching that restriction on.
                    var organisationFilter =
                        new OfflineAccessDataLayer.Filter.ListFilter
                        {
                            FilterGroups = new List<OfflineAccessDataLayer.Filter.ListFilterGroup>
                            {
                                new OfflineAccessDataLayer.Filter.ListFilterGroupOrganisationUnit
                                {
                                    OrganisationUnitFilter = new OfflineAccessDataLayer.Filter.ListFilterObjectOrganisationUnit
                                    {
                                        SelectedOrganisationUnitId = selectedOrganisationUnitId != Guid.Empty
                                            ? selectedOrganisationUnitId
                                            : (Guid?)null,
                                        FilterActive = true
                                    }
                                }
                            }
                        };

                    // As in the root branch, groups are cast to JalrotorOrganisationUnit so both
                    // entity types share one list and one cache.
                    rootOrganisationUnits =
                        CanSelectUsers
                        ? (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitList<JalrotorOrganisationUnit>(organisationFilter)).ToList()
                        : (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitList<JalrotorOrganisationUnitGroup>(organisationFilter)).Cast<JalrotorOrganisationUnit>().ToList();
                }

                // Paths are filled inside the try block, so the loading state lasts until the list
                // is complete and cached entries already carry their paths.
                await FillOrganisationUnitsPath(rootOrganisationUnits);
            }
            finally
            {
                IsLoading = false;
            }

            // A null root result is neither cached nor displayed, so the next call tries the load
            // again.
            if (rootOrganisationUnits == null) return;

            // For example, opening unit A stores its children under A's id, and returning to A
            // later shows them from the cache without a new query.
            _organisationUnitsCache[selectedOrganisationUnitId] = rootOrganisationUnits;
            DisplayOrganisationUnits(rootOrganisationUnits);
        }

        /// <summary>
        /// Organisation unit list callback method
        /// </summary>
        /// <param name="changedOus">Changed organisation units</param>
        public async void OnOrganisationUnitListChanged(ChangedItems<JalrotorOrganisationUnit> changedOus)
        {
            // The handler does nothing unless at least one of the added, updated or deleted
            // collections has items; three empty or null collections mean no change.
            if ((changedOus.AddedItems == null || !changedOus.AddedItems.Any()) &&
                (changedOus.UpdatedItems == null || !changedOus.UpdatedItems.Any()) &&
                (changedOus.DeletedItems == null || !changedOus.DeletedItems.Any()))              
                return;

            // The state below is bound to the view, so it is changed on the UI thread.
            await UiThread.ExecuteOnUi(() =>
            {
                _searchValue = "";
                // Bindings re-read SearchMode once the search text is cleared.
                OnPropertyChanged(nameof(SearchMode));

                // Any cached list may now be out of date, so the whole cache is dropped.
                _organisationUnitsCache.Clear();

                // The selection is reset only after the cache is empty, so anything reacting to
                // the selection change cannot reach stale cached lists.
                SelectedOrganisationUnit = null;
            });
        }
    }
}
