/*
 * Shows bundled third-party license HTML. The constructor reads an embedded resource into
 * HtmlString, whose setter raises a change notification so the page's self-bound XAML picks up the
 * text.
 */
using System;
using System.IO;
using System.Reflection;

using FFImageLoading.Svg.Forms;

using MobileApp.Controls;
using MobileApp.Resources.Images;
using MobileApp.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdPartyLicensesPage : ContentPage
    {
        private string _htmlString;

        public string HtmlString
        {
            get => _htmlString;
            set
            {
                _htmlString = value;
                OnPropertyChanged();
            }
        }

        public ThirdPartyLicensesPage()
        {
            // LoadHtml has no await on its success path, so it finishes before InitializeComponent
            // and HtmlString is filled before the binding context is set.
            LoadHtml();
            InitializeComponent();
            BindingContext = this;
        }

        private async void LoadHtml()
        {
            var stream = typeof(ThirdPartyLicensesPage).GetTypeInfo().Assembly.GetManifestResourceStream("MobileApp.Resources.3rdpartylicenses.html");
            if (stream == null)
            {
                await PopupHelper.DisplayAlert("", "Error while loading licenses", "Ok");
                return;
            }
            var reader = new StreamReader(stream);
            HtmlString = reader.ReadToEnd();
        }
    }
}
