/*
 * Shows an optional title above a list of choice buttons built from a config, and reports a choice
 * through an event. Initialize turns each config entry, then the cancel entry, into a button. Each
 * button's command stores its configured command in ExecuteCommand and raises ButtonEventHandler,
 * so a handler can read which command was chosen. ForceClose takes the same path with an empty
 * command.
 */
using MobileApp.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Utils.Extensions;
using MobileApp.Interfaces;

namespace MobileApp.Page.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomActionSheetPopup : ContentView, IPopupContent
    {
        private ObservableCollection<ChoiceButton> _buttons;
        private string _title;

        public ObservableCollection<ChoiceButton> Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
                // ShowTitle is derived from Title, so it needs its own change notice to keep bound
                // views in step.
                OnPropertyChanged(nameof(ShowTitle));
            }
        }
        public bool ShowTitle => !string.IsNullOrWhiteSpace(Title);
        public ICommand ExecuteCommand;

        public CustomActionSheetPopup()
        {
            InitializeComponent();
            Buttons = new ObservableCollection<ChoiceButton>();
            // Bindings resolve against this view itself, so the XAML reaches Buttons, Title and
            // ShowTitle directly.
            BindingContext = this;
        }

        public void Initialize(ActionSheetConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "The config must not be empty!");
            }
            Title = config.NeedTranslation ? config.Title.Instant() : config.Title;
            if (config.Buttons != null)
            {
                // Initialize only appends, so calling it twice shows every button twice.
                foreach (KeyValuePair<string, ICommand> option in config.Buttons)
                {
                    string text = option.Key;
                    bool translation = config.NeedTranslation;
                    Buttons.Add(new ChoiceButton()
                    {
                        Text = translation ? text.Instant() : text,
                        Command = new DelegateCommand(() =>
                        {
                            // ExecuteCommand is set before the event fires so handlers see this
                            // choice, not an earlier one.
                            ExecuteCommand = option.Value;
                            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
                        }, null)
                    });
                }
            }
            // The cancel entry is added after all other choices, so it appears last.
            if (config.Cancel != null)
            {
                Buttons.Add(new ChoiceButton
                {
                    Text = config.NeedTranslation ? config.Cancel.Value.Key.Instant() : config.Cancel.Value.Key,
                    Command = new DelegateCommand(() =>
                    {
                        ExecuteCommand = config.Cancel.Value.Value;
                        ButtonEventHandler?.Invoke(this, EventArgs.Empty);
                    }, null)
                });
            }
        }

        public void ForceClose()
        {
            // A no-op command lets handlers close the popup as if a button had been picked,
            // without running any action.
            ExecuteCommand = new DelegateCommand(() => { }, null);
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void MainStackLayout_SizeChanged(object sender, EventArgs e)
        {
            // For example, a main page 800 high gives a cap of 400, so a layout measured at 520 is
            // limited to 400.
            double halfHeight = Application.Current.MainPage.Height / 2;
            if (MainStackLayout.Height > halfHeight)
            {
                MainStackLayout.HeightRequest = halfHeight;
            }
        }

        public event EventHandler ButtonEventHandler;
    }
}
