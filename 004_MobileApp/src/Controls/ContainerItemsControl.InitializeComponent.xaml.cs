/*
 * Builds ContainerItemsControl's content in code. It puts converters, colors and styles into
 * Resources, makes one data template per container item type, and adds a
 * ContainerItemTypeTemplateSelector that picks among those templates. An ItemsStack is bound to
 * the control's ContainerItems and ItemTapedCommand. The text, password, int, list and OTP
 * templates are factory delegates that run only when the stack creates an item, so they can use
 * the ItemsControl field and the styles already registered. The password and list templates share
 * CreateNamedItemLayout and bind their editor partly to the item and partly to the control.
 */
using MobileApp.Wpf.TemplateSelectors;
using MobileApp.Utils.Converter;
using OfflineAccessDataLayer.Database.MtoEntity;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    /// <summary>
    /// Contol for ContainerItem
    /// </summary>
    public partial class ContainerItemsControl : ContentView
    {
        /// <summary>
        /// The control itself and its item stack, under the names the templates bind to.
        /// </summary>
        private ContainerItemsControl ItemsControl;
        private ItemsStack Stack;

        /// <summary>
        /// Builds in code the same named elements, resources and bindings a XAML file would;
        /// templates are registered before the selector that references them, and the stack is
        /// bound last.
        /// </summary>
        private void InitializeComponent()
        {
            var stack = new ItemsStack();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ItemsControl", this);
            if (StyleId == null)
            {
                StyleId = "ItemsControl";
            }
            nameScope.RegisterName("Stack", stack);
            if (stack.StyleId == null)
            {
                stack.StyleId = "Stack";
            }
            ItemsControl = this;
            Stack = stack;

            Resources.Add("BoolNegationConverter", new BoolNegationConverter());
            Resources.Add("BoolVisibilityConverter", new BoolVisibilityConverter());
            Resources.Add("PlausibilityExceptionItemToStringConverter", new PlausibilityExceptionItemToStringConverter());
            Resources.Add("ContainerItemTypeKeyboardTypeConverter", new ContainerItemTypeKeyboardTypeConverter());
            Resources.Add("OtpValidityOver10SecondsColor", Color.LimeGreen);
            Resources.Add("OtpValidityUnder10SecondsColor", Color.Orange);

            var errorParentPanelStyle = new Style(typeof(StackLayout));
            errorParentPanelStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            errorParentPanelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            errorParentPanelStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = new Binding("HasError", BindingMode.OneWay) });
            Resources.Add("ErrorParentPanelStyle", errorParentPanelStyle);

            var errorImageStyle = new Style(typeof(SvgCachedImage));
            errorImageStyle.Setters.Add(new Setter { Property = CachedImage.SourceProperty, Value = "resource://MobileApp.Resources.Images.Svg.ImagePlausiErrorSignal.svg" });
            errorImageStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d });
            errorImageStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d });
            errorImageStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            errorImageStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            errorImageStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });
            Resources.Add("ErrorImageStyle", errorImageStyle);

            var fontFamily = new OnPlatform<string>();
            fontFamily.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "ChronicaPro-Light" });
            fontFamily.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "ChronicaPro-Light.otf#ChronicaPro-Light" });

            var itemNameLabelStyle = new Style(typeof(Label));
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.MaxLinesProperty, Value = 1 });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = fontFamily });
            Resources.Add("ItemNameLabelStyle", itemNameLabelStyle);

            var itemPlausibilityError = new Style(typeof(Label));
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap });
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.PaleVioletRed });
            itemPlausibilityError.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            Resources.Add("ItemPlausibilityError", itemPlausibilityError);

            var textTemplate = new DataTemplate(LoadContainerItemTextTemplate);
            Resources.Add("ContainerItemTextTemplate", textTemplate);
            var passwordTemplate = new DataTemplate(LoadContainerItemPasswordTemplate);
            Resources.Add("ContainerItemPasswordTemplate", passwordTemplate);
            var checkTemplate = LoadContainerItemCheckTemplate();
            Resources.Add("ContainerItemCheckTemplate", checkTemplate);
            var dateTemplate = LoadContainerItemDateTemplate();
            Resources.Add("ContainerItemDateTemplate", dateTemplate);
            var decimalTemplate = LoadContainerItemDecimalTemplate();
            Resources.Add("ContainerItemDecimalTemplate", decimalTemplate);
            var intTemplate = new DataTemplate(LoadContainerItemIntTemplate);
            Resources.Add("ContainerItemIntTemplate", intTemplate);
            var memoTemplate = LoadContainerItemMemoTemplate();
            Resources.Add("ContainerItemMemoTemplate", memoTemplate);
            var listTemplate = new DataTemplate(LoadContainerItemListTemplate);
            Resources.Add("ContainerItemListTemplate", listTemplate);
            var headerTemplate = LoadContainerItemHeaderTemplate();
            Resources.Add("ContainerItemHeaderTemplate", headerTemplate);
            var otpTemplate = new DataTemplate(LoadContainerItemOtpTemplate);
            Resources.Add("ContainerItemOtpTemplate", otpTemplate);

            var templateSelector = new ContainerItemTypeTemplateSelector
            {
                TextTemplate = textTemplate,
                PasswordTemplate = passwordTemplate,
                CheckTemplate = checkTemplate,
                DateTemplate = dateTemplate,
                DecimalTemplate = decimalTemplate,
                IntTemplate = intTemplate,
                MemoTemplate = memoTemplate,
                ListTemplate = listTemplate,
                HeaderTemplate = headerTemplate,
                OtpTemplate = otpTemplate
            };
            Resources.Add("ContainerItemTypeTemplateSelector", templateSelector);

            stack.ItemTemplate = templateSelector;
            stack.SetValue(ItemsStack.OrientationProperty, StackOrientation.Vertical);
            stack.SetBinding(ItemsStack.ItemTapCommandProperty, new Binding("ItemTapedCommand", BindingMode.OneTime, source: this));
            stack.SetBinding(ItemsStack.ItemsProperty, new Binding("ContainerItems", source: this));

            Content = stack;
        }

        /// <summary>
        /// A password: name, error mark and the password editor, whose reveal, hide and generate
        /// commands and read-only state come from the control.
        /// </summary>
        private object LoadContainerItemPasswordTemplate()
        {
            // The grid already sits inside root, so children added to it need only a column;
            // without Grid.SetColumn they land in column 0.
            var root = CreateNamedItemLayout(out Grid grid);

            // These values match ErrorParentPanelStyle and ErrorImageStyle but are set inline, so
            // edits to those styles do not reach the password template.
            var errorPanel = new StackLayout { HeightRequest = 40, BackgroundColor = Color.White };
            errorPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError"));
            errorPanel.Children.Add(new SvgCachedImage
            {
                Source = "resource://MobileApp.Resources.Images.Svg.ImagePlausiErrorSignal.svg",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 0, 0)
            });
            grid.Children.Add(errorPanel);

            var passwordEdit = new PasswordEditControl { ShowPasswordQuality = true };
            Grid.SetColumn(passwordEdit, 1);
            // The TwoWay bindings here and below let the editor write quality, visibility and
            // password text back into the item.
            passwordEdit.SetBinding(PasswordEditControl.PasswordQualityProperty, new Binding("Quality", BindingMode.TwoWay));
            // Bindings with source ItemsControl read control-wide state, and the rest read the
            // current item, so a change to IsReadOnly or to a command applies to every password
            // row at once.
            passwordEdit.SetBinding(PasswordEditControl.IsReadonlyProperty, new Binding("IsReadOnly", source: ItemsControl));
            passwordEdit.SetBinding(PasswordEditControl.AllowHiddenPasswordEntryProperty, new Binding("AllowHiddenPasswordEntry", source: ItemsControl));
            passwordEdit.SetBinding(PasswordEditControl.IsPasswordVisibleProperty, new Binding("ShowPasswordValue", BindingMode.TwoWay));
            passwordEdit.SetBinding(PasswordEditControl.PasswordTextProperty, new Binding("PasswordValue", BindingMode.TwoWay));
            // The "." path hands the whole item to the editor, not one of its properties.
            passwordEdit.SetBinding(PasswordEditControl.ContainerItemProperty, new Binding("."));
            passwordEdit.SetBinding(PasswordEditControl.RevealCommandProperty, new Binding("DecryptCommand", source: ItemsControl));
            passwordEdit.SetBinding(PasswordEditControl.HidePasswordCommandProperty, new Binding("HidePasswordCommand", source: ItemsControl));
            passwordEdit.SetBinding(PasswordEditControl.GeneratePasswordCommandProperty, new Binding("GeneratePasswordCommand", source: ItemsControl));
            passwordEdit.SetBinding(PasswordEditControl.CanShowOrHidePasswordProperty, new Binding("CanShowOrHidePassword", source: ItemsControl));
            // For Note items the trigger turns IsMultiline on; for any other type the property
            // keeps its default.
            var multilineTrigger = new DataTrigger(typeof(PasswordEditControl))
            {
                Binding = new Binding("ContainerItemType", BindingMode.OneWay),
                Value = MtoContainerItemType.Note
            };
            multilineTrigger.Setters.Add(new Setter { Property = PasswordEditControl.IsMultilineProperty, Value = true });
            passwordEdit.Style = new Style(typeof(PasswordEditControl)) { Triggers = { multilineTrigger } };
            grid.Children.Add(passwordEdit);
            return root;
        }

        /// <summary>
        /// A list item: name, error mark and a picker over the item's list entries; the picker is
        /// disabled while the control is read-only.
        /// </summary>
        private object LoadContainerItemListTemplate()
        {
            var root = CreateNamedItemLayout(out Grid grid);

            // This style carries the HasError visibility binding, so the panel hides and shows
            // just like the inline one in the password template.
            var errorPanel = new StackLayout { Style = FindStyle("ErrorParentPanelStyle") };
            errorPanel.Children.Add(new SvgCachedImage { Style = FindStyle("ErrorImageStyle") });
            grid.Children.Add(errorPanel);

            var picker = new CustomPicker { VerticalOptions = LayoutOptions.Center, HeightRequest = 40 };
            Grid.SetColumn(picker, 1);
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("ListItems", BindingMode.OneWay));
            // TwoWay, so choosing an entry writes it to the item's Value.
            picker.SetBinding(Picker.SelectedItemProperty, new Binding("Value", BindingMode.TwoWay));
            // Example: IsReadOnly true on the control becomes IsEnabled false through the negation
            // converter, so the picker cannot be changed.
            picker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsReadOnly", converter: (IValueConverter)Resources["BoolNegationConverter"], source: ItemsControl));
            grid.Children.Add(picker);
            return root;
        }

        /// <summary>
        /// The frame of the password and list templates: the item's name above a grid whose first
        /// column takes the error mark and whose second the value.
        /// </summary>
        private StackLayout CreateNamedItemLayout(out Grid grid)
        {
            var root = new StackLayout { Margin = new Thickness(30, 5, 30, 15) };

            var nameLabel = new Label { Style = FindStyle("ItemNameLabelStyle") };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
            root.Children.Add(nameLabel);

            // The Auto column sizes to the error panel, whose 30-wide image plus 5 left margin
            // make it about 35 units wide while an error shows; the Star column gives the value
            // the remaining width.
            grid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            root.Children.Add(grid);
            return root;
        }
    }
}
