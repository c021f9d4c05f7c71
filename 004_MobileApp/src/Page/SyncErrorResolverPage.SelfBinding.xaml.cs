/*
 * Sets up the sync error resolver page to bind its XAML to itself, and looks up resources on the
 * page before falling back to the application's.
 */
using System.Collections.Generic;

using MobileApp.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncErrorResolverPage : ContentPage
    {
        public SyncErrorResolverPage()
        {
            InitializeComponent();

            BindingContext = this;
        }

        private object FindResource(string key)
        {
            // Page-level entries take precedence, so a key defined both here and app-wide resolves
            // to the page's value.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
