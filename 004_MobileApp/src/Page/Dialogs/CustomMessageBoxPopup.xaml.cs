/*
 * Shows a message box inside a popup, with a negative button and an optional positive button,
 * records which button was pressed and raises ButtonEventHandler. Initialize must run before
 * display: it resets the decision, optionally translates the texts and assigns Config. Assigning
 * Config notifies bindings and refreshes the visibility flags and the positive command's enabled
 * state.
 */
using MobileApp.Interfaces;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomMessageBoxPopup : ContentView, IPopupContent
    {
        private MessageBoxConfig _config;

        /// <summary>
        /// Null until a button is pressed or ForceClose runs, then true for positive and false for
        /// negative.
        /// </summary>
        public bool? UserDesicion { get; set; }

        public MessageBoxConfig Config
        {
            get { return _config; }
            set
            {
                _config = value;
                OnPropertyChanged(nameof(Config));
                RefreshUiVisibility();
            }
        }

        public CustomMessageBoxPopup()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            BindingContext = this;
            InitializeComponent();
        }

        public void Initialize(MessageBoxConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "The config must not be empty!");
            }

            // Cleared so a reused popup does not report the previous answer.
            UserDesicion = null;
            if (config.NeedTranslation)
            {
                config.Title = config.Title.Instant();
                config.Message = config.Message.Instant();
                config.NegativeText = config.NegativeText.Instant();
                // A blank PositiveText means there is no positive button, so it is translated only
                // when present.
                if (!string.IsNullOrWhiteSpace(config.PositiveText))
                {
                    config.PositiveText = config.PositiveText.Instant();
                }
            }

            Config = config;
            RefreshUiVisibility();
        }

        /// <summary>
        /// Closing from outside is reported as a negative answer.
        /// </summary>
        public void ForceClose()
        {
            NegativeAnswer();
        }

        private DelegateCommand _positiveAnswerCommand;
        public DelegateCommand PositiveAnswerCommand
        {
            get
            {
                // The command is enabled only while ShowPositiveButton is true.
                return _positiveAnswerCommand ??
                    (_positiveAnswerCommand = new DelegateCommand(PositiveAnswer, () => ShowPositiveButton));
            }
        }

        private DelegateCommand _negativeAnswerCommand;
        public DelegateCommand NegativeAnswerCommand
        {
            get { return _negativeAnswerCommand ?? (_negativeAnswerCommand = new DelegateCommand(NegativeAnswer)); }
        }
        
        private void PositiveAnswer()
        {
            UserDesicion = true;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void NegativeAnswer()
        {
            UserDesicion = false;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public bool ShowPositiveButton => !string.IsNullOrWhiteSpace(Config?.PositiveText);

        public bool ShowTitle => !string.IsNullOrWhiteSpace(Config?.Title);

        private void RefreshUiVisibility()
        {
            OnPropertyChanged(nameof(ShowPositiveButton));
            OnPropertyChanged(nameof(ShowTitle));

            // ShowPositiveButton depends on Config, so the command's enabled state must be
            // re-evaluated after Config changes.
            PositiveAnswerCommand.RaiseCanExecuteChanged();
        }

        private void MainStackLayout_SizeChanged(object sender, EventArgs e)
        {
            // The height is capped at half the main page: with a page height of 800, a layout 550
            // high gets a HeightRequest of 400.
            var maxItemHeight = Application.Current.MainPage.Height / 2;
            if (MainStackLayout.Height > maxItemHeight)
            {
                MainStackLayout.HeightRequest = maxItemHeight;
            }
        }

        /// <summary>
        /// Raised after UserDesicion is set, so handlers can read the choice.
        /// </summary>
        public event EventHandler ButtonEventHandler;
    }
}
