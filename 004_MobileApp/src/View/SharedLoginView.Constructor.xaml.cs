/*
 * Constructs a Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Plugin.Multilingual;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharedLoginView : ContentView
    {
        public SharedLoginView()
        {
            // Builds the XAML-defined child elements, which don't exist until this call runs.
            InitializeComponent();
        }
        
    }
}
