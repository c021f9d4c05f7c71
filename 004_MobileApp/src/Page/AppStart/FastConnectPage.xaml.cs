/*
 * Builds the fast-connect start page. It binds a FastConnectPageViewModel that receives the
 * back-navigation flag, then adjusts the grid layout by device idiom. On tablets, the IP panel and
 * the QR scan panel sit side by side with a vertical separator between them. Other idioms keep the
 * panel placement declared in XAML and only turn the separator into a horizontal line.
 */
using MobileApp.Utils.Design;
using MobileApp.ViewModel.AppStart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.AppStart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastConnectPage : ContentPage
    {
        public FastConnectPage(bool backNavigationAllowed = false)
        {
            // Must run first, because it creates the named grid elements that
            // InitializeByDeviceType repositions.
            InitializeComponent();
            BindingContext = new FastConnectPageViewModel(backNavigationAllowed);
            InitializeByDeviceType();
        }

        private void InitializeByDeviceType()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    // The star-sized first row takes the spare height, while the last row only
                    // grows to fit its content.
                    FirstRowDefinition.Height = GridLength.Star;
                    LastRowDefinition.Height = GridLength.Auto;

                    // All three elements span rows 2 to 5, in columns 0, 1 and 2, so they sit side
                    // by side.
                    IpConnectPanel.SetValue(Grid.ColumnProperty, 0);
                    IpConnectPanel.SetValue(Grid.ColumnSpanProperty, 1);
                    IpConnectPanel.SetValue(Grid.RowProperty, 2);
                    IpConnectPanel.SetValue(Grid.RowSpanProperty, 4);
                    
                    ConnectMethodSeparator.SetValue(Grid.ColumnProperty, 1);
                    ConnectMethodSeparator.SetValue(Grid.ColumnSpanProperty, 1);
                    ConnectMethodSeparator.SetValue(Grid.RowProperty, 2);
                    ConnectMethodSeparator.SetValue(Grid.RowSpanProperty, 4);
                    ConnectMethodSeparator.HorizontalOptions = LayoutOptions.Start;
                    ConnectMethodSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
                    // At one unit wide and filling vertically, the separator draws as a vertical
                    // divider between the two panels.
                    ConnectMethodSeparator.WidthRequest = 1;

                    QrCodeScanPanel.SetValue(Grid.ColumnProperty, 2);
                    QrCodeScanPanel.SetValue(Grid.ColumnSpanProperty, 1);
                    QrCodeScanPanel.SetValue(Grid.RowProperty, 2);
                    QrCodeScanPanel.SetValue(Grid.RowSpanProperty, 4);
                    break;
                default:
                    // On non-tablets the separator becomes a one-unit-high line stretched across
                    // the width.
                    ConnectMethodSeparator.HorizontalOptions = LayoutOptions.FillAndExpand;
                    ConnectMethodSeparator.VerticalOptions = LayoutOptions.Start;
                    ConnectMethodSeparator.HeightRequest = 1;
                    break;
            }
        }
    }
}
