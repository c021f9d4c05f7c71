using System;
using MobileApp.Resources;
using MobileApp.Utils;
using MobileApp.ViewModel;
using MobileApp.Wpf.TemplateSelectors;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    ///     represents ou selection control
    /// </summary>
    public partial class OrganisationUnitSelectionControl : ContentView, IDisposable
    {
        /// <summary>
        ///     constructor
        /// </summary>
        public OrganisationUnitSelectionControl()
        {
            // Loads the XAML, whose root grid binds to this control itself, so its bindings
            // resolve against this control's properties, not the page's context.
            InitializeComponent();
        }
    }
}
