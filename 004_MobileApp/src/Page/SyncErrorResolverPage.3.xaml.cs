using System.Collections.Generic;

using MobileApp.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncErrorResolverPage : ContentPage
    {
        /// <summary>
        /// The page acts as its own binding source, so bindings resolve against this page's
        /// members.
        /// </summary>
        public SyncErrorResolverPage()
        {
            InitializeComponent();

            BindingContext = this;
        }

        private DataTemplate CreateSyncErrorTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 3 };

                var titleLabel = new Label
                {
                    Style = (Style)FindResource("ExplanationTextStyle")
                };
                // The "." path hands the whole error item to the converter, which produces the
                // title text; the same item feeds the suggestion converter below.
                titleLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.OneWay, (IValueConverter)FindResource("GetErrorTitleConverter")));
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;
                // Android names a bundled font by file name plus "#" and family name; iOS uses the
                // font's own name only.
                titleLabel.FontFamily = new OnPlatform<string>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = "ChronicaPro-Regular.otf#ChronicaProRegular" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "ChronicaPro-Regular" }
                    }
                };
                layout.Children.Add(titleLabel);

                var suggestionLabel = new Label
                {
                    Margin = new Thickness(20, 0)
                };
                suggestionLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.OneWay, (IValueConverter)FindResource("GetErrorResolverSuggestionConverter")));
                suggestionLabel.TextColor = Color.FromHex("#DDDDDD");
                suggestionLabel.FontFamily = new OnPlatform<string>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = "ChronicaPro-Book.otf#ChronicaProBook" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "ChronicaPro-Book" }
                    }
                };
                layout.Children.Add(suggestionLabel);

                return layout;
            });
        }

        /// <summary>
        /// Looks in the page's dictionary first, then falls back to the application dictionary,
        /// whose indexer throws if the key is in neither.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
