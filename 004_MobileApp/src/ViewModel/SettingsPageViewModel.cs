/*
 * Backs the settings page: it copies app-wide settings and the signed-in user's profile into
 * bindable properties and exposes lazily created commands that change them, run syncs, handle logs
 * and database files, and turn biometric login on or off. Settings changes usually update the
 * backing store (AppSettings or the user profile, the latter followed by Session.DbProfileChanged)
 * and the bound property together, so the page and storage agree. The constructor resolves
 * platform services and calls Initialize once to load every value. PageAppearing and
 * PageDisappearing must be called in pairs, because they add and remove the session listener that
 * refreshes the last sync time when a sync finishes.
 */
using MobileApp.Utils;
using MobileClientLayer.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Synchronisation;
using Xamarin.Essentials;
using Plugin.Multilingual;
using Plugin.Fingerprint.Abstractions;
using MobileApp.NativeFeatures;
using AppUtils.Extensions;
using MobileApp.Session;
using MobileApp.Logging;
using MobileApp.Resources;
using Debug = System.Diagnostics.Debug;
using IFingerprint = MobileApp.NativeFeatures.IFingerprint;
using MobileApp.Utils.Exception;
using MobileApp.Enums;
using MobileApp.ViewModel.Base;
using MobileApp.Threading;
using MobileApp.View;

namespace MobileApp.ViewModel
{
	public class SettingsPageViewModel : PageViewModelBase
	{
		private const int CopyrightStartYear = 2019;
		private const int RequiredTapsForDevMode = 5;
		/// <summary>
		/// Maximum gap in milliseconds between two taps on the version entry for the taps to count
		/// as one series.
		/// </summary>
		private const int DeveloperModeRequiredTime = 2000;

		private readonly IFingerprint _fingerprintService;
		private readonly IDeviceActions _deviceActions;
		/// <summary>
		/// Time of the last counted tap on the version entry; null before the first tap and again
		/// after developer mode is switched on.
		/// </summary>
		private DateTime? _versionNumberLastTap;
		/// <summary>
		/// Number of taps in the current series; reset to 0 after activation, or to 1 when a tap
		/// comes too late.
		/// </summary>
		private int _versionNumberTapsCount;

		private bool _isLoggingEnabled;
		public bool IsLoggingEnabled
		{
			get => _isLoggingEnabled;
			set => SetProperty(ref _isLoggingEnabled, value);
		}

		private int _logoutMinutes;
		public int LogoutMinutes
		{
			get => _logoutMinutes;
			set => SetProperty(ref _logoutMinutes, value);
		}

		private AutomaticSyncMode _syncMode;
		public AutomaticSyncMode SyncMode
		{
			get => _syncMode;
			set => SetProperty(ref _syncMode, value);
		}

		private string _biometricAuthText;
		public string BiometricAuthText
		{
			get => _biometricAuthText;
			set => SetProperty(ref _biometricAuthText, value);
		}

		private string _currentVersion;

		public string CopyrightYear
		{
			get
			{
				// Uses local time, so the range follows the device clock.
				var currentYear = DateTime.Now.Year;

				// At or before the start year only one year is shown; later years give
				// "start-current".
				if (currentYear <= CopyrightStartYear)
					return $"{currentYear}";

				return $"{CopyrightStartYear}-{currentYear}";
			}
		}

		public string CurrentVersion
		{
			get
			{
				// Caches the platform version string; a blank cached value is read again on the
				// next access.
				if (!string.IsNullOrWhiteSpace(_currentVersion))
					return _currentVersion;

				return _currentVersion = AppInfo.VersionString;
			}
		}

		private bool _deviceSupportsAutofill;
		public bool DeviceSupportsAutofill
		{
			get => _deviceSupportsAutofill;
			private set => SetProperty(ref _deviceSupportsAutofill, value);
		}

		private bool _deviceSupportsBiometricAuth;
		public bool DeviceSupportsBiometricAuth
		{
			get => _deviceSupportsBiometricAuth;
			private set => SetProperty(ref _deviceSupportsBiometricAuth, value);
		}

		private bool _isDeveloperModeActive;
		public bool IsDeveloperModeActive
		{
			get => _isDeveloperModeActive;
			private set => SetProperty(ref _isDeveloperModeActive, value);
		}

		private bool _isBiometricAuthActive;
		public bool IsBiometricAuthActive
		{
			get => _isBiometricAuthActive;
			set => SetProperty(ref _isBiometricAuthActive, value);
		}

		private string _lastSyncTime;
		public string LastSyncTime
		{
			get => _lastSyncTime;
			set => SetProperty(ref _lastSyncTime, value);
		}

		private bool _hidePersonalTabSetting;
		public bool HidePersonalTabSetting
		{
			get => _hidePersonalTabSetting;
			private set => SetProperty(ref _hidePersonalTabSetting, value);
		}

		private bool _showSearchTab;
		public bool ShowSearchTab
		{
			get => _showSearchTab;
			private set => SetProperty(ref _showSearchTab, value);
		}

		private bool _showAllPasswordsInSearchTab;
		public bool ShowAllPasswordsInSearchTab
		{
			get => _showAllPasswordsInSearchTab;
			private set => SetProperty(ref _showAllPasswordsInSearchTab, value);
		}

		private bool _isAndroid;
		public bool IsAndroid
		{
			get => _isAndroid;
			set => SetProperty(ref _isAndroid, value);
		}

		private bool _isIOs;
		public bool IsIOs
		{
			get => _isIOs;
			set => SetProperty(ref _isIOs, value);
		}

			private int _maxDataDisplayCount;
		public int MaxDataDisplayCount
		{
			get => _maxDataDisplayCount;
			set => SetProperty(ref _maxDataDisplayCount, value);
		}
		
		private bool _isAutofillRunning;
		public bool IsAutofillRunning
		{
			get => _isAutofillRunning;
			set => SetProperty(ref _isAutofillRunning, value);
		}
		
		private bool _isAccessibilityRunning;
		public bool IsAccessibilityRunning
		{
			get => _isAccessibilityRunning;
			set => SetProperty(ref _isAccessibilityRunning, value);
		}
		
		private bool _canDrawOverApps;
		public bool CanDrawOverApps
		{
			get => _canDrawOverApps;
			set => SetProperty(ref _canDrawOverApps, value);
		}
		
		private bool _allowScreenshots;
		public bool AllowScreenshots
		{
			get => _allowScreenshots;
			set => SetProperty(ref _allowScreenshots, value);
		}
		
		/// <summary>
		/// Read straight from the session profile on each access, with no change notification from
		/// this view model.
		/// </summary>
		public string CurrentServerAddress
		{
			get => Session.DataAccess.UserProfile.ServerAddress;
		}

		public string CurrentDatabaseName
		{
			get => Session.DataAccess.UserProfile.DatabaseName;
		}

		public string CurrentUserName
		{
			get => Session.DataAccess.UserProfile.UserName;
		}

		#region Commands

		private DelegateCommand _showLogfileCommand;
		private DelegateCommand _shareLogfileCommand;
		private DelegateCommand _deleteLogfileCommand;
		private DelegateCommand _deleteDatabaseCommand;
		private DelegateCommand _inspectDatabaseCommand;
		private DelegateCommand _backTappedCommand;
		private DelegateCommand _activateDeveloperModeCommand;
		private DelegateCommand _deactivateDeveloperModeCommand;
		private DelegateCommand _changeLoggingActiveCommand;
		public DelegateCommand _changeAllowScreenshotsCommand;
		private DelegateCommand _startSynchronizationCommand;
		private DelegateCommand _startSynchronizationAllDataCommand;
		private DelegateCommand _switchBiometricAuthCommand;
		private DelegateCommand _changeLogoutMinutesCommand;
		private DelegateCommand _setLogout0MinutesCommand;
		private DelegateCommand _setLogout1MinutesCommand;
		private DelegateCommand _setLogout2MinutesCommand;
		private DelegateCommand _setLogout5MinutesCommand;
		private DelegateCommand _showThirdPartySoftwareLicensesCommand;
		private DelegateCommand _showOnlineHelpCommand;
		private DelegateCommand _showPrivacyPolicyCommand;
		private DelegateCommand _changeAutoSynchronizationSettingCommand;
		private DelegateCommand _changeHidePersonalTabCommand;
		private DelegateCommand _changeShowSearchTabCommand;
		private DelegateCommand _changeShowAllPasswordsInSearchTabCommand;
		private DelegateCommand _sendLogfileCommand;
		private DelegateCommand _sendDatabaseCommand;
		private DelegateCommand _backupDatabaseCommand;
		private DelegateCommand _restoreDatabaseCommand;
		private DelegateCommand _resolveSyncErrorsCommand;
		private DelegateCommand _changeMaxDataDisplayCountCommand;
		private DelegateCommand _openAutofillSettingsCommand;
		private DelegateCommand _openAccessibilitySettingsCommand;
		private DelegateCommand _openDrawOverAppCommand;
		private DelegateCommand _openBlacklistedAppsForAccessibilityServiceCommand;

		/// <summary>
		/// Each command is created on first access and the same instance is returned afterwards, so
		/// bindings keep one object.
		/// </summary>
		public DelegateCommand ShowLogfileCommand => _showLogfileCommand ?? (_showLogfileCommand = new DelegateCommand(ShowLogfile));
		public DelegateCommand ShareLogfileCommand => _shareLogfileCommand ?? (_shareLogfileCommand = new DelegateCommand(ShareLogfile));
		public DelegateCommand DeleteLogfileCommand => _deleteLogfileCommand ?? (_deleteLogfileCommand = new DelegateCommand(DeleteLogfile));
		public DelegateCommand DeleteDatabaseCommand => _deleteDatabaseCommand ?? (_deleteDatabaseCommand = new DelegateCommand(DeleteDatabase));
		public DelegateCommand InspectDatabaseCommand => _inspectDatabaseCommand ?? (_inspectDatabaseCommand = new DelegateCommand(InspectDatabase));
		public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(BackTapped));
		public DelegateCommand ActivateDeveloperModeCommand => _activateDeveloperModeCommand ?? (_activateDeveloperModeCommand = new DelegateCommand(ActivateDeveloperMode));
		public DelegateCommand DeactivateDeveloperModeCommand => _deactivateDeveloperModeCommand ?? (_deactivateDeveloperModeCommand = new DelegateCommand(DeactivateDeveloperMode));
		public DelegateCommand ChangeLoggingActiveCommand => _changeLoggingActiveCommand ?? (_changeLoggingActiveCommand = new DelegateCommand(ChangeLoggingActive));
		public DelegateCommand ChangeAllowScreenshotsCommand => _changeAllowScreenshotsCommand ?? (_changeAllowScreenshotsCommand = new DelegateCommand(ChangeAllowScreenshots));
		public DelegateCommand StartSynchronizationCommand => _startSynchronizationCommand ?? (_startSynchronizationCommand = new DelegateCommand(StartSynchronization));
		public DelegateCommand StartSynchronizationAllDataCommand => _startSynchronizationAllDataCommand ?? (_startSynchronizationAllDataCommand = new DelegateCommand(StartSynchronizationAllData));
		public DelegateCommand SwitchBiometricAuthCommand => _switchBiometricAuthCommand ?? (_switchBiometricAuthCommand = new DelegateCommand(SwitchBiometricAuth));
		public DelegateCommand ChangeLogoutMinutesCommand => _changeLogoutMinutesCommand ?? (_changeLogoutMinutesCommand = new DelegateCommand(ChangeLogoutMinutes));
		/// <summary>
		/// 0 is the choice labelled as deactivated in the auto-logout action sheet.
		/// </summary>
		public DelegateCommand SetLogout0MinutesCommand => _setLogout0MinutesCommand ?? (_setLogout0MinutesCommand = new DelegateCommand(() => SetLogoutMinutes(0)));
		public DelegateCommand SetLogout1MinutesCommand => _setLogout1MinutesCommand ?? (_setLogout1MinutesCommand = new DelegateCommand(() => SetLogoutMinutes(1)));
		public DelegateCommand SetLogout2MinutesCommand => _setLogout2MinutesCommand ?? (_setLogout2MinutesCommand = new DelegateCommand(() => SetLogoutMinutes(2)));
		public DelegateCommand SetLogout5MinutesCommand => _setLogout5MinutesCommand ?? (_setLogout5MinutesCommand = new DelegateCommand(() => SetLogoutMinutes(5)));
		public DelegateCommand ShowThirdPartySoftwareLicensesCommand => _showThirdPartySoftwareLicensesCommand ?? (_showThirdPartySoftwareLicensesCommand = new DelegateCommand(ShowThirdPartySoftwareLicenses));
		public DelegateCommand ShowOnlineHelpCommand => _showOnlineHelpCommand ?? (_showOnlineHelpCommand = new DelegateCommand(ShowOnlineHelp));
		public DelegateCommand ShowPrivacyPolicyCommand => _showPrivacyPolicyCommand ?? (_showPrivacyPolicyCommand = new DelegateCommand(ShowPrivacyPolicy));
		public DelegateCommand ChangeAutoSynchronizationSettingCommand => _changeAutoSynchronizationSettingCommand ?? (_changeAutoSynchronizationSettingCommand = new DelegateCommand(ChangeAutoSynchronizationSetting));
		public DelegateCommand ChangeHidePersonalTabCommand => _changeHidePersonalTabCommand ?? (_changeHidePersonalTabCommand = new DelegateCommand(ChangeHidePersonalTab));
		public DelegateCommand ChangeShowSearchTabCommand => _changeShowSearchTabCommand ?? (_changeShowSearchTabCommand = new DelegateCommand(ChangeShowSearchTab));
		public DelegateCommand ChangeShowAllPasswordsInSearchTabCommand => _changeShowAllPasswordsInSearchTabCommand ?? (_changeShowAllPasswordsInSearchTabCommand = new DelegateCommand(ChangeShowAllPasswordsInSearchTab));
		public DelegateCommand SendLogFileCommand => _sendLogfileCommand ?? (_sendLogfileCommand = new DelegateCommand(SendLogFile));
		public DelegateCommand SendDatabaseCommand => _sendDatabaseCommand ?? (_sendDatabaseCommand = new DelegateCommand(SendDatabase));
		public DelegateCommand BackupDatabaseCommand => _backupDatabaseCommand ?? (_backupDatabaseCommand = new DelegateCommand(BackupDatabase));
		public DelegateCommand RestoreDatabaseCommand => _restoreDatabaseCommand ?? (_restoreDatabaseCommand = new DelegateCommand(RestoreDatabase));
		public DelegateCommand ResolveSyncErrorsCommand => _resolveSyncErrorsCommand ?? (_resolveSyncErrorsCommand = new DelegateCommand(ResolveSyncErrors));
		public DelegateCommand ChangeMaxDataDisplayCountCommand => _changeMaxDataDisplayCountCommand ?? (_changeMaxDataDisplayCountCommand = new DelegateCommand(ChangeMaxDataDisplayCount));
		public DelegateCommand OpenAutofillSettingsCommand => _openAutofillSettingsCommand ?? (_openAutofillSettingsCommand = new DelegateCommand(OpenAutofillSettings));
		public DelegateCommand OpenAccessibilitySettingsCommand => _openAccessibilitySettingsCommand ?? (_openAccessibilitySettingsCommand = new DelegateCommand(OpenAccessibilitySettings));
		public DelegateCommand OpenDrawOverAppCommand => _openDrawOverAppCommand ?? (_openDrawOverAppCommand = new DelegateCommand(OpenDrawOverApp));
		public DelegateCommand OpenBlacklistedAppsForAccessibilityServiceCommand => _openBlacklistedAppsForAccessibilityServiceCommand ?? (_openBlacklistedAppsForAccessibilityServiceCommand = new DelegateCommand(OpenBlacklistedAppsForAccessibilityService));
		#endregion

		#region Constructor
		public SettingsPageViewModel(AppSession session) : base(session)
		{
			// Session is needed right away, because Initialize reads the user profile from it.
			if (session == null)
				throw new ArgumentNullException(nameof(session), $"{nameof(session)} must not be null!");

			// Either service may be missing on a platform, so later calls go through
			// null-conditional access and fall back to false or to doing nothing.
			_fingerprintService = DependencyService.Get<IFingerprint>();
			_deviceActions = DependencyService.Get<IDeviceActions>();

			IsAndroid = DeviceInfo.Platform == DevicePlatform.Android;
			IsIOs = DeviceInfo.Platform == DevicePlatform.iOS;

			// Must come after the services and platform flags are set, because Initialize and the
			// methods it calls read them.
			Initialize();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Each call adds one subscription, so each appearance needs a matching PageDisappearing or
		/// the handler runs several times.
		/// </summary>
		public void PageAppearing()
		{
			if (Session != null)
			{
				Session.PropertyChanged += Session_PropertyChanged;

				// Refreshes the sync time, which may have changed while the page was hidden.
				LoadLastSyncTime();
			}

			// Checks again, because the user may have changed autofill or accessibility in system
			// settings while away from the page.
			LoadAutofillAndAccessibilityState();
		}

		public void PageDisappearing()
		{
			if (Session != null)
				Session.PropertyChanged -= Session_PropertyChanged;
		}

		private async void Session_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the end of a sync is of interest; every other session property change is
			// ignored.
			if (e.PropertyName != nameof(Session.IsSyncRunning))
				return;

			if (!Session.IsSyncRunning)
				await UiThread.ExecuteOnUi(LoadLastSyncTime);
		}

		private void Initialize()
		{
			// Not awaited: DeviceSupportsBiometricAuth is set later, when the availability check
			// completes, while the rest of Initialize runs on.
			_ = InitializeBiometricAuth();

			LoadAutofillAndAccessibilityState();

			IsLoggingEnabled = AppSettings.LoggingEnabled;
			IsDeveloperModeActive = AppSettings.DeveloperModeActive;
			LogoutMinutes = AppSettings.LogoutMinutes;
			SyncMode = AppSettings.SyncMode;
			MaxDataDisplayCount = AppSettings.MaxDataDisplayCount;
			AllowScreenshots = AppSettings.AllowScreenshots;
			IsBiometricAuthActive = Session.DataAccess.UserProfile.CanUseFingerprintAuth;
			// Falls back to the fingerprint wording when no fingerprint service is registered.
			BiometricAuthText = TranslateExtension.Instant(_fingerprintService?.GetAuthMethodResourceKey() ?? "Settings.Fingerprint.Description.Fingerprint");
			HidePersonalTabSetting = Session.DataAccess.UserProfile.HidePersonalTab;
			ShowSearchTab = Session.DataAccess.UserProfile.ShowSearchTab;
			ShowAllPasswordsInSearchTab = Session.DataAccess.UserProfile.ShowAllPasswordsInSearchTab;

			LoadLastSyncTime();
		}

		private void LoadLastSyncTime()
		{
			var lastSync = Session.DataAccess.UserProfile.LastOfflineSyncUtc;

			// A null stored time leaves LastSyncTime null; otherwise the UTC value is shown in
			// local time, formatted for the app's selected culture rather than the system one.
			LastSyncTime = lastSync?.ToLocalTime()
								  .ToString(CrossMultilingual.Current.CurrentCultureInfo);
		}

		private async Task InitializeBiometricAuth()
		{
			// Any result other than NoSensor counts as support, so a device with a sensor but no
			// enrolled data or no permission still shows the option.
			DeviceSupportsBiometricAuth = await _fingerprintService?.GetAvailabilityAsync(false) != FingerprintAvailability.NoSensor;
		}
		
		private void LoadAutofillAndAccessibilityState()
		{
			DeviceSupportsAutofill = _deviceActions?.CheckIfDeviceSupportsAutofill() ?? false;

			// The three running states are only queried on devices with autofill support;
			// otherwise they keep their earlier values, false at first.
			if (DeviceSupportsAutofill)
			{
				IsAutofillRunning = _deviceActions?.CheckIfAutofillRunning() ?? false;
				IsAccessibilityRunning = _deviceActions?.CheckIfAccessibilityRunning() ?? false;
				CanDrawOverApps = _deviceActions?.CanDrawOverApps() ?? false;
			}
		}

		private async void ShareLogfile()
		{
			var logAccess = new LogfileAccess();
			await logAccess.ShareLogfile();
		}

		private void ShowLogfile()
		{
			NavigateTo(new Page.Debug.LogfileViewPage(Session));
		}

		private async void DeleteLogfile()
		{
			var logAccess = new LogfileAccess();
			// A false result selects the alternate message key instead of the success message.
			var success = logAccess.DeleteLogfile();

			var message = TranslateExtension.Instant("Settings.LogfileDeleteSuccess");
			if (!success)
				message = TranslateExtension.Instant("Settings.LogfileDeleteObsolete");

			await PopupHelper.DisplayAlert(TranslateExtension.Instant("Settings.DeleteLogfile"), message, TranslateExtension.Instant("Global.Ok"), null, false);
		}

		private void DeleteDatabase()
		{
			Session.DataAccess.Operations.DatabaseOperations.ClearDatabase();
		}

		private void InspectDatabase()
		{
			NavigateTo(new Page.Debug.DatabaseViewPage(Session));
		}

		private void ChangeLoggingActive()
		{
			// Toggles the bound property and writes the same new value to AppSettings in one
			// chained assignment.
			AppSettings.LoggingEnabled = IsLoggingEnabled = !IsLoggingEnabled;
		}

		private void ChangeAllowScreenshots()
		{
			AppSettings.AllowScreenshots = AllowScreenshots = !AllowScreenshots;
			// The alert is not awaited; the new value is already stored and, as the message says,
			// is applied on the next app start.
			_ = PopupHelper.DisplayAlert("", "Changing this setting will take affect after restarting the app.", "Ok", null, false);
		}

		private void BackTapped()
		{
			NavigateBack();
		}

		/// <summary>
		/// Turns on the developer mode only once. To activate it, you have to tap
		/// on the "Version" entry 5 times within 2 seconds each.
		/// </summary>
		private void ActivateDeveloperMode()
		{
			// A tap counts if it is the first one or comes less than DeveloperModeRequiredTime
			// after the previous tap. Example: taps at 0, 0.5, 1.0, 1.5 and 2.0 seconds raise the
			// count 1 to 5 and switch the mode on at the fifth.
			if (_versionNumberLastTap == null || (DateTime.Now - _versionNumberLastTap.Value).TotalMilliseconds < DeveloperModeRequiredTime)
			{
				_versionNumberTapsCount++;
				_versionNumberLastTap = DateTime.Now;

				// Reaching the required count stores the mode, shows a short confirmation and
				// clears the counter and timestamp so a new series starts from scratch.
				if (_versionNumberTapsCount >= RequiredTapsForDevMode)
				{
					AppSettings.DeveloperModeActive = IsDeveloperModeActive = true;
					DependencyService.Get<IMessageAlert>()?.ShortAlert("Developer mode activated");
					_versionNumberTapsCount = 0;
					_versionNumberLastTap = null;
				}
			}
			else
			{
				// A tap after a gap of 2000 ms or more starts a new series that already counts
				// this tap. Example: taps at 0, 0.5, then 3.0 seconds leave the count at 1, not 3.
				_versionNumberTapsCount = 1;
				_versionNumberLastTap = DateTime.Now;
			}
		}

		/// <summary>
		/// Switches the developer mode off.
		/// </summary>
		private void DeactivateDeveloperMode()
		{
			AppSettings.DeveloperModeActive = IsDeveloperModeActive = false;
			DependencyService.Get<IMessageAlert>()?.ShortAlert("Developer mode deactivated");
		}

		private async void StartSynchronization()
		{
			// The notice is awaited first, so the sync is only queued after the user dismisses it.
			await PopupHelper.DisplayAlert("", "Sync.RunningInBackground", "Global.Ok", null, true);

			Session.DataAccess.BackgroundQueues.QueueFullSync(new FullSyncArgs
			{
				IsManualSync = true
			});
		}

		private async void StartSynchronizationAllData()
		{
			await PopupHelper.DisplayAlert("", "Sync.RunningInBackground", "Global.Ok", null, true);

			// Same as StartSynchronization, but also sets SyncAllChanges on the queued request.
			Session.DataAccess.BackgroundQueues.QueueFullSync(new FullSyncArgs
			{
				IsManualSync = true,
				SyncAllChanges = true
			});
		}

		private void SwitchBiometricAuth()
		{
			// The current state decides the direction; each branch checks the state again on its
			// own.
			if (IsBiometricAuthActive)
			{
				RemoveFingerprintAuth();
				return;
			}

			AddFingerprintAuth();
		}

		private async void ChangeLogoutMinutes()
		{
			// The action sheet maps each translated label to a command and returns the chosen one,
			// or null when dismissed, which leaves the setting as it is.
			var command = await PopupHelper.DisplayActionSheet(TranslateExtension.Instant("Settings.AutoLogout"), null, new Dictionary<string, ICommand>
			{
				{TranslateExtension.Instant("Settings.AutoLogoutDeactivated"), SetLogout0MinutesCommand},
				{TranslateExtension.Instant("Settings.AutoLogout1Minutes"), SetLogout1MinutesCommand},
				{TranslateExtension.Instant("Settings.AutoLogout2Minutes"), SetLogout2MinutesCommand},
				{TranslateExtension.Instant("Settings.AutoLogout5Minutes"), SetLogout5MinutesCommand}
			}, false);

			command?.Execute(null);
		}

		private async void ChangeAutoSynchronizationSetting()
		{
			// The commands here are new on each call, unlike the cached logout commands.
			var command = await PopupHelper.DisplayActionSheet(TranslateExtension.Instant("Settings.AutomaticSynchronization"), null, new Dictionary<string, ICommand>
			{
				{TranslateExtension.Instant("Settings.AutoSyncMode.EveryConnection"), new DelegateCommand(() => SetAutoSyncMode(AutomaticSyncMode.EveryConnection))},
				{TranslateExtension.Instant("Settings.AutoSyncMode.OnlyWiFi"), new DelegateCommand(() => SetAutoSyncMode(AutomaticSyncMode.OnlyWiFi))},
				{TranslateExtension.Instant("Settings.AutoSyncMode.Disabled"), new DelegateCommand(() => SetAutoSyncMode(AutomaticSyncMode.Disabled))}
			}, false);

			command?.Execute(null);
		}

		private void SetLogoutMinutes(int minutes)
		{
			// Updates the bound property and the stored app setting together.
			AppSettings.LogoutMinutes = LogoutMinutes = minutes;
		}

		private void SetAutoSyncMode(AutomaticSyncMode mode)
		{
			AppSettings.SyncMode = SyncMode = mode;
		}

		private void ShowThirdPartySoftwareLicenses()
		{
			NavigateTo(new Page.ThirdPartyLicensesPage());
		}

		private void ShowOnlineHelp()
		{
			var weblink = TranslateExtension.Instant("Global.OnlineHelpLink");

			// A blank translation disables the help link; the launch call is not awaited.
			if (!string.IsNullOrWhiteSpace(weblink))
				Launcher.OpenAsync(new Uri(weblink));
		}

		private async void ShowPrivacyPolicy()
		{
			await PrivacyPolicyHelper.CheckPrivacyPolicy(true);
		}

		private async void AddFingerprintAuth()
		{
			if (_fingerprintService == null)
				return;

			// Does nothing when biometric login is already on or the device reported no sensor.
			if (IsBiometricAuthActive || !DeviceSupportsBiometricAuth)
				return;

			var availabilityCheck = await _fingerprintService.GetAvailabilityAsync(false);

			// Check if the scanner is available
			if (availabilityCheck != FingerprintAvailability.Available && availabilityCheck != FingerprintAvailability.NoPermission)
			{
				var message = TranslateExtension.Instant("Settings.Fingerprint.NotAvailable");
				message = string.Format(message, BiometricAuthText);

				await PopupHelper.DisplayAlert("", message, TranslateExtension.Instant("Global.Ok"), null, false);

				_fingerprintService.OpenSecuritySettings();
				return;
			}

			// Check if we need the permission
			if (availabilityCheck == FingerprintAvailability.NoPermission)
			{
				// After the permission request, availability is checked again; only a repeated
				// NoPermission stops here, and any other result goes on to the scan.
				RequestFingerprintPermission();

				// Redo the check to see if the scanner is available now
				availabilityCheck = await _fingerprintService.GetAvailabilityAsync(false);

				if (availabilityCheck == FingerprintAvailability.NoPermission)
					return;
			}

			// Perform finger scan
			var scanResult = await _fingerprintService.Authenticate(TranslateExtension.Instant("Settings.Fingerprint.AddScan"), false);

			// Error handling
			if (scanResult.Status != FingerprintAuthenticationResultStatus.Succeeded)
			{
				// A cancelled scan ends silently; other failures show a message before returning.
				if (scanResult.Status != FingerprintAuthenticationResultStatus.Canceled)
				{
					var message = scanResult.ErrorMessage;

					// Denied always uses the permission-denied text, whatever the platform error
					// message says.
					if (scanResult.Status == FingerprintAuthenticationResultStatus.Denied)
						message = TranslateExtension.Instant("Fingerprint.PermissionDenied");

					// With no usable message, the status name is put into a generic text, e.g.
					// "FingerprintAuthenticationResultStatus.Failed".
					if (string.IsNullOrWhiteSpace(message))
						message = string.Format(TranslateExtension.Instant("Global.Fingerprint.OtherScanError"), $"{nameof(FingerprintAuthenticationResultStatus)}.{scanResult.Status}");

					await PopupHelper.DisplayAlert("", message, TranslateExtension.Instant("Global.Ok"), null, false);
				}
				return;
			}

			// No error, so store the used password for future logins
			try
			{
				// The password of the current session is encrypted by the fingerprint service
				// together with the database name and stored in the profile, which later biometric
				// logins rely on.
				var encryptedPassword = _fingerprintService.EncryptPassword(Session.DataAccess.UserProfile.DatabaseName, Session.UsedPassword.GetBytes());
				Session.DataAccess.UserProfile.FingerprintEncryptedPassword = encryptedPassword;

				Session.DbProfileChanged();

				// Set only after the profile was updated; if encryption or storing throws, the
				// error is shown and the switch stays off.
				IsBiometricAuthActive = true;
			}
			catch (Exception ex)
			{
				ExceptionNotificationHelper.ShowMessage(ex);
			}
		}

		private async void RemoveFingerprintAuth()
		{
			if (!IsBiometricAuthActive)
				return;

			var result = await PopupHelper.DisplayAlert("", "Settings.Fingerprint.RemoveQuestion", "Global.No", "Global.Yes", true);

			// Only a result of exactly false keeps biometric login; any other result clears the
			// stored password.
			if (result == false)
			{
				return;
			}

			// Clearing the encrypted password is what turns biometric login off; the change is
			// then signalled to the session.
			Session.DataAccess.UserProfile.FingerprintEncryptedPassword = null;
			Session.DbProfileChanged();

			IsBiometricAuthActive = false;
		}

		private void RequestFingerprintPermission()
		{
			if (_fingerprintService == null)
			{
				NavigateBack();
				return;
			}

			// After this call AddFingerprintAuth checks availability again to see whether
			// permission was granted.
			_fingerprintService.RequestPermission();
		}

		private void ChangeHidePersonalTab()
		{
			// The toggled value is written to the profile first, signalled to the session, then
			// mirrored in the bound property.
			var setting = !HidePersonalTabSetting;
			Session.DataAccess.UserProfile.HidePersonalTab = setting;
			Session.DbProfileChanged();
			HidePersonalTabSetting = setting;
			// Raises an app-wide flag, read outside this class, that marks the personal tab option
			// as changed.
			App.HasPersonalTabOptionChanged = true;
		}

		private void ChangeShowSearchTab()
		{
			var setting = !ShowSearchTab;
			Session.DataAccess.UserProfile.ShowSearchTab = setting;
			Session.DbProfileChanged();
			// Reads the value back from the profile instead of reusing the local value.
			ShowSearchTab = Session.DataAccess.UserProfile.ShowSearchTab;
			// Like the personal tab flag, marks for the app that the search tab option changed.
			App.HasSearchTabOptionChanged = true;
		}

		private void ChangeShowAllPasswordsInSearchTab()
		{
			var setting = !ShowAllPasswordsInSearchTab;
			Session.DataAccess.UserProfile.ShowAllPasswordsInSearchTab = setting;
			Session.DbProfileChanged();
			ShowAllPasswordsInSearchTab = setting;
		}

		private async void SendLogFile()
		{
			try
			{
				// The typed text is passed on as the target address; a non-string dialog result
				// becomes null through the as cast.
				var serverIP = await PopupHelper.DisplayInputDialog(InputType.Text, "", "", "Enter Ip of App Service", false) as string;
				var logAccess = new LogfileAccess();
				logAccess.SendLogfile(serverIP);
			}
			catch(Exception ex)
			{
				ExceptionNotificationHelper.ShowMessage(ex);
			}
		}

		private async void SendDatabase()
		{
			try
			{
				var serverIP = await PopupHelper.DisplayInputDialog(InputType.Text, "", "", "Enter Ip of App Service", false) as string;
				// Any exception from the dialog or the send is caught and shown to the user.
				Session.DataAccess.Operations.DatabaseOperations.SendDatabase(serverIP);
			}
			catch (Exception ex)
			{
				ExceptionNotificationHelper.ShowMessage(ex);
			}
		}

		private async void BackupDatabase()
		{
			try
			{
				// The completion alert appears only when CreateBackup returns without throwing.
				Session.DataAccess.Operations.DatabaseOperations.CreateBackup(); 
				await PopupHelper.DisplayAlert(null, TranslateExtension.Instant("Settings.BackupDatabaseFinished"), TranslateExtension.Instant("Global.Ok"), null, false);
			}
			catch (Exception ex)
			{
				ExceptionNotificationHelper.ShowMessage(ex);
			}
		}

		private async void RestoreDatabase()
		{
			try
			{
				// As with the backup, success is reported only when RestoreBackup returns
				// normally.
				Session.DataAccess.Operations.DatabaseOperations.RestoreBackup();
				await PopupHelper.DisplayAlert(null, TranslateExtension.Instant("Settings.RestoreDatabaseFinished"), TranslateExtension.Instant("Global.Ok"), null, false);
			}
			catch (Exception ex)
			{
				ExceptionNotificationHelper.ShowMessage(ex);
			}
		}

		private void ResolveSyncErrors()
		{
			NavigateTo(new Page.SyncErrorResolverPage(Session));
		}

		private async void ChangeMaxDataDisplayCount()
		{
			// The current value prefills the dialog; a null result is read as a cancel.
			var newCountRaw = await PopupHelper.DisplayInputDialog(InputType.Int, MaxDataDisplayCount, "Settings.MaxDataDisplayCount", "", true);

			// User probably canceled this; do nothing!
			if (newCountRaw == null)
				return;

			// The Int input type is relied on to return a boxed int, which the cast unboxes.
			var newValue = (int)newCountRaw;
			var result = true;

			// Values over 300 need confirmation. Example: 500 asks first and is stored unless the
			// answer is false; 200 is stored at once.
			if (newValue > 300)
				result = await PopupHelper.DisplayAlert("", "Settings.MaxDataDisplayCount.Warning", "Global.No", "Global.Yes", true);

			if (result != false)
				AppSettings.MaxDataDisplayCount = MaxDataDisplayCount = newValue;
		}

		private async void OpenBlacklistedAppsForAccessibilityService()
		{
			// Builds one entry per stored package name, each preselected, so the user sees the
			// whole current list.
			var available = AppSettings.BlacklistedAppsForAccessibilityService.Select(x =>
			{
				var binding = new BlacklistedAutofillAppsBinding() { PackageName = x, IsSelected = true };

				try
				{
					// A failed name lookup falls back to the package name, so one unknown app does
					// not break the list.
					binding.Name = DependencyService.Get<IDeviceActions>().GetApplicationName(x);
				}
				catch (Exception)
				{
					binding.Name = x;
				}

				return binding;
			}).ToList();

			_ = new AppResources();

			var selectedApps = await PopupHelper.ShowDataSelection(available,
				AppResources.Settings_BlacklistedAppsForAccessibilityServiceSelectionTitle, AppResources.Global_Ok);

			// A null result keeps the setting; otherwise the list is replaced by the selected
			// entries, so deselected apps are removed from it.
			if (selectedApps != null)
			{
				AppSettings.BlacklistedAppsForAccessibilityService = selectedApps.Select(x => x.PackageName).ToList();
			}
		}

		private void OpenAutofillSettings()
		{
			_deviceActions?.OpenAutofillSettings();
		}

		private async void OpenAccessibilitySettings()
		{
			// The disclosure is shown only on Android, only while the service is not running, and
			// only until it has been accepted once.
			if (IsAndroid
			    && !IsAccessibilityRunning
			    && !AppSettings.HasAcceptedAccessibilityDisclosureOnce)
			{
				var title = TranslateExtension.Instant("Settings.AccessibilityServiceDisclosureTitle");
				var message = TranslateExtension.Instant("Settings.AccessibilityServiceDisclosure");
				var declineButton = TranslateExtension.Instant("Global.Decline");
				var acceptButton = TranslateExtension.Instant("Global.Accept");

				// The accept text is passed as the first button, so true means the user accepted.
				var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, acceptButton, declineButton);

				// Declining returns without opening the system settings and without storing
				// anything, so the disclosure appears again next time.
				if (!result)
				{
					return;
				}
				
				AppSettings.HasAcceptedAccessibilityDisclosureOnce = true;
			}
			
			// Reached when no disclosure was needed or after it was accepted; does nothing when no
			// device actions service is registered.
			_deviceActions?.OpenAccessibilitySettings();
		}
		
		private void OpenDrawOverApp()
		{
			_deviceActions?.OpenDrawOverAppSetting();
		}
		#endregion
	}
}
