/*
 * Shows a header for a bound MtoData item: its name and, when found, a parent entry with a name
 * and an SVG icon. Assigning Data runs the static change callback, which sets DataName and starts
 * an asynchronous binding lookup. When that lookup finds an owner binding pointing at the
 * logged-in user, ParentData is built from the current user's organisation unit. DataName and
 * ParentData raise property-change notifications so the XAML bindings refresh.
 */
using System;
using System.Linq;
using FFImageLoading.Svg.Forms;
using MobileApp.Logging;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Converter;
using MobileApp.Utils.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CachedImage = FFImageLoading.Forms.CachedImage;

namespace MobileApp.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DataHeaderControl : ContentView
	{
		/// <summary>
		/// The change callback acts only when the new value is a MtoData, so assigning null leaves
		/// DataName and ParentData unchanged.
		/// </summary>
		public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(OfflineAccessDataLayer.Database.MtoEntity.MtoData), typeof(DataHeaderControl), propertyChanged: DataPropertyChanged, defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty ShowNameProperty = BindableProperty.Create(nameof(ShowName), typeof(bool) , typeof(DataHeaderControl), defaultBindingMode: BindingMode.TwoWay);
		private AppSession _session;
		private string _dataName;
		private ParentData _parentData;

		public OfflineAccessDataLayer.Database.MtoEntity.MtoData Data
		{
			get { return (OfflineAccessDataLayer.Database.MtoEntity.MtoData)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		public bool ShowName
		{
			get { return (bool)GetValue(ShowNameProperty); }
			set { SetValue(ShowNameProperty, value); }
		}

		public string DataName
		{
			get { return _dataName; }
			set { _dataName = value; OnPropertyChanged(nameof(DataName)); }
		}

		public ParentData ParentData
		{
			get { return _parentData;}
			set { _parentData = value; OnPropertyChanged(nameof(ParentData));}
		}

		public DataHeaderControl ()
		{
			InitializeComponent ();
			
			// The session is read once here; LoadParent uses it for every later lookup.
			_session = AppSession.GetCurrentSession();
		}

		private static void DataPropertyChanged (BindableObject sender, object oldValue, object newValue)
		{
			var control = sender as DataHeaderControl;

			if (control !=null && newValue is OfflineAccessDataLayer.Database.MtoEntity.MtoData data)
			{
				control.DataChanged(data);
			}
		}

		private void DataChanged (OfflineAccessDataLayer.Database.MtoEntity.MtoData data)
		{
			DataName = data.DataName();
			LoadParent();
		}

		/// <summary>
		/// Runs as async void, so callers never await it; lookup errors are caught and logged only
		/// when logging is enabled.
		/// </summary>
		private async void LoadParent()
		{
			var parent = default(OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit);

			try
			{
				// The query without a type argument runs first; the OrganisationUnitOwner-typed
				// query runs only when it returns nothing.
				var binding = (await _session.DataAccess.Operations.BindingOperations.GetDataBindingsByData(Data.Id)).FirstOrDefault();

				if (binding == null)
				{
					binding = (await _session.DataAccess.Operations.BindingOperations.GetDataBindingsByData(Data.Id, AlleRo.MtoEntityObjectType.OrganisationUnitOwner)).FirstOrDefault();
				}

				// A parent is taken only when the binding's parent id equals the current user's id
				// and its type is OrganisationUnitOwner.
				if (binding != null && binding.ParentDataId == _session.DataAccess.UserProfile.UserId && binding.ParentDataType == AlleRo.MtoEntityObjectType.OrganisationUnitOwner)
				{
					parent = _session.DataAccess.Operations.OrganisationUnitOperations.GetCurrentUser();
				}

			}
			catch (Exception ex)
			{
				if (AppSettings.LoggingEnabled)
				{
					CrossLoggingService.Current.Error(ex, "Error loading parent of data");
				}
			}

			// ParentData is assigned only when a parent was found, and is not reset otherwise.
			if (parent != null)
			{
				ParentData = new ParentData{
					DataName = parent.ExtendedDataName(),
					TypeIcon = SvgImageSource.FromResource(((parent is OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnitUser)?"resource://MobileApp.Resources.Images.Svg.ImageOrganisationUnitUser.svg":
						"resource://MobileApp.Resources.Images.Svg.ImageOrganisationUnitGroup.svg").Replace("resource://",""))
				};
			}
		}
	}
}
