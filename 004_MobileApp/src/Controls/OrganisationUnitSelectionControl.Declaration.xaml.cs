using System;
using AlleRo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganisationUnitSelectionControl : ContentView, IDisposable
    {
    }
}
