/*
 * A Xamarin.Forms view that shows a settings row with a title, optional subtext and optional
 * command. It also exposes two read-only flags, HasSubText and HasCommand, which are computed from
 * the bindable properties. Because these flags are not bindable properties themselves, change
 * callbacks on SubText, Command and HideCommandBorder raise PropertyChanged for them so that XAML
 * bindings re-evaluate.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingElement : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SettingElement), default(string));

        public static readonly BindableProperty SubTextProperty =
            BindableProperty.Create(nameof(SubText), typeof(string), typeof(SettingElement), default(string), BindingMode.OneWay, propertyChanged: RefreshHasSubText);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SettingElement), default(string), BindingMode.OneWay, propertyChanged: RefreshHasCommand);

        /// <summary>
        /// Uses the same RefreshHasCommand callback as CommandProperty because HasCommand depends
        /// on both values.
        /// </summary>
        public static readonly BindableProperty HideCommandBorderProperty =
            BindableProperty.Create(nameof(HideCommandBorder), typeof(bool), typeof(SettingElement), null, BindingMode.OneWay, propertyChanged: RefreshHasCommand);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        public bool HasSubText
        {
            get
            {
                // False for null, empty or whitespace-only text such as "  ", so blank subtext
                // counts as absent.
                return !string.IsNullOrWhiteSpace(SubText);
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool HideCommandBorder
        {
            get { return (bool)GetValue(HideCommandBorderProperty); }
            set { SetValue(HideCommandBorderProperty, value); }
        }

        public bool HasCommand
        {
            get
            {
                // True only when a command is set and the border is not hidden; a set command with
                // HideCommandBorder true yields false.
                return Command != null && !HideCommandBorder;
            }
        }

        public SettingElement ()
		{
			// Builds the view from its compiled XAML.
			InitializeComponent ();
		}

		/// <summary>
		/// Static callback in the signature BindableProperty expects; the as-cast with ?. does
		/// nothing if the sender is not a SettingElement.
		/// </summary>
		private static void RefreshHasSubText(object sender, object oldValue, object newValue)
		{
			(sender as SettingElement)?.RefreshHasSubText();
		}

		private void RefreshHasSubText()
		{
			OnPropertyChanged(nameof(HasSubText));
		}

		private static void RefreshHasCommand(object sender, object oldValue, object newValue)
		{
			(sender as SettingElement)?.RefreshHasCommand();
		}

		private void RefreshHasCommand()
		{
			OnPropertyChanged(nameof(HasCommand));
		}
	}
}
