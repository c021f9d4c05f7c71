using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// Shows Item through ItemTemplate (a DataTemplateSelector picks the template for the item);
    /// the created view gets Item as its BindingContext. No item, no template or an empty template
    /// shows nothing.
    /// </summary>
    public class ContentControl : ContentView
    {
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(
            nameof(Item), typeof(object), typeof(ContentControl), null, propertyChanged: OnItemOrTemplateChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(ContentControl), null, propertyChanged: OnItemOrTemplateChanged);

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private static void OnItemOrTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContentControl)bindable;
            var template = control.ItemTemplate;
            if (control.Item == null || template == null)
            {
                control.Content = null;
                return;
            }

            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(control.Item, control);

            Xamarin.Forms.View view;
            try
            {
                view = template?.CreateContent() as Xamarin.Forms.View;
            }
            catch (System.InvalidOperationException)
            {
                // An empty DataTemplate (a selector's answer for an item without a template of its
                // own) has no content to create.
                view = null;
            }

            if (view != null)
                view.BindingContext = control.Item;
            control.Content = view;
        }
    }
}
