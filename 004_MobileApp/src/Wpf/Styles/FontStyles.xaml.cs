/*
 * Code-behind that fills this resource dictionary from its build-time-compiled XAML when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Wpf.Styles {
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class FontStyles : ResourceDictionary {
        public FontStyles() {
            // Adds the XAML-defined entries.
            this.InitializeComponent();
        }
    }
}
