using MobileApp.Wpf.TemplateSelectors;
using MobileApp.Utils.Converter;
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
        /// Constructor
        /// </summary>
        public ContainerItemsControl()
        {
            InitializeComponent();
        }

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
            errorImageStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            errorImageStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            errorImageStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });
            Resources.Add("ErrorImageStyle", errorImageStyle);

            var fontFamily = new OnPlatform<string>();
            fontFamily.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "ChronicaPro-Light" });
            fontFamily.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "ChronicaPro-Light.otf#ChronicaPro-Light" });

            var itemNameLabelStyle = new Style(typeof(Label));
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.MaxLinesProperty, Value = 1 });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            itemNameLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            itemNameLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = fontFamily });
            Resources.Add("ItemNameLabelStyle", itemNameLabelStyle);

            var itemPlausibilityError = new Style(typeof(Label));
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap });
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.PaleVioletRed });
            itemPlausibilityError.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            itemPlausibilityError.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            Resources.Add("ItemPlausibilityError", itemPlausibilityError);

            var textTemplate = new DataTemplate(LoadContainerItemTextTemplate);
            Resources.Add("ContainerItemTextTemplate", textTemplate);
            var passwordTemplate = new DataTemplate(LoadContainerItemPasswordTemplate);
            Resources.Add("ContainerItemPasswordTemplate", passwordTemplate);
            var checkTemplate = new DataTemplate(LoadContainerItemCheckTemplate);
            Resources.Add("ContainerItemCheckTemplate", checkTemplate);
            var dateTemplate = new DataTemplate(LoadContainerItemDateTemplate);
            Resources.Add("ContainerItemDateTemplate", dateTemplate);
            var decimalTemplate = new DataTemplate(LoadContainerItemDecimalTemplate);
            Resources.Add("ContainerItemDecimalTemplate", decimalTemplate);
            var intTemplate = new DataTemplate(LoadContainerItemIntTemplate);
            Resources.Add("ContainerItemIntTemplate", intTemplate);
            var memoTemplate = new DataTemplate(LoadContainerItemMemoTemplate);
            Resources.Add("ContainerItemMemoTemplate", memoTemplate);
            var listTemplate = new DataTemplate(LoadContainerItemListTemplate);
            Resources.Add("ContainerItemListTemplate", listTemplate);
            var headerTemplate = new DataTemplate(LoadContainerItemHeaderTemplate);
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
    }
}
