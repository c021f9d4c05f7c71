/*
 * Builds the control's shown content from two bindable properties. A change to either Items or
 * ParentValues runs OnPropertiesChanged. When Items is null, that method shows the Stack;
 * otherwise it shows a newly built zero-spacing StackLayout holding each Items view in collection
 * order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    public partial class ContainerItemsControl : ContentView
    {
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items),
            typeof(ObservableCollection<ContentView>),
            typeof(ContainerItemsControl),
            default(ObservableCollection<ContentView>),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (ContainerItemsControl)bindable;
                // Only assigning a different Items collection reaches this call. Adding or
                // removing views inside the same ObservableCollection does not rebuild the
                // content, because no CollectionChanged handler is attached.
                control.OnPropertiesChanged();
            });

        public static readonly BindableProperty ParentValuesProperty = BindableProperty.Create(
            nameof(ParentValues),
            typeof(object),
            typeof(ContainerItemsControl),
            default(List<object>),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (ContainerItemsControl)bindable;
                control.OnPropertiesChanged();
            });


        public ObservableCollection<ContentView> Items
        {
            get { return (ObservableCollection<ContentView>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public object ParentValues
        {
            get
            {
                return GetValue(ParentValuesProperty);
            }
            set
            {
                SetValue(ParentValuesProperty, value);
            }
        }

        /// <summary>
        /// Views given through Items stand one below the other in place of the templated item
        /// stack; without them the stack of ContainerItems is shown again.
        /// </summary>
        private void OnPropertiesChanged()
        {
            if (Items == null)
            {
                Content = Stack;
                return;
            }

            // A new layout is made on every call, so the layout from an earlier call is not
            // reused. A spacing of 0 leaves no gap between the views.
            var itemsLayout = new StackLayout { Spacing = 0 };
            foreach (var item in Items)
            {
                itemsLayout.Children.Add(item);
            }

            Content = itemsLayout;
        }
    }
}
