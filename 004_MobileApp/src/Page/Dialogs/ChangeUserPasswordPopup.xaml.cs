using System;
using MobileApp.Interfaces;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Data;
using VelrivikApi.Data;
using VelrivikApi.Internals.AuthFlow.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Asks for the old and a new user password when the server requires a change. UserResult holds both after
    /// OK and is null after cancel; ButtonEventHandler is raised for both.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUserPasswordPopup : ContentView, IPopupContent
    {
        private readonly VelrivikPolicy _policy;
        private string _validationError;
        private DelegateCommand _confirmCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// lastChangeLocal is used only when mustChange is false.
        /// </summary>
        public ChangeUserPasswordPopup(VelrivikPolicy policy, bool mustChange, DateTime lastChangeLocal, string userName)
        {
            _policy = policy;
            UserName = userName;
            // Either the administrator asks for a new password, or the current one is too old.
            ReasonText = mustChange
                ? "User.ChangePassword.UserHasToChangePassword".Instant()
                : string.Format("User.ChangePassword.PasswordExpiredUserHasToChange".Instant(), lastChangeLocal);

            // The context is set before InitializeComponent, so the XAML bindings resolve against
            // this popup.
            BindingContext = this;
            InitializeComponent();
        }

        public event EventHandler ButtonEventHandler;

        public string UserName { get; }

        public string ReasonText { get; }

        public string OldPassword { get; set; }

        public string NewPassword { get; set; }

        public string NewPasswordRepetition { get; set; }

        public string ValidationError
        {
            get => _validationError;
            private set
            {
                _validationError = value;
                OnPropertyChanged();
            }
        }

        public ChangeUserPasswordResult UserResult { get; private set; }

        /// <summary>
        /// A forced close counts as a cancel, so UserResult is null.
        /// </summary>
        public void ForceClose() => Cancel();

        private void Confirm()
        {
            // The checks run in this order and only the first failure is shown. The policy check
            // runs only when a policy was given. It shows a general title, not the broken rule.
            string errorKey = string.IsNullOrEmpty(OldPassword) ? "User.ChangePassword.OldPasswordIsEmpty"
                : string.IsNullOrEmpty(NewPassword) ? "User.ChangePassword.NewPasswordIsEmpty"
                : NewPassword == OldPassword ? "User.ChangePassword.OldPasswordMustDefferFromNew"
                : NewPassword != NewPasswordRepetition ? "User.ChangePassword.PasswordRepetitionWrong"
                : _policy != null && !new FillableChangePasswordAuthentication(_policy) { NewPassword = NewPassword }.CheckPolicy().IsValid ? "Login.ChangePasswordError.PolicyCheckTitle"
                : null;
            if (errorKey != null)
            {
                ValidationError = errorKey.Instant();
                return;
            }

            // UserResult is set only after every check passes. A failed check leaves the popup
            // open.
            UserResult = new ChangeUserPasswordResult { OldPassword = OldPassword, NewPassword = NewPassword };
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel()
        {
            UserResult = null;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public DelegateCommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand(Confirm));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));
    }
}
