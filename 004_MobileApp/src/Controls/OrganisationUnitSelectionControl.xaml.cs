/*
 * A view for picking an organisation unit, either by walking the hierarchy one level at a time or
 * by a text search, then handing the picked unit to ApplyCommand. Assigning
 * SelectedOrganisationUnit always reloads the list through ProvideOrganisationUnitList. ItemTapped
 * and Back treat _parentOrganisationUnits as a stack of the levels passed through. A search
 * queries the session's data access, fills each hit's path from the session's path cache, and
 * shows the hits sorted by name. The constructor subscribes to unit changes on the session's
 * distributor, and only Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MobileApp.Resources;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Exception;
using MobileApp.ViewModel;
using MobileApp.Wpf.TemplateSelectors;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    ///     represents ou selection control
    /// </summary>
    public partial class OrganisationUnitSelectionControl : ContentView, IDisposable
    {
        private readonly AppSession _session;
        /// <summary>
        /// Loaded levels, keyed by the id of the unit above them (Guid.Empty for the root level).
        /// </summary>
        private readonly Dictionary<Guid, List<JalrotorOrganisationUnit>> _organisationUnitsCache = new Dictionary<Guid, List<JalrotorOrganisationUnit>>();
        /// <summary>
        /// The units the selection went down through, for BackCommand.
        /// </summary>
        private readonly List<JalrotorOrganisationUnit> _parentOrganisationUnits = new List<JalrotorOrganisationUnit>();
        private string _searchValue;
        private JalrotorOrganisationUnit _selectedOrganisationUnit;
        private ObservableCollection<JalrotorOrganisationUnit> _displayedOrganisationUnits;
        private bool _isLoading;
        /// <summary>
        /// ItemTapped falls back to this when its command parameter is not a unit.
        /// </summary>
        private JalrotorOrganisationUnit _lastTappedOrganisationUnit;

        /// <summary>
        ///     constructor
        /// </summary>
        public OrganisationUnitSelectionControl()
        {
            InitializeComponent();

            ((OrganisationUnitTemplateSelector)Resources["OrganisationUnitTemplateSelector"]).GroupTemplate = new DataTemplate(LoadOrganisationUnitGroupTemplate);

            // The session is read once and kept, so all later data access and path caching use
            // this instance.
            _session = AppSession.GetCurrentSession?.Invoke();
            _session.DataAccess.Distributor.SubscribeChanges<JalrotorOrganisationUnit>(OnOrganisationUnitListChanged);

            // Posted, so that CanSelectUsers, set after construction, is in place for the first load.
            Device.BeginInvokeOnMainThread(ProvideOrganisationUnitList);
        }

        #region Properties

        /// <summary>
        /// Decides what a search returns: every unit when true, only JalrotorOrganisationUnitGroup
        /// entries, cast to the base type, when false.
        /// </summary>
        public bool CanSelectUsers
        {
            get => (bool)GetValue(CanSelectUsersProperty);
            set => SetValue(CanSelectUsersProperty, value);
        }

        /// <summary>
        /// Invoked by FinishOuSelection with the current selection; exceptions it throws are caught
        /// there and shown to the user.
        /// </summary>
        public DelegateCommand<JalrotorOrganisationUnit> ApplyCommand
        {
            get => (DelegateCommand<JalrotorOrganisationUnit>)GetValue(ApplyCommandProperty);
            set => SetValue(ApplyCommandProperty, value);
        }

        public DelegateCommand CancelCommand
        {
            get => (DelegateCommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        /// <summary>
        /// ShowBottomPanel is computed from CancelCommand, so binding consumers only see its new
        /// value if it is raised by hand here.
        /// </summary>
        private static void CancelCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cancel button sits in the bottom panel.
            ((OrganisationUnitSelectionControl)bindable).OnPropertyChanged(nameof(ShowBottomPanel));
        }

        public string SearchValue
        {
            get => _searchValue;
            // Setting the text does not search; SearchOrganisationUnitsCommand does. SearchMode is
            // derived from this value, so it is raised as well.
            set
            {
                _searchValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SearchMode));
            }
        }

        /// <summary>
        /// With a search text the list shows search results instead of a level of the hierarchy.
        /// </summary>
        public bool SearchMode => !string.IsNullOrWhiteSpace(_searchValue);

        /// <summary>
        /// Outside search mode the list shows the units below the selected one (the root level without a selection).
        /// </summary>
        public JalrotorOrganisationUnit SelectedOrganisationUnit
        {
            get => _selectedOrganisationUnit;
            // Reassigning the same unit still reloads the list. Null also clears the parent stack,
            // so Back at the root stays at the root.
            set
            {
                _selectedOrganisationUnit = value;
                if (value == null)
                    _parentOrganisationUnits.Clear();

                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedOrganisationUnitName));
                OnPropertyChanged(nameof(ShowBottomPanel));
                ProvideOrganisationUnitList();
            }
        }

        /// <summary>
        /// The same name is the sort key in DisplayOrganisationUnits.
        /// </summary>
        public string SelectedOrganisationUnitName => SelectedOrganisationUnit?.DataName();

        public ObservableCollection<JalrotorOrganisationUnit> DisplayedOrganisationUnits
        {
            get => _displayedOrganisationUnits;
            // The whole collection is swapped rather than edited, which is why
            // HasAnyOrganisationUnits is raised here and nowhere else.
            set
            {
                _displayedOrganisationUnits = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasAnyOrganisationUnits));
            }
        }

        public bool HasAnyOrganisationUnits => DisplayedOrganisationUnits?.Any() == true;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        public JalrotorOrganisationUnit LastTappedOrganisationUnit
        {
            get => _lastTappedOrganisationUnit;
            set
            {
                _lastTappedOrganisationUnit = value;
                OnPropertyChanged();
            }
        }

        public bool ShowBottomPanel => SelectedOrganisationUnit != null || CancelCommand != null;

        #endregion

        #region Commands

        private DelegateCommand _searchOrganisationUnitsCommand;
        /// <summary>
        /// Each command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand SearchOrganisationUnitsCommand => _searchOrganisationUnitsCommand ?? (_searchOrganisationUnitsCommand = new DelegateCommand(SearchOrganisationUnits));

        private DelegateCommand _clearSearchValueCommand;
        public DelegateCommand ClearSearchValueCommand => _clearSearchValueCommand ?? (_clearSearchValueCommand = new DelegateCommand(ClearSearchValue));

        private DelegateCommand<object> _itemTappedCommand;
        public DelegateCommand<object> ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand = new DelegateCommand<object>(ItemTapped));

        private DelegateCommand _backCommand;
        public DelegateCommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(Back));

        private DelegateCommand _finishOuSelectionCommand;
        public DelegateCommand FinishOuSelectionCommand => _finishOuSelectionCommand ?? (_finishOuSelectionCommand = new DelegateCommand(FinishOuSelection));

        /// <summary>
        /// Runs as async void, so every failure must be caught inside. Example: "  Sales " searches
        /// for "Sales", but "   " is not search mode and just returns to the root level.
        /// </summary>
        private async void SearchOrganisationUnits()
        {
            if (!SearchMode)
            {
                ClearSearchValue();
                return;
            }

            var filter = new ListFilter
            {
                FilterGroups = new List<ListFilterGroup>
                {
                    new ListFilterGroupContent { SearchList = { new ListFilterObjectContent { Search = SearchValue.Trim(), FilterActive = true } } }
                }
            };

            List<JalrotorOrganisationUnit> foundOrganisationUnits;
            try
            {
                IsLoading = true;
                // The data call is generic, so the element type picks which entities are searched.
                foundOrganisationUnits = CanSelectUsers
                    ? (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitList<JalrotorOrganisationUnit>(filter)).ToList()
                    : (await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitList<JalrotorOrganisationUnitGroup>(filter)).Cast<JalrotorOrganisationUnit>().ToList();

                await FillOrganisationUnitsPath(foundOrganisationUnits);
            }
            catch (Exception ex)
            {
                // Returning here skips the selection reset, so the previous list and selection
                // stay on screen; the finally block still clears IsLoading.
                ExceptionNotificationHelper.ShowMessage(ex);
                return;
            }
            finally
            {
                IsLoading = false;
            }

            // A search starts without a selection; the tapped hit becomes it.
            SelectedOrganisationUnit = null;
            // The hits are shown after the reset, so they are what the list holds when this method
            // ends.
            DisplayOrganisationUnits(foundOrganisationUnits);
        }

        /// <summary>
        /// The text is cleared first so that the reload started by the selection reset happens
        /// outside search mode.
        /// </summary>
        private void ClearSearchValue()
        {
            SearchValue = string.Empty;
            // Back to the root level.
            SelectedOrganisationUnit = null;
        }

        /// <summary>
        /// Example: at the root, tapping A selects A with nothing pushed; tapping B pushes A and
        /// selects B. A tap on a search hit pushes nothing, because a search starts from a null
        /// selection.
        /// </summary>
        private void ItemTapped(object item)
        {
            var organisationUnit = item as JalrotorOrganisationUnit ?? LastTappedOrganisationUnit;
            if (organisationUnit == null)
                return;

            // Outside search mode a tap goes one level down, remembering the unit it leaves.
            if (!SearchMode && SelectedOrganisationUnit != null)
                _parentOrganisationUnits.Add(SelectedOrganisationUnit);

            SelectedOrganisationUnit = organisationUnit;
        }

        private void Back()
        {
            // An empty stack gives null, which selects nothing and returns to the root level.
            // Example: with [A] stored and B selected, Back removes A and selects it; a second
            // Back selects null.
            var parent = _parentOrganisationUnits.LastOrDefault();
            if (parent != null)
                _parentOrganisationUnits.RemoveAt(_parentOrganisationUnits.Count - 1);

            SelectedOrganisationUnit = parent;
        }

        private void FinishOuSelection()
        {
            // With nothing selected, ApplyCommand is not called.
            if (SelectedOrganisationUnit == null)
                return;

            try
            {
                ApplyCommand?.Execute(SelectedOrganisationUnit);
            }
            catch (Exception ex)
            {
                // e.g. the wrapper refuses a second tab for a unit (it shows the existing one).
                ExceptionNotificationHelper.ShowMessage(ex);
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// The units are ordered by display name in a fresh collection; the list passed in is not
        /// reordered.
        /// </summary>
        private void DisplayOrganisationUnits(List<JalrotorOrganisationUnit> organisationUnits)
        {
            DisplayedOrganisationUnits = new ObservableCollection<JalrotorOrganisationUnit>(organisationUnits.OrderBy(ou => ou.DataName()));
        }

        /// <summary>
        /// Fills OrganisationUnitPath, shown under each unit's name; paths are kept in the session's path cache.
        /// </summary>
        private async Task FillOrganisationUnitsPath(List<JalrotorOrganisationUnit> organisationUnits)
        {
            // A null list leaves nothing to fill.
            if (organisationUnits == null)
                return;

            foreach (var organisationUnit in organisationUnits)
            {
                // Uncached paths are fetched one at a time, and each result is stored in the
                // session cache so that later searches reuse it.
                if (!_session.CachedData.OrganisationUnitPaths.TryGetValue(organisationUnit.Id, out var path))
                {
                    path = await _session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitPath(organisationUnit.Id);
                    _session.CachedData.OrganisationUnitPaths[organisationUnit.Id] = path;
                }

                // The unit objects are changed in place, so the callers' lists carry the paths.
                organisationUnit.OrganisationUnitPath = path;
            }
        }

        public void Dispose()
        {
            // The same handler method is passed as in the constructor, so the subscription made
            // there is the one removed.
            _session?.DataAccess.Distributor.UnsubscribeChanges<JalrotorOrganisationUnit>(OnOrganisationUnitListChanged);
        }

        #endregion
    }
}
