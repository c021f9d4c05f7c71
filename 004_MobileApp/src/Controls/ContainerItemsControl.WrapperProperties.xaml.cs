/*
 * Wraps the control's bindable properties. The ContainerItems setter stores the list, then
 * rebuilds the Stack layout with one visible ItemsControl per item, giving each one array holding
 * the list and the four flag properties. The flag properties only read and write their bindable
 * values and never rebuild the children themselves.
 */
using MobileApp.Helpers;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerItemsControl
    {
       
        public ContainerItemsControl()
        {
            InitializeComponent();
        }
        public System.Collections.Generic.List<MtoContainerItem> ContainerItems {
            get { return (System.Collections.Generic.List<MtoContainerItem>)GetValue(ContainerItemsProperty); }
            set
            {
                SetValue(ContainerItemsProperty, value);
                // Clearing first keeps children from an earlier list from piling up when the list
                // is set again.
                Stack.Children.Clear();
                // The flags are read at this moment, so they reach the children only if set before
                // ContainerItems, and a later flag change is not passed on.
                var parentValues = new object[]
                {
                ContainerItems,
                IsReadOnly,
                AllowHiddenPasswordEntry, CanShowOrHidePassword, ForceStopOtpRefresh
                };
                // A null list throws here, after SetValue has already stored it.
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
