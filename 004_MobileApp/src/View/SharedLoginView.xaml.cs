/*
 * Defines a Xamarin.Forms content view whose XAML is compiled at build time, adding no behaviour
 * beyond building its controls.
 */
using MobileApp.ContractLayer.Utils;
using MobileApp.AppGlobalSetting;
using MobileApp.DataAccessLayer;
using MobileApp.Enums;
using MobileApp.Helpers;
using MobileApp.Interfaces;
using MobileApp.Managers;
using MobileApp.Resources;
using MobileApp.View.Core;
using MobileApp.ViewModel;
using MobileAppUtils.ServiceUtils;
using MobileClientApi;
using MobileClientLayer;
using MobileClientLayer.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SharedLoginView : ContentView
	{
		public SharedLoginView()
		{
			// InitializeComponent creates the controls declared in the paired XAML, and named
			// elements stay null until it runs, so any constructor logic added later must follow
			// this call.
			InitializeComponent();
		}
	}
}
