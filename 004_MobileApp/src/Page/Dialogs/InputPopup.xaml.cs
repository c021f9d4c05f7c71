using System;
using MobileApp.Enums;
using MobileApp.Interfaces;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Asks for one value (text, password or whole number). Value is the entered value after OK and null after
    /// cancel; ButtonEventHandler is raised for both.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputPopup : ContentView, IPopupContent
    {
        private readonly InputType _inputType;
        private DateTime _applyBlockedUntil = DateTime.MinValue;
        private string _inputText;
        private string _lockedText;
        private DelegateCommand _applyCommand;
        private DelegateCommand _cancelCommand;

        public InputPopup(InputType inputType, object defaultValue, string title, string message, bool needTranslation)
        {
            _inputType = inputType;
            Title = needTranslation ? title.Instant() : title;
            Message = needTranslation ? message.Instant() : message;
            InputText = Convert.ToString(defaultValue);

            BindingContext = this;
            InitializeComponent();
        }

        public event EventHandler ButtonEventHandler;

        public string Title { get; }

        public string Message { get; }

        public bool IsPassword => _inputType == InputType.Password;

        public Keyboard InputKeyboard => _inputType == InputType.Int ? Keyboard.Numeric : Keyboard.Default;

        public string InputText
        {
            get => _inputText;
            set
            {
                _inputText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The remaining seconds while OK is blocked, else null.
        /// </summary>
        public string LockedText
        {
            get => _lockedText;
            private set
            {
                _lockedText = value;
                OnPropertyChanged();
            }
        }

        public object Value { get; private set; }

        /// <summary>
        /// OK stays disabled until the given (local) time, e.g. so that a tap meant for the app switcher cannot confirm.
        /// </summary>
        public void BlockApplyUntil(DateTime blockedUntil)
        {
            _applyBlockedUntil = blockedUntil;
            if (UpdateApplyBlock())
                Device.StartTimer(TimeSpan.FromSeconds(1), UpdateApplyBlock);
        }

        public void ForceClose() => Cancel();

        /// <summary>
        /// Returns whether OK is still blocked (the timer runs on while it is).
        /// </summary>
        private bool UpdateApplyBlock()
        {
            int remainingSeconds = (int)Math.Ceiling((_applyBlockedUntil - DateTime.Now).TotalSeconds);
            LockedText = remainingSeconds > 0 ? string.Format("Input.LockedForSeconds".Instant(), remainingSeconds) : null;
            ApplyCommand.RaiseCanExecuteChanged();
            return remainingSeconds > 0;
        }

        private void Apply()
        {
            if (_inputType == InputType.Int)
            {
                // A number is required; anything else leaves the popup open.
                if (!int.TryParse(InputText, out int number))
                    return;
                Value = number;
            }
            else
            {
                Value = InputText ?? "";
            }
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel()
        {
            Value = null;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public DelegateCommand ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand(Apply, () => DateTime.Now >= _applyBlockedUntil));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));
    }
}
