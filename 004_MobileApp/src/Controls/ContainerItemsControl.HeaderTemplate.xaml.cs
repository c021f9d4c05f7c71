/*
 * Builds, in code, the group header template for ContainerItemsControl: each header is a vertical
 * stack with a one-unit white separator line above a label showing the group's Name. The label's
 * font family is picked per runtime platform.
 */
using MobileApp.Resources;
using MobileApp.Resources.Images;
using MobileApp.Utils;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    public partial class ContainerItemsControl : ContentView
    {
        private DataTemplate LoadContainerItemHeaderTemplate()
        {
            // The factory runs once for every header the list creates, so each header gets its own
            // views.
            return new DataTemplate(CreateGroupHeaderView);
        }

        private static object CreateGroupHeaderView()
        {
            var container = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0d,
                Margin = new Thickness(0d, 5d, 0d, 15d)
            };

            var separator = new StackLayout
            {
                HeightRequest = 1d,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0d, 0d, 0d, 15d)
            };
            container.Children.Add(separator);

            var nameLabel = new Label();
            // A one-way binding to the header's binding context, so the label only reads Name.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
            nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // The local FontSize and FontFamily set below take precedence over any matching
            // setters in this style.
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "HeaderTextStyle");
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            nameLabel.Margin = new Thickness(30d, 0d, 30d, 0d);
            nameLabel.FontFamily = GetHeaderFontFamily();
            container.Children.Add(nameLabel);

            return container;
        }

        private static string GetHeaderFontFamily()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "ChronicaPro-Bold";
                case Device.Android:
                    // On Android the font is referenced by its file name, then '#' and the font
                    // name.
                    return "ChronicaPro-Bold.otf#ChronicaPro-Bold";
                default:
                    // Null leaves the label on the platform's default font.
                    return null;
            }
        }
    }
}
