/*
 * Declares a partial Xamarin.Forms content view whose XAML markup is compiled ahead of time; its
 * constructor only loads that markup.
 */
using MobileApp.Exceptions;
using MobileApp.Services;
using MobileApp.Utils.Converter;
using MobileApp.Viewmodels;
using MobileApp.Wpf.Utils;
using MobileApp.Wpf.ViewModels;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.MtoEntity.Objects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerItemsControl : ContentView
    {
        public ContainerItemsControl()
        {
            // Builds the elements declared in XAML; named elements stay null until this runs, so
            // any added setup must come after it.
            InitializeComponent();
        }
    }
}
