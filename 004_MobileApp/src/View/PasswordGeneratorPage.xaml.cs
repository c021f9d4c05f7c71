using MobileApp.Interfaces;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordGeneratorPage : IConfirmable<string>
    {
        public PasswordGeneratorPage()
        {
            InitializeComponent();
            
            // The view model backs every XAML binding.
            BindingContext = new PasswordGeneratorViewModel();
        }

        private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider) sender;
            // Rounds the slider to whole numbers, so bound lengths and syllable counts stay
            // integral; e.g. 7.6 becomes 7 and re-raises ValueChanged.
            slider.Value = (int) e.NewValue;
        }
    }
}
