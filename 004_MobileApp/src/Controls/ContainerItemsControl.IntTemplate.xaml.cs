/*
 * Builds the view for one integer-valued item in code: a name label above a two-column grid
 * holding an error icon panel and a whole-number entry. Name, value and placeholder bind to the
 * item's binding context, while read-only state binds to ItemsControl.
 */
using FFImageLoading.Svg.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    public partial class ContainerItemsControl : ContentView
    {
        private Xamarin.Forms.View LoadContainerItemIntTemplate()
        {
            var itemPanel = new StackLayout { Margin = new Thickness(30, 5, 30, 15) };

            var nameLabel = new Label { Style = FindStyle("ItemNameLabelStyle") };
            nameLabel.SetBinding(Label.TextProperty, "Name", BindingMode.OneWay);
            itemPanel.Children.Add(nameLabel);

            var valueGrid = new Grid { ColumnSpacing = 0 };
            // The Auto column fits the error panel, which stays in default column 0; the Star
            // column gives the entry all remaining width.
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var errorPanel = new StackLayout { Style = FindStyle("ErrorParentPanelStyle") };
            errorPanel.Children.Add(new SvgCachedImage { Style = FindStyle("ErrorImageStyle") });
            valueGrid.Children.Add(errorPanel);

            var valueEntry = new NumberEntry();
            valueEntry.SetValue(Grid.ColumnProperty, 1);
            // Whole numbers only, with a step of 1, even though the bound property is decimal.
            valueEntry.SetValue(NumberEntry.IsDecimalProperty, false);
            // Explicit source, so every item follows ItemsControl's read-only flag rather than its
            // own.
            valueEntry.SetBinding(NumberEntry.IsReadonlyProperty, new Binding("IsReadOnly", source: ItemsControl));
            // TwoWay, so user edits are written back to the item's ValueDecimal.
            valueEntry.SetBinding(NumberEntry.ValueProperty, "ValueDecimal", BindingMode.TwoWay);
            valueEntry.SetValue(NumberEntry.StepProperty, 1m);
            valueEntry.SetBinding(NumberEntry.PlaceholderProperty, "Description", BindingMode.OneWay);
            valueGrid.Children.Add(valueEntry);

            itemPanel.Children.Add(valueGrid);
            return itemPanel;
        }
    }
}
