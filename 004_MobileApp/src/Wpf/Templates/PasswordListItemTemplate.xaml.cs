using Xamarin.Forms.Xaml;

namespace MobileApp.Wpf.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordListItemTemplate : Xamarin.Forms.ResourceDictionary
	{
		public PasswordListItemTemplate()
		{
			// Merged by App.xaml after the colour and label styles it refers to.
			InitializeComponent();
		}
	}
}
