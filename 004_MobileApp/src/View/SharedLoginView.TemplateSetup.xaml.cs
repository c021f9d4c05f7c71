/*
 * Builds the content of this view's templates in code. After InitializeComponent loads the XAML
 * resources, each template's LoadTemplate is replaced. The requirement template yields a styled
 * button that sends its item to a command on the ancestor SharedLoginViewModel. Colors come from
 * FindResource, which checks the view's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using MobileApp.ViewModel;

namespace MobileApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SharedLoginView : ContentView
	{
		public SharedLoginView ()
		{
			// Must run first, because the template lookups below read resources that this call
			// loads.
			InitializeComponent ();

			// The XAML declares these templates empty; their content is built in code (.NewPassword, .TemplateSetup).
			((IDataTemplate)Resources["ChangePasswordTemplate"]).LoadTemplate = LoadDataTemplate;
			((IDataTemplate)Resources["SetupNewOfflineDbPasswordTemplate"]).LoadTemplate = LoadDataTemplate;
			((IDataTemplate)Resources["LoginSelectionItem"]).LoadTemplate = LoadRequirementButtonTemplate;
		}

		private object LoadRequirementButtonTemplate ()
		{
			var button = new Button ();
			button.SetBinding (Button.TextProperty, new Binding ("Name", BindingMode.OneWay));
			button.FontSize = 16;
			button.TextColor = (Color)FindResource ("SecondaryColor");
			button.CornerRadius = 0;
			button.BorderWidth = 1;
			button.BorderColor = (Color)FindResource ("SecondaryColor");
			button.FontAttributes = FontAttributes.Bold;
			// The button's own context is the item, so the command comes from the nearest ancestor
			// context of type SharedLoginViewModel.
			button.SetBinding (Button.CommandProperty, new Binding (
				"SelectRequirementCommand",
				BindingMode.OneTime,
				source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (SharedLoginViewModel))));
			// The path "." passes the bound item itself as the command parameter.
			button.SetBinding (Button.CommandParameterProperty, new Binding ("."));
			button.BackgroundColor = (Color)FindResource ("ButtonColor");
			return button;
		}

		private object FindResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			// If the key is in neither dictionary, this indexer throws KeyNotFoundException.
			return Application.Current.Resources[key];
		}
	}
}
