/*
 * Builds, in code, the view for a single text-valued container item and returns its root. Each
 * child is bound to the item's data context: the name label, the editable value entry, and a
 * plausibility error line. Read-only state and the value-changed command come from ItemsControl
 * rather than from the item. Styles and converters are fetched through GetStaticResource.
 */
using FFImageLoading.Svg.Forms;
using MobileApp.Utils.Behaviors;
using MobileApp.Utils.Converter;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    public partial class ContainerItemsControl : ContentView
    {
        private object LoadContainerItemTextTemplate()
        {
            var root = new StackLayout { Margin = new Thickness(30, 5, 30, 15) };

            var nameLabel = new Label { Style = (Style)GetStaticResource("ItemNameLabelStyle") };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
            root.Children.Add(nameLabel);

            // The Auto column is as wide as the error panel, and the star column gives all
            // remaining width to the entry.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") }
                }
            };

            var errorPanel = new StackLayout { Style = (Style)GetStaticResource("ErrorParentPanelStyle") };
            errorPanel.Children.Add(new SvgCachedImage { Style = (Style)GetStaticResource("ErrorImageStyle") });
            // No column is set here, so the error panel falls into column 0.
            grid.Children.Add(errorPanel);

            var entry = new CustomEntry();
            entry.SetValue(Grid.ColumnProperty, 1);
            // TwoWay makes typed text flow back into the item's Value.
            entry.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay));
            entry.VerticalOptions = LayoutOptions.Center;
            // The source is ItemsControl, so one read-only flag applies to every item built from
            // this template.
            entry.SetBinding(InputView.IsReadOnlyProperty, new Binding("IsReadOnly", source: ItemsControl));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding("Description", BindingMode.OneWay));
            entry.HeightRequest = 40;
            entry.SetBinding(InputView.KeyboardProperty, new Binding("ContainerItemType",
                converter: (IValueConverter)GetStaticResource("ContainerItemTypeKeyboardTypeConverter")));

            var textChangedBehavior = new EventToCommandBehavior();
            // "." passes the whole bound item as the command parameter, so the handler knows which
            // item changed.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                new Binding("ItemValueChangedCommand", BindingMode.OneTime, source: ItemsControl));
            textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            entry.Behaviors.Add(textChangedBehavior);
            grid.Children.Add(entry);

            root.Children.Add(grid);

            var errorLabel = new Label { Style = (Style)GetStaticResource("ItemPlausibilityError") };
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError"));
            errorLabel.SetBinding(Label.TextProperty, new Binding("Error", BindingMode.OneWay,
                (IValueConverter)GetStaticResource("PlausibilityExceptionItemToStringConverter")));
            root.Children.Add(errorLabel);

            return root;
        }

        private object GetStaticResource(string key)
        {
            // The control's own Resources are checked before application resources, so a local key
            // overrides a global one. A missing key yields null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
