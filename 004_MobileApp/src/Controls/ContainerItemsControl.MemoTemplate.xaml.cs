/*
 * Builds a data template for memo-style items: a name label above a row holding an error icon
 * panel and a multi-line editor. The editor binds two-way to the item's Value, takes its
 * placeholder from Description, and takes its read-only state from ItemsControl rather than from
 * the item. Styles are resolved by FindStyle, which checks this view's resources before the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OfflineAccessDataLayer.Database.MtoEntity;
using MobileApp.Utils;
using FFImageLoading.Svg.Forms;

namespace MobileApp.Controls
{
    public partial class ContainerItemsControl : ContentView
    {
        private DataTemplate LoadContainerItemMemoTemplate()
        {
            // The factory runs for each item view created, so every item gets its own controls,
            // and bindings without a source resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var itemPanel = new StackLayout
                {
                    Margin = new Thickness(30d, 5d, 30d, 15d)
                };

                var nameLabel = new Label
                {
                    Style = FindStyle("ItemNameLabelStyle")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
                itemPanel.Children.Add(nameLabel);

                var valueGrid = new Grid
                {
                    ColumnSpacing = 0d
                };
                // Column 0 sizes to the error panel and column 1 takes all remaining width for the
                // editor.
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

                var errorPanel = new StackLayout
                {
                    Style = FindStyle("ErrorParentPanelStyle")
                };
                var errorImage = new SvgCachedImage
                {
                    Style = FindStyle("ErrorImageStyle")
                };
                errorPanel.Children.Add(errorImage);
                // No column is set, so the error panel stays in column 0.
                valueGrid.Children.Add(errorPanel);

                var valueEditor = new CustomEditor();
                Grid.SetColumn(valueEditor, 1);
                valueEditor.SetBinding(Editor.TextProperty, new Binding("Value", BindingMode.TwoWay));
                valueEditor.VerticalOptions = LayoutOptions.Center;
                valueEditor.SetBinding(InputView.IsReadOnlyProperty, new Binding("IsReadOnly", source: ItemsControl));
                // The editor resizes as its text changes.
                valueEditor.AutoSize = EditorAutoSizeOption.TextChanges;
                valueEditor.SetBinding(Editor.PlaceholderProperty, new Binding("Description", BindingMode.OneWay));
                valueEditor.MinimumHeightRequest = 40d;
                valueGrid.Children.Add(valueEditor);

                itemPanel.Children.Add(valueGrid);
                return itemPanel;
            });
        }

        private Style FindStyle(string key)
        {
            // Local resources win over application resources for the same key. A non-Style value
            // becomes null through the as cast, and a key missing from both also yields null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
