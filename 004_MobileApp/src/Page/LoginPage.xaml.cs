/*
 * Code-behind for a login screen. The constructor builds the XAML-defined layout, attaches a view
 * model that receives the back-navigation flag, and then adjusts the layout for the device type.
 * On tablets, the password and biometric panels sit side by side with a vertical separator between
 * them. On other devices, the separator becomes a horizontal line and the icon is smaller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage
    {
        private const double IconTabletSize = 200;
        private const double IconPhoneSize = 120;

        public LoginPage(bool backNavigationAllowed = false)
        {
            // This must run first, because the named elements changed below are created here.
            InitializeComponent();

            BindingContext = new ViewModel.LoginPageViewModel(backNavigationAllowed);

            InitializeByDeviceType();
        }

        private void InitializeByDeviceType()
        {
            // Any idiom other than Tablet, such as phone or desktop, keeps the grid positions set
            // in XAML.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                PasswordSafeIconImage.HeightRequest = IconTabletSize;
                PasswordSafeIconImage.Margin = new Thickness(0, 30, 0, 0);
                // Adds 30 to the existing bottom padding and keeps the other sides, so a bottom of
                // 10 becomes 40.
                HeadPanel.Padding = new Thickness(HeadPanel.Padding.Left, HeadPanel.Padding.Top, HeadPanel.Padding.Right, HeadPanel.Padding.Bottom + 30);
                LastRowDefinition.Height = GridLength.Auto;
                // Columns 0, 1 and 2 hold the password panel, the separator and the biometric
                // panel, and each spans rows 2 to 5.
                PasswordLoginPanel.SetValue(Grid.ColumnProperty, 0);
                PasswordLoginPanel.SetValue(Grid.ColumnSpanProperty, 1);
                PasswordLoginPanel.SetValue(Grid.RowProperty, 2);
                PasswordLoginPanel.SetValue(Grid.RowSpanProperty, 4);
                LoginMethodSeparator.SetValue(Grid.ColumnProperty, 1);
                LoginMethodSeparator.SetValue(Grid.ColumnSpanProperty, 1);
                LoginMethodSeparator.SetValue(Grid.RowProperty, 2);
                LoginMethodSeparator.SetValue(Grid.RowSpanProperty, 4);
                LoginMethodSeparator.HorizontalOptions = LayoutOptions.Start;
                LoginMethodSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
                // A width of 1 with vertical fill draws the separator as a thin vertical line.
                LoginMethodSeparator.WidthRequest = 1;
                BiometricAuthPanel.SetValue(Grid.ColumnProperty, 2);
                BiometricAuthPanel.SetValue(Grid.ColumnSpanProperty, 1);
                BiometricAuthPanel.SetValue(Grid.RowProperty, 2);
                BiometricAuthPanel.SetValue(Grid.RowSpanProperty, 4);
            }
            else
            {
                PasswordSafeIconImage.HeightRequest = IconPhoneSize;
                LoginMethodSeparator.HorizontalOptions = LayoutOptions.FillAndExpand;
                LoginMethodSeparator.VerticalOptions = LayoutOptions.Start;
                LoginMethodSeparator.HeightRequest = 1;
            }
        }
    }
}
