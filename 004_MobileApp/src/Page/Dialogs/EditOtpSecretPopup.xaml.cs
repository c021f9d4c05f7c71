using System;
using MobileApp.Interfaces;
using MobileApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Asks for a new one-time-password secret. Save takes a Base32 secret (an empty one clears the secret),
    /// Cancel leaves SecretValue null.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOtpSecretPopup : ContentView, IPopupContent
    {
        private string _secretInput;
        private bool _isSecretInvalid;

        public EditOtpSecretPopup()
        {
            BindingContext = this;
            InitializeComponent();
        }

        public string SecretInput
        {
            get => _secretInput;
            set
            {
                _secretInput = value;
                OnPropertyChanged(nameof(SecretInput));
                // Any edit clears the invalid flag, so the error disappears as soon as the user
                // types.
                IsSecretInvalid = false;
            }
        }

        public bool IsSecretInvalid
        {
            get => _isSecretInvalid;
            set
            {
                _isSecretInvalid = value;
                OnPropertyChanged(nameof(IsSecretInvalid));
            }
        }

        /// <summary>
        /// The secret entered; null when cancelled.
        /// </summary>
        public string SecretValue { get; private set; }

        public event EventHandler ButtonEventHandler;

        private void Save()
        {
            if (!SecretInput.IsBase32String())
            {
                IsSecretInvalid = true;
                return;
            }

            // A null SecretValue means cancelled. A null input that passes the check is therefore
            // stored as an empty secret.
            SecretValue = SecretInput ?? "";
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public void ForceClose()
        {
            SecretValue = null;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Cancel and a forced close share one path, and both leave SecretValue null.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ForceClose));
    }
}
