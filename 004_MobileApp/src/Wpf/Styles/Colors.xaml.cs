/*
 * Code-behind for a XAML resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Wpf.Styles {
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary {
        public Colors() {
            // Loads the XAML entries; without this call the dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
