using MobileApp.Helpers;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerItemsControl
    {
       
        public static readonly BindableProperty ContainerItemsProperty = BindableProperty.Create(nameof(ContainerItems), typeof(System.Collections.Generic.List<MtoContainerItem>), typeof(ContainerItemsControl), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, so entries are read-only unless the host turns this off. The callback
        /// runs only when the value actually changes, and then hides any visible one-time codes.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly),
            typeof(bool), typeof(ContainerItemsControl), true, BindingMode.OneWay,  propertyChanged: (obj, oldVal, newVal) =>
            {
                var root = obj as ContainerItemsControl;
                root?.HideAllOtpTokens();
            });

        public static readonly BindableProperty AllowHiddenPasswordEntryProperty = BindableProperty.Create(
            propertyName: nameof(AllowHiddenPasswordEntry), returnType: typeof(bool), declaringType: typeof(ContainerItemsControl), defaultValue: false);

        public static readonly BindableProperty CanShowOrHidePasswordProperty = BindableProperty.Create(
            propertyName: nameof(CanShowOrHidePassword), returnType: typeof(bool), declaringType: typeof(ContainerItemsControl), defaultValue: true);

        /// <summary>
        /// Defaults to false. Hides visible one-time codes whenever the value changes, in either
        /// direction.
        /// </summary>
        public static readonly BindableProperty ForceStopOtpRefreshProperty = BindableProperty.Create(
            propertyName: nameof(ForceStopOtpRefresh), returnType: typeof(bool), declaringType: typeof(ContainerItemsControl), propertyChanged: (obj, oldVal, newVal) =>
             {
                 var root = obj as ContainerItemsControl;
                 root?.HideAllOtpTokens();
             });

        public ContainerItemsControl()
        {
            InitializeComponent();
        }
        public System.Collections.Generic.List<MtoContainerItem> ContainerItems {
            get { return (System.Collections.Generic.List<MtoContainerItem>)GetValue(ContainerItemsProperty); }
            set
            {
                // Only this CLR setter rebuilds the children. A binding or direct SetValue call on
                // ContainerItemsProperty stores the list without creating any entries.
                SetValue(ContainerItemsProperty, value);
                // Clearing first stops a repeated assignment from adding duplicate entries.
                Stack.Children.Clear();
                // Booleans are boxed at this moment, so each child keeps the settings that applied
                // when the list was assigned. Later changes to these properties do not reach the
                // existing children. The array is positional, so its order is part of what the
                // ItemsControl constructor receives.
                var parentValues = new object[]
                {
                ContainerItems,
                IsReadOnly,
                AllowHiddenPasswordEntry, CanShowOrHidePassword, ForceStopOtpRefresh
                };
                // A null value throws here, after the null has already been stored and the old
                // children cleared.
                foreach (var answer in value)
                {
                    ItemsControl contentItem = new ItemsControl(parentValues);
                        contentItem.Item = answer;
                        contentItem.IsVisible = true;

                    Stack.Children.Add(contentItem);
                }

            }
        }
        /// <summary>
        /// Makes the password hidden until the user clicks an eye to show it. Default is displaying values
        /// </summary>
        public bool AllowHiddenPasswordEntry
        {
            get { return (bool)GetValue(AllowHiddenPasswordEntryProperty); }
            set { SetValue(AllowHiddenPasswordEntryProperty, value); }
        }
        /// <summary>
        /// Should values be readonly?
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public bool CanShowOrHidePassword
        {
            get { return (bool)GetValue(CanShowOrHidePasswordProperty); }
            set { SetValue(CanShowOrHidePasswordProperty, value); }
        }
        public bool ForceStopOtpRefresh
        {
            get { return (bool)GetValue(ForceStopOtpRefreshProperty); }
            set { SetValue(ForceStopOtpRefreshProperty, value); }
        }
    }
}
