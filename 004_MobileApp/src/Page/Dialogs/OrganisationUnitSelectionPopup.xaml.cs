using System;
using MobileApp.Interfaces;
using MobileApp.Utils;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Picks the organisational unit (or user) a password is moved to. Result is null when cancelled.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganisationUnitSelectionPopup : ContentView, IPopupContent
    {
        private DelegateCommand<JalrotorOrganisationUnit> _applyCommand;
        private DelegateCommand _cancelCommand;

        public event EventHandler ButtonEventHandler;

        public JalrotorOrganisationUnit Result { get; private set; }

        /// <summary>
        /// The value is forwarded to OrganisationUnitControl, not stored here.
        /// </summary>
        public bool CanSelectUsers
        {
            get => OrganisationUnitControl.CanSelectUsers;
            set => OrganisationUnitControl.CanSelectUsers = value;
        }

        /// <summary>
        /// DelegateCommand&lt;T&gt; turns a parameter of another type into null. Close then treats
        /// it like a cancel.
        /// </summary>
        public DelegateCommand<JalrotorOrganisationUnit> ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand<JalrotorOrganisationUnit>(organisationUnit => Close(organisationUnit)));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => Close(null)));

        public OrganisationUnitSelectionPopup()
        {
            BindingContext = this;
            InitializeComponent();
        }

        public void ForceClose()
        {
            Close(null);
        }

        private void Close(JalrotorOrganisationUnit result)
        {
            Result = result;
            // Every close path, including cancel and ForceClose, disposes OrganisationUnitControl
            // before listeners are told.
            OrganisationUnitControl.Dispose();
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
