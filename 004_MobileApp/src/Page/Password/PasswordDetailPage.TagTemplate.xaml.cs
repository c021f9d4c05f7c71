/*
 * Builds the chip template for the tags list of the password detail page in code, and applies it
 * whenever the binding context changes. Each chip is a gray-bordered frame holding a coloured
 * strip, the tag name and a close icon. The strip and the name bind to the item's Tag. The close
 * icon's visibility and its remove command bind through DetailPage to the page view model, because
 * each chip's own context is the tag entry, not the page model. Converters are looked up in the
 * page resources first, then in the application resources.
 */
using FFImageLoading.Svg.Forms;
using MobileApp.Controls;
using MobileApp.Page.Base;
using MobileApp.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Password
{
    public partial class PasswordDetailPage : VelrivikContentPage
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The template is set before the view model check, so chips are built even when the
            // context is not a PasswordDetailPageViewModel.
            BindableLayout.SetItemTemplate(DataTagsLayout, CreateDataTagTemplate());
            if (BindingContext is PasswordDetailPageViewModel viewModel)
            {
                // The handler rebuilds only when ForceUpdateTagsUi changes to true; a change to
                // false leaves the current chips in place.
                viewModel.PropertyChanged += (sender, args) =>
                {
                    // Tags resolved after the chips were built: a new template builds them again, so
                    // they show their names and colours.
                    if (args.PropertyName == nameof(PasswordDetailPageViewModel.ForceUpdateTagsUi) && viewModel.ForceUpdateTagsUi)
                    {
                        BindableLayout.SetItemTemplate(DataTagsLayout, CreateDataTagTemplate());
                    }
                };
            }
        }

        private IValueConverter FindConverter(string key)
        {
            // The null check covers a page without its own dictionary. A key found in neither
            // place makes the application lookup throw, and a value of another type makes the cast
            // throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;
            return (IValueConverter)Application.Current.Resources[key];
        }

        private DataTemplate CreateDataTagTemplate()
        {
            // The factory runs once per item, so each chip gets its own views, bindings and
            // converter lookups.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    BorderColor = Color.Gray,
                    CornerRadius = 5f,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0),
                    HeightRequest = 30,
                    HasShadow = false,
                    Visual = VisualMarker.Material,
                    Margin = new Thickness(0, 0, 0, 5)
                };

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Visual = VisualMarker.Material
                };

                var colorBox = new BoxView
                {
                    Margin = new Thickness(1),
                    WidthRequest = 10,
                    VerticalOptions = LayoutOptions.Fill,
                    Visual = VisualMarker.Material
                };
                colorBox.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Tag.Color", BindingMode.OneWay, FindConverter("TagColorConverter")));
                stack.Children.Add(colorBox);

                var nameLabel = new Label
                {
                    Margin = new Thickness(2, 2, 6, 2),
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Tag.Name"));
                stack.Children.Add(nameLabel);

                var closeImage = new SvgCachedImage
                {
                    Source = "resource://MobileApp.Resources.Images.Svg.ImageClose.svg",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // With DetailPage as the source, the path reads the page model. The negation shows
                // the icon only when IsReadOnly is false.
                closeImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.IsReadOnly", BindingMode.OneWay,
                        FindConverter("BoolNegationConverter"), source: DetailPage));

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.RemoveDataTagCommand", source: DetailPage));
                // The "." path passes the whole item as the parameter, so the remove command
                // receives the tapped entry.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeImage.GestureRecognizers.Add(tap);
                stack.Children.Add(closeImage);

                frame.Content = stack;
                return frame;
            });
        }
    }
}
