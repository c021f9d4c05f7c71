/*
 * Runs the password generator as a confirmable popup. The view model is the binding context, and
 * its close request is turned into a Result, a WasCancelled flag and a ConfirmButtonEventHandler
 * event. Initialize should be awaited before showing the page.
 */
using System;
using System.Threading.Tasks;
using MobileApp.Interfaces;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordGeneratorPage : IConfirmable<string>
    {
        private readonly PasswordGeneratorViewModel _viewModel;

        public PasswordGeneratorPage()
        {
            InitializeComponent();
            
            BindingContext = _viewModel = new PasswordGeneratorViewModel();
            _viewModel.CloseRequested += (sender, args) =>
            {
                // Both properties are set before the event fires, so listeners read the final
                // outcome.
                WasCancelled = !_viewModel.WasSaved;
                // Result stays null unless the view model reports a save.
                Result = _viewModel.WasSaved ? _viewModel.Password : null;
                ConfirmButtonEventHandler?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler ConfirmButtonEventHandler;

        public string Result { get; private set; }

        public bool WasCancelled { get; private set; }

        /// <summary>
        /// Loads the policies and makes the first password; called before the popup opens.
        /// </summary>
        public Task Initialize()
        {
            return _viewModel.Initialize();
        }

        private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider) sender;
            // Snaps the slider to whole numbers by truncation, so 12.7 becomes 12.
            slider.Value = (int) e.NewValue;
        }
    }
}
