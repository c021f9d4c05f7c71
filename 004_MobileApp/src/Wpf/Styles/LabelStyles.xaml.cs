/*
 * Code-behind for a Xamarin.Forms resource dictionary built from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace MobileApp.Wpf.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LabelStyles : Xamarin.Forms.ResourceDictionary
	{
		public LabelStyles()
		{
			// Fills this dictionary from its XAML.
			InitializeComponent();
		}
	}
}
