/*
 * Builds the two row templates used by ContainerItemsControl, one showing an item's name over a
 * switch and one showing the name over a date picker with an error icon beside it. Each template
 * binds its input two-way to the row item's value and binds InputTransparent to IsReadOnly on the
 * element named "ItemsControl". Styles are resolved by FindTemplateStyle, which searches this
 * control and its ancestors before falling back to application resources.
 */
using FFImageLoading.Svg.Forms;
using MobileApp.Utils;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    using Xamarin.Forms;

    public partial class ContainerItemsControl : ContentView
    {
        private DataTemplate LoadContainerItemCheckTemplate()
        {
            // The factory runs once for each row view created, so every row gets its own controls,
            // and the style lookup runs at that time against the current Parent chain.
            return new DataTemplate(() =>
            {
                var panel = new StackLayout
                {
                    Margin = new Thickness(30, 5, 30, 15)
                };

                var nameLabel = new Label
                {
                    Style = FindTemplateStyle("ItemNameLabelStyle")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
                panel.Children.Add(nameLabel);

                var valueSwitch = new Switch
                {
                    VerticalOptions = LayoutOptions.Center,
                    OnColor = Color.FromRgb(111, 177, 0)
                };
                // The two-way binding writes each toggle back to the row item's ValueBool.
                valueSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ValueBool", BindingMode.TwoWay));
                // When IsReadOnly is true, the switch ignores touches but still shows the bound
                // value.
                valueSwitch.SetBinding(VisualElement.InputTransparentProperty,
                    new Binding("IsReadOnly", source: this.FindByName<object>("ItemsControl")));
                panel.Children.Add(valueSwitch);

                return panel;
            });
        }

        private DataTemplate LoadContainerItemDateTemplate()
        {
            return new DataTemplate(() =>
            {
                var panel = new StackLayout
                {
                    Margin = new Thickness(30, 5, 30, 15)
                };

                var nameLabel = new Label
                {
                    Style = FindTemplateStyle("ItemNameLabelStyle")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
                panel.Children.Add(nameLabel);

                var grid = new Grid
                {
                    ColumnSpacing = 0
                };
                // Column 0 sizes to the error panel, which has no Grid.SetColumn and so stays in
                // column 0; column 1 takes the remaining width for the picker.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var errorPanel = new StackLayout
                {
                    Style = FindTemplateStyle("ErrorParentPanelStyle")
                };
                var errorImage = new SvgCachedImage
                {
                    Style = FindTemplateStyle("ErrorImageStyle")
                };
                errorPanel.Children.Add(errorImage);
                grid.Children.Add(errorPanel);

                var datePicker = new CustomDatePicker
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 40
                };
                Grid.SetColumn(datePicker, 1);
                // Picking a date writes it back to the row item's ValueDate through the two-way
                // binding.
                datePicker.SetBinding(CustomDatePicker.NullableDateProperty, new Binding("ValueDate", BindingMode.TwoWay));
                datePicker.SetBinding(VisualElement.InputTransparentProperty,
                    new Binding("IsReadOnly", source: this.FindByName<object>("ItemsControl")));
                grid.Children.Add(datePicker);

                panel.Children.Add(grid);

                return panel;
            });
        }

        private Style FindTemplateStyle(string key)
        {
            Element element = this;
            // The nearest match wins: if both this control and the application define
            // "ItemNameLabelStyle", this control's copy is returned.
            while (element != null)
            {
                if (element is VisualElement visual && visual.Resources != null
                    && visual.Resources.TryGetValue(key, out var value))
                {
                    // A resource found under the key that is not a Style yields null, and the
                    // search stops here instead of continuing to ancestors.
                    return value as Style;
                }
                element = element.Parent;
            }

            // Application resources are checked only after the whole parent chain has no match.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var applicationValue))
            {
                return applicationValue as Style;
            }

            return null;
        }
    }
}
