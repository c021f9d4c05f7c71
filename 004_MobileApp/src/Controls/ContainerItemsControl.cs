/*
 * Builds the data template for decimal items. Each item gets its Name as a heading, then a
 * two-column row with an error icon panel in the auto-width column and a decimal NumberEntry
 * filling the star column.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace MobileApp.Controls
{
	public partial class ContainerItemsControl : ContentView
	{
		private DataTemplate LoadContainerItemDecimalTemplate()
		{
			// The factory runs once per realized item, so each item gets its own controls, and
			// bindings without a source resolve against that item.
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
				valueGrid.Children.Add(errorPanel);

				var valueEntry = new NumberEntry();
				valueEntry.SetValue(Grid.ColumnProperty, 1);
				valueEntry.SetValue(NumberEntry.IsDecimalProperty, true);
				// Read-only state comes from the element named "ItemsControl", which is looked up
				// when each item is built, not from the item.
				valueEntry.SetBinding(NumberEntry.IsReadonlyProperty, new Binding("IsReadOnly", source: this.FindByName<Element>("ItemsControl")));
				// TwoWay, so edits in the entry are written back to the item's ValueDecimal.
				valueEntry.SetBinding(NumberEntry.ValueProperty, new Binding("ValueDecimal", BindingMode.TwoWay));
				valueEntry.SetValue(NumberEntry.StepProperty, 0.01m);
				valueEntry.SetBinding(NumberEntry.PlaceholderProperty, new Binding("Description", BindingMode.OneWay));
				valueGrid.Children.Add(valueEntry);

				itemPanel.Children.Add(valueGrid);
				return itemPanel;
			});
		}
	}
}
