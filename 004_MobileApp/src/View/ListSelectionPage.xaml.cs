/*
 * Shows the given items as a checkable list; both buttons end in Close, which sets WasCancelled
 * and Result and then raises ConfirmButtonEventHandler, so listeners read those two properties
 * from the sender. Items holds the caller's own objects, so checking one changes it in the
 * caller's list too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileApp.Interfaces;
using MobileApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    /// <summary>
    /// A list of checkable entries; confirming returns the checked ones, cancelling returns nothing.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSelectionPage : ContentView, IConfirmable<List<ISelectableData>>
    {
        /// <summary>
        /// Raised for both confirm and cancel; handlers tell them apart by WasCancelled.
        /// </summary>
        public event EventHandler ConfirmButtonEventHandler;

        public List<ISelectableData> Items { get; }
        public string Title { get; }
        public string ConfirmText { get; }

        public List<ISelectableData> Result { get; private set; }
        public bool WasCancelled { get; private set; }

        public DelegateCommand ConfirmCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public ListSelectionPage(List<ISelectableData> selection, string title, string confirmText)
        {
            Items = selection;
            Title = title;
            ConfirmText = confirmText;

            ConfirmCommand = new DelegateCommand(() => Close(false));
            CancelCommand = new DelegateCommand(() => Close(true));

            InitializeComponent();
            BindingContext = this;
        }

        private void Close(bool cancelled)
        {
            WasCancelled = cancelled;
            // Keeps list order. For example, with three items and only the second checked, Result
            // holds that one item; on cancel it is null, not an empty list.
            Result = cancelled ? null : Items.Where(x => x.IsSelected).ToList();
            // The popup helper takes the result from the sender, so it must be this page.
            ConfirmButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
