/*
 * Holds one user's session and answers the callbacks of the DataAccess layer it builds, which gets
 * this object as its callback. It shows popups for multi-factor input, login, password change,
 * certificate warnings and the offline migration password, forwards log and exception output,
 * decides whether an automatic sync may run, and writes profile changes back to AppSettings. The
 * constructor picks a platform icon folder, creates DataAccess and then CachedData on top of it,
 * and subscribes to the distributor's "ContainerOrItemsChanged" event, which Dispose removes
 * before disposing DataAccess. Sync state is kept in IsSyncRunning and raised through
 * PropertyChanged for UI bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MobileApp.Annotations;
using MobileApp.Page.Dialogs;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Caches;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.TaskScheduling;
using OfflineAccessDataLayer.Database.Context;
using VelrivikApi.Data;
using Xamarin.Forms;
using MobileClientLayer.Callbacks;
using MobileClientLayer.Session;
using MobileApp.Threading;
using MobileApp.NativeFeatures;
using AppUtils.Extensions;
using MobileApp.Callbacks;
using MobileApp.Logging;
using MobileApp.Enums;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;

namespace MobileApp.Session
{
    public class AppSession : IDataAccessCallback, IOnlineOperationCallback, IMfaCallback, ILoginCallback, ICertificateCallback,
        IOfflineOperationCallback, IHandleExceptionCallback, ISyncCallback, IMessageCallback, ILogCallback, IDisposable, INotifyPropertyChanged
    {
        #region Static members

        /// <summary>
        /// Static delegate that other code calls to reach the active session; as an uninitialized
        /// static field it is null until something assigns it.
        /// </summary>
        public static Func<AppSession> GetCurrentSession;

        #endregion

        /// <summary>
        /// Backing field for IsSyncRunning; this class writes it only through the property setter,
        /// so each write raises PropertyChanged.
        /// </summary>
        private bool _isSyncRunning;

        #region Data Access

        public DataAccess DataAccess { get; }

        public CachedData CachedData { get; }

        /// <summary>
        /// Password given to the constructor; GetLastValidOnlinePassword returns it, and the public
        /// setter lets other code replace it.
        /// </summary>
        public string UsedPassword { get; set; }

        /// <summary>
        /// Read through DataAccess.UserProfile on every access, so it follows whatever profile
        /// DataAccess holds at that moment.
        /// </summary>
        public Guid CurrentProfileId => DataAccess.UserProfile.ProfileId;

        #endregion

        #region Properties

        public bool IsSyncRunning
        {
            get => _isSyncRunning;
            // Raises PropertyChanged("IsSyncRunning") even when the value is unchanged;
            // SyncStateChanged skips the write in that case.
            set
            {
                _isSyncRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, DbProfileChanged returns at once; it changes only through
        /// SetIgnoreDbProfileChangedEvent.
        /// </summary>
        public bool IgnoreDbProfileChangedEvent { get; private set; }

        #endregion

        public AppSession(UserProfile dbProfile, string usedPassword)
        {
            string iconPath;
            // Android keeps icons in MyDocuments/icons, while iOS steps up one folder from
            // MyDocuments into Library/icons; any other device type throws before any member is
            // assigned.
            switch (AppInformation.AppDeviceType)
            {
                case DeviceType.Android:
                    iconPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "icons");
                    break;
                case DeviceType.Ios:
                    iconPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "..", "Library", "icons");
                    break;
                default:
                    throw new NotImplementedException("Platform not supported");
            }

            // Assigned before DataAccess is created, so both are already set if the DataAccess
            // constructor calls back into this object.
            this.UsedPassword = usedPassword;
            this.TaskManagerCallback = new TaskManagerCallback();
            this.DataAccess = new DataAccess(dbProfile, this, new DataAccessConfiguration { ImagePath = iconPath });
            // The same method group is passed to Unsubscribe in Dispose, so the handler must stay
            // this method for the removal to match.
            this.DataAccess.Distributor.Subscribe("ContainerOrItemsChanged", this.ContainerOrItemsChanged);
            // Built after DataAccess because it takes the DataAccess instance.
            this.CachedData = new CachedData(DataAccess);
        }

        #region IMfaCallback implementation

        /// <summary>
        /// Pushes the MFA popup, waits on the dialog's task until a button completes it, then pops
        /// the popup. Confirm gives the popup's RequestFields and Cancel gives null, so a null
        /// result means the user cancelled.
        /// </summary>
        public async Task<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>> OnRequestMfa(VelrivikMultiFactorAuthenticationRequest request)
        {
            MultiFactorAuthPopup multiFactorAuthPopup = new MultiFactorAuthPopup(request);

            AlertDialogBase<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>> mfaDlg = new AlertDialogBase<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>>(multiFactorAuthPopup)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                    DurationOut = 100,
                    ScaleOut = 0.6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            multiFactorAuthPopup.ConfirmButtonEventHandler += (sender, args) =>
            {
                // If sender is null, the ?. yields null, the same result as Cancel.
                mfaDlg.PageClosedTaskCompletionSource.SetResult(((MultiFactorAuthPopup)sender)?.RequestFields);
            };

            multiFactorAuthPopup.CancelButtonEventHandler += (sender, args) =>
            {
                mfaDlg.PageClosedTaskCompletionSource.SetResult(null);
            };

            await PopupNavigation.Instance.PushAsync(mfaDlg);

            var mfaData = await mfaDlg.PageClosedTask;

            await PopupNavigation.Instance.PopAsync();
            return mfaData;
        }

        #endregion

        #region IHandleExceptionCallback implementation

        /// <summary>
        /// Prefixes the full exception text with the context when one is given, e.g. context "Sync"
        /// logs "Sync: " followed by ex.ToString() as an error.
        /// </summary>
        public void HandleException(Exception ex, string context)
        {
            string warning = ex.ToString();
            if (context != null)
                warning = context + ": " + warning;

            CrossLoggingService.Current.Error(warning);
        }

        #endregion

        #region ISessionCallback implementation

        /// <summary>
        /// Saves the current profile into the stored profile list and publishes an edit event with
        /// the stored instance.
        /// </summary>
        public void DbProfileChanged()
        {
            if (this.IgnoreDbProfileChangedEvent) return;

            UserProfile profileCopy = this.DataAccess.UserProfile.Copy();
            List<UserProfile> dbProfiles = AppSettings.DatabaseProfiles;
            UserProfile oldProfile = dbProfiles.FirstOrDefault(p => p.ProfileId == profileCopy.ProfileId);
            if (oldProfile != null)
            {
                // Replacing at the same index keeps list order, e.g. [A, B, C] with B updated
                // becomes [A, B', C]; a profile with no matching ProfileId is appended at the end.
                int index = dbProfiles.IndexOf(oldProfile);
                dbProfiles.RemoveAt(index);
                dbProfiles.Insert(index, profileCopy);
            }
            else
            {
                dbProfiles.Add(profileCopy);
            }

            AppSettings.DatabaseProfiles = dbProfiles;

            App.Aggregators.PublishEditEvent(profileCopy);
        }

        public void SetIgnoreDbProfileChangedEvent(bool newValue)
        {
            this.IgnoreDbProfileChangedEvent = newValue;
        }

        public ITaskManagerCallback TaskManagerCallback { get; }

        #endregion

        #region ILoginCallback implementation

        /// <summary>
        /// Returns true whenever Login finishes; if Login throws, the exception propagates, but the
        /// finally block still pops a popup that was shown.
        /// </summary>
        public async Task<bool> RequestOnlineLogin()
        {
            var loginPopup = new LoginPopup();
            try
            {
                await loginPopup.Login(this);
            }
            finally
            {
                // prevents popup remains visible in UI (after unsuccessful login)
                if (loginPopup.UiDisplayed)
                    await PopupNavigation.Instance.PopAsync();
            }

            return true;
        }

        /// <summary>
        /// Both reconnect questions reuse ShowYesNoMessage and differ only in the resource key.
        /// </summary>
        public Task<bool> ShouldReconnectAfterSessionExpired()
        {
            return this.ShowYesNoMessage("ReconnectQuestion.OnSessionExpired");
        }

        public Task<bool> ShouldReconnectAfterCredentialsBecameInvalid()
        {
            return this.ShowYesNoMessage("ReconnectQuestion.OnCredentialsBecameInvalid");
        }

        /// <summary>
        /// The last password change is shown in local time, and the user name is read null-safely,
        /// so a missing profile passes null. The handler completes the dialog only when the sender
        /// is a ChangeUserPasswordPopup, and the popup is popped after its result arrives.
        /// </summary>
        public async Task<ChangeUserPasswordResult> RequestNewUserPassword(VelrivikPolicy policy, bool userHasToChangePasswordOnNextLogin, DateTime userLastPasswordChange)
        {
            ChangeUserPasswordPopup changePasswordPopup = new ChangeUserPasswordPopup(policy, userHasToChangePasswordOnNextLogin, userLastPasswordChange.ToLocalTime(), DataAccess?.UserProfile?.UserName);

            AlertDialogBase<ChangeUserPasswordResult> changePasswordDlg = new AlertDialogBase<ChangeUserPasswordResult>(changePasswordPopup)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationOut = 200,
                    ScaleOut = 0.6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            changePasswordPopup.ButtonEventHandler += (sender, args) =>
            {
                if (sender is ChangeUserPasswordPopup changeUserPassword)
                {
                    changePasswordDlg.PageClosedTaskCompletionSource.SetResult(changeUserPassword.UserResult);
                }
            };

            await PopupNavigation.Instance.PushAsync(changePasswordDlg);

            var result = await changePasswordDlg.PageClosedTask;

            await PopupNavigation.Instance.PopAsync();

            return result;
        }

        public string GetLastValidOnlinePassword()
        {
            return this.UsedPassword;
        }

        /// <summary>
        /// The event is unsubscribed before DataAccess is disposed, while its Distributor can still
        /// be reached.
        /// </summary>
        public void Dispose()
        {
            this.DataAccess.Distributor.Unsubscribe("ContainerOrItemsChanged", this.ContainerOrItemsChanged);
            this.DataAccess?.Dispose();
        }

        #endregion

        #region IAutomaticSyncCallback implementation

        /// <summary>
        /// A manual sync always runs. An automatic sync runs unless SyncMode is Disabled, or is
        /// OnlyWiFi with no WiFi profile; an unknown mode falls through to default and runs.
        /// </summary>
        public bool ShouldExecuteSync(bool isManualSync)
        {
            if (isManualSync)
                return true;

            switch (AppSettings.SyncMode)
            {
                // don't automatically execute sync
                case AutomaticSyncMode.Disabled:
                    return false;

                // only sync if WiFi connection is available
                case AutomaticSyncMode.OnlyWiFi:
                    return this.IsWifiConnectionAvailable();

                // always execute sync
                case AutomaticSyncMode.EveryConnection:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Runs on the UI thread with an empty title; the resource key is translated through
        /// Instant(), and the Ok text is the only button.
        /// </summary>
        public Task ShowMessage(string resourceName)
        {
            return UiThread.ExecuteAsyncOnUi(async () =>
                await PopupHelper.DisplayAlert("", resourceName.Instant(), "Global.Ok".Instant(), null));
        }

        /// <summary>
        /// The No text goes in the argument slot ShowMessage uses for Ok, and the Yes text goes in
        /// the slot it leaves null; the bool from DisplayAlert is returned unchanged.
        /// </summary>
        public Task<bool> ShowYesNoMessage(string resourceName)
        {
            return UiThread.ExecuteAsyncOnUi(async () =>
            {
                var resource = string.Format(resourceName.Instant());
                var positiveButtonText = "Global.Yes".Instant();
                var negativeButtonText = "Global.No".Instant();

                return await PopupHelper.DisplayAlert("", resource, negativeButtonText, positiveButtonText);
            });
        }

        /// <summary>
        /// Synchronous unlike the other prompts: the calling thread blocks on GetResult while the
        /// push and pop run on the UI thread and the user picks an action.
        /// </summary>
        public InvalidCertificateAction GetActionForInvalidCertificate()
        {
            var certificateWarningPopup = new CertificateWarningPopup();

            AlertDialogBase<InvalidCertificateAction> warningDlg = new AlertDialogBase<InvalidCertificateAction>(certificateWarningPopup)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationOut = 200,
                    ScaleOut = 0.6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            certificateWarningPopup.ButtonEventHandler += (sender, args) =>
            {
                if (sender is CertificateWarningPopup certificateWarning)
                {
                    // Presses that leave Result empty are ignored, so the dialog stays open until
                    // a concrete action is chosen.
                    if (certificateWarning.Result.HasValue)
                    {
                        warningDlg.PageClosedTaskCompletionSource.SetResult(certificateWarning.Result.Value);
                    }
                }
            };

            UiThread.ExecuteOnUi(() => { return PopupNavigation.Instance.PushAsync(warningDlg); }).GetAwaiter().GetResult();

            var result = warningDlg.PageClosedTask.GetAwaiter().GetResult();

            UiThread.ExecuteOnUi(() => { return PopupNavigation.Instance.PopAsync(); }).GetAwaiter().GetResult();

            return result;
        }

        /// <summary>
        /// Delegates to the platform's IHttpMessageHandlerFactory, passing along the predicate that
        /// decides whether to accept an invalid certificate.
        /// </summary>
        public HttpMessageHandler CreateHttpHandler(Func<X509Certificate2, bool> funcShouldAcceptInvalidCertificate)
        {
            return DependencyService.Get<IHttpMessageHandlerFactory>().CreateHttpMessageHandler(
                funcShouldAcceptInvalidCertificate);
        }

        /// <summary>
        /// Both sync notifications go through SyncStateChanged, so repeated start or finish calls
        /// do not raise PropertyChanged again.
        /// </summary>
        public async Task SyncStarted()
        {
            // mark the current state of sync. Required for bindings
            await this.SyncStateChanged(true);
        }

        public async Task SyncFinished()
        {
            // mark the current state of sync. Required for bindings
            await this.SyncStateChanged(false);
        }

        /// <summary>
        /// Re-encrypts the stored password only when biometric login is already set up, which is
        /// shown by a non-null FingerprintEncryptedPassword.
        /// </summary>
        public void OfflinePwChanged(string offlinePw)
        {
            if (DataAccess.UserProfile.FingerprintEncryptedPassword != null)
                this.ConfigureBiometricLogin(offlinePw);
        }

        /// <summary>
        /// A counter above zero means an earlier entry was wrong: counter 0 shows only the required
        /// message, while counter 1 adds a blank line and the wrong-password text.
        /// </summary>
        public async Task<string> RequestOfflineDatabasePassword(int counter)
        {
            var message = "UserPassword.MigrationOfflinePasswordRequiredMessage".Instant();

            if (counter > 0)
                message += Environment.NewLine + Environment.NewLine + "UserPassword.MigrationPasswordWrongCountMessage".Instant();

            // The dialog result is cast to string, so whatever the input dialog returns must be a
            // string or null.
            return (string)await PopupHelper.DisplayInputDialog(InputType.Password, "",
                "UserPassword.MigrationOfflinePasswordRequiredTitle".Instant(),
                message);
        }

        #endregion

        #region ILogCallback implementation

        /// <summary>
        /// These ILogCallback members forward directly to the cross-platform logging service at the
        /// matching level.
        /// </summary>
        public void Info(string message)
        {
            CrossLoggingService.Current.Info(message);
        }

        public void Error(Exception exception, string whatHappened)
        {
            CrossLoggingService.Current.Error(exception, whatHappened);
        }

        public void Warning(string warning)
        {
            CrossLoggingService.Current.Warn(warning);
        }

        public void Fatal(string message)
        {
            CrossLoggingService.Current.Fatal(message);
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// If no IFingerprint service is registered, nothing changes. Otherwise the password bytes
        /// are encrypted with the database name, and DbProfileChanged saves the profile, unless
        /// IgnoreDbProfileChangedEvent is set.
        /// </summary>
        private void ConfigureBiometricLogin(string offlinePw)
        {
            // reinit value
            IFingerprint fingerprint = DependencyService.Get<IFingerprint>();
            if (fingerprint != null)
            {
                DataAccess.UserProfile.FingerprintEncryptedPassword = fingerprint.EncryptPassword(DataAccess.UserProfile.DatabaseName, offlinePw.GetBytes());
                this.DbProfileChanged();
            }
        }

        /// <summary>
        /// Any container or item change queues a credential-store sync with a null argument.
        /// </summary>
        private void ContainerOrItemsChanged()
        {
            App.BackgroundQueues.QueueSyncCredentialStore(null);
        }

        /// <summary>
        /// True if any active connection profile is WiFi, even when other profiles are also
        /// present.
        /// </summary>
        private bool IsWifiConnectionAvailable()
        {
            var connectionProfiles = Xamarin.Essentials.Connectivity.ConnectionProfiles;

            return connectionProfiles.Contains(Xamarin.Essentials.ConnectionProfile.WiFi);
        }

        /// <summary>
        /// The check and the write both run on the UI thread, so PropertyChanged reaches bindings
        /// there, and only a real change of state raises it.
        /// </summary>
        private async Task SyncStateChanged(bool newSyncState)
        {
            await UiThread.ExecuteOnUi(() =>
            {
                // update UI elements only if sync state has changed else return
                if (this.IsSyncRunning == newSyncState) return;

                // update actual sync state
                this.IsSyncRunning = newSyncState;
            });
        }
    }
}
