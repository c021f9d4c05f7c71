using System;
using System.Collections.ObjectModel;
using System.Linq;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects;
using MobileApp.Utils.Exception;
using MobileApp.ViewModel.Base;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using Xamarin.Forms;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// Lists the forms a new password can be created from; the chosen form opens a new entry in the
    /// organisational unit of the tab (null for the search tab: the unit is then picked on the detail page).
    /// </summary>
    public class FormSelectionPageViewModel : PageViewModelBase
    {
        private readonly JalrotorOrganisationUnit _organisationUnit;
        private ObservableCollection<MtoContainer> _forms;
        private bool _isLoading;

        #region Properties

        public ObservableCollection<MtoContainer> Forms
        {
            get => _forms;
            set => SetProperty(ref _forms, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        #endregion

        public FormSelectionPageViewModel(AppSession session, JalrotorOrganisationUnit organisationUnit)
            : base(session)
        {
            _organisationUnit = organisationUnit;
        }

        #region Commands

        #region PageAppearingCommand

        private DelegateCommand _pageAppearingCommand;
        public DelegateCommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand = new DelegateCommand(LoadForms));

        /// <summary>
        /// Forms are the server's "Standard" containers, which the offline store keeps as MtoContainerType.Standard.
        /// </summary>
        private async void LoadForms()
        {
            IsLoading = true;
            try
            {
                var forms = await Session.DataAccess.Operations.ContainerOperations.GetContainerList(MtoContainerType.Standard, new ContainerListFilter());
                Forms = new ObservableCollection<MtoContainer>(forms.OrderBy(f => f.Name));
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion

        #region FormTappedCommand

        private DelegateCommand<ItemTappedEventArgs> _formTappedCommand;
        public DelegateCommand<ItemTappedEventArgs> FormTappedCommand => _formTappedCommand ?? (_formTappedCommand = new DelegateCommand<ItemTappedEventArgs>(args => FormTapped(args?.Item as MtoContainer)));

        private async void FormTapped(MtoContainer form)
        {
            if (form == null || IsLoading)
                return;

            try
            {
                // The new entry copies the form's fields; it is saved in the unit by the detail page.
                var container = await Session.DataAccess.Operations.ContainerOperations.InitializePasswordContainerWithBaseContainer(form);
                var binding = new ContainerListBinding(container, null, null, null, Session.DataAccess.UserInformation);
                NavigateTo(new PasswordDetailPage(binding, _organisationUnit, Session));
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
            }
        }

        #endregion

        #region BackTappedCommand

        private DelegateCommand _backTappedCommand;
        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(() => NavigateBack()));

        #endregion

        #endregion
    }
}
