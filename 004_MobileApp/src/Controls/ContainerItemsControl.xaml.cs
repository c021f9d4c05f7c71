/*
 * Backs a Xamarin.Forms view that lists a container's items and exposes commands for them:
 * revealing and hiding decrypted passwords, generating passwords from a policy or a generator
 * popup, copying values to the clipboard, and showing or editing one-time-password secrets. Taps
 * and value edits arrive through lazily created DelegateCommand properties, which route to private
 * handlers that prompt for a decrypt reason when an item requires one and report failures through
 * ExceptionNotificationHelper. Visible OTP tokens share one timer, one dictionary of secrets keyed
 * by item Id and one next-refresh time. Showing a token starts the timer, and hiding the last one
 * stops it. Switching IsReadOnly or ForceStopOtpRefresh hides every token and clears the stored
 * secrets.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi.Data;
using VelrivikApi.Managers;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using MobileApp.Enums;
using MobileApp.NativeFeatures;
using MobileApp.Page.Dialogs;
using MobileApp.Session;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Helper.Mapper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerItemsControl : ContentView
    {
        /// <summary>
        /// Assigning the list runs CheckPlausi on each item through the OnPropertyChanged override
        /// further down.
        /// </summary>
        public static readonly BindableProperty ContainerItemsProperty = BindableProperty.Create(nameof(ContainerItems), typeof(System.Collections.Generic.List<MtoContainerItem>), typeof(ContainerItemsControl), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, so the tap and OTP handlers behave as in viewing mode until set
        /// otherwise; any change hides all OTP tokens and drops their stored secrets.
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
        /// A change in either direction hides all OTP tokens, clears the stored secrets and lets
        /// the refresh timer stop.
        /// </summary>
        public static readonly BindableProperty ForceStopOtpRefreshProperty = BindableProperty.Create(
            propertyName: nameof(ForceStopOtpRefresh), returnType: typeof(bool), declaringType: typeof(ContainerItemsControl), propertyChanged: (obj, oldVal, newVal) =>
             {
                 var root = obj as ContainerItemsControl;
                 root?.HideAllOtpTokens();
             });

        /// <summary>
        /// List of container items
        /// </summary>
        public List<MtoContainerItem> ContainerItems
        {
            set => SetValue(ContainerItemsProperty, value);
            get => (List<MtoContainerItem>) GetValue(ContainerItemsProperty);
        }

        /// <summary>
        /// Property to decide if container items are read only
        /// </summary>
        public bool IsReadOnly
        {
            set => SetValue(IsReadOnlyProperty, value);
            get => (bool) GetValue(IsReadOnlyProperty);
        }

        /// <summary>
        /// Container Item for customer where we can not suppress to show a password
        /// </summary>
        public bool AllowHiddenPasswordEntry
        {
            set => SetValue(AllowHiddenPasswordEntryProperty, value);
            get => (bool)GetValue(AllowHiddenPasswordEntryProperty);
        }

        /// <summary>
        /// Container item can decide based on the options if it can show or hide a password
        /// </summary>
        public bool CanShowOrHidePassword
        {
            set => SetValue(CanShowOrHidePasswordProperty, value);
            get => (bool) GetValue(CanShowOrHidePasswordProperty);
        }

        public bool ForceStopOtpRefresh
        {
            set => SetValue(ForceStopOtpRefreshProperty, value);
            get => (bool) GetValue(ForceStopOtpRefreshProperty);
        }

        private double _otpRefreshProgress;

        /// <summary>
        /// Remaining share of a 30-second OTP window, clamped at 0. It is raised through
        /// OnPropertyChanged so the XAML can bind to it, although it is a plain property rather
        /// than a bindable one.
        /// </summary>
        public double OtpRefreshProgress
        {
            get => _otpRefreshProgress;
            set
            {
                _otpRefreshProgress = value;
                OnPropertyChanged(nameof(OtpRefreshProgress));
            }
        }

        private bool _otpRefreshOver10Seconds;

        /// <summary>
        /// True while more than 10 seconds remain before the next OTP refresh, as computed by
        /// CalculateOtpProgress.
        /// </summary>
        public bool OtpRefreshOver10Seconds
        {
            get => _otpRefreshOver10Seconds;
            set
            {
                _otpRefreshOver10Seconds = value;
                OnPropertyChanged(nameof(OtpRefreshOver10Seconds));
            }
        }

        /// <summary>
        /// Ticks every 20 ms while at least one OTP token is shown. Being a System.Timers.Timer,
        /// its Elapsed handler runs off the UI thread, which is why OtpTimerElapsed marshals its
        /// updates through UiThread.
        /// </summary>
        private readonly System.Timers.Timer _otpRefreshTimer = new System.Timers.Timer(20) {AutoReset = true, Enabled = false};

        /// <summary>
        /// Secrets of the items whose OTP token is currently visible, keyed by item Id, so the
        /// timer can regenerate tokens without reading the items again; an entry is removed when
        /// its token is hidden.
        /// </summary>
        private readonly Dictionary<Guid, string> _otpSecrets = new Dictionary<Guid, string>();

        /// <summary>
        /// One expiration time shared by all visible tokens; each regeneration overwrites it with
        /// the latest result.
        /// </summary>
        private DateTime _otpNextRefreshTime;

        public ContainerItemsControl()
        {
            InitializeComponent();
            // Subscribed once for the control's lifetime; the timer itself stays disabled until
            // StartOtpTimer runs.
            _otpRefreshTimer.Elapsed += OtpTimerElapsed;
        }

        #region View Functions

        /// <summary>
        /// Takes a given Container Item and if its password value is not decrypted yet it tries to
        /// decrypt it, asking for a decrypt reason if required. Afterwards the password value is shown
        /// </summary>
        /// <param name="containerItem">Container Item with valid data</param>
        private async void DecryptContainerItemPasswordValue(MtoContainerItem containerItem)
        {
            if (containerItem == null)
                return;

            // Already revealed, so there is nothing to decrypt or show.
            if (containerItem.ShowPasswordValue)
                return;

            // if value is not decrypted, do it now
            if (containerItem.PasswordValue == null)
            {
                var reason = string.Empty;
                // A required reason is asked for first. Cancelling the dialog (null) or entering
                // only whitespace aborts without decrypting.
                if (containerItem.SecretValueRequiredReason)
                {
                    var value = await PopupHelper.DisplayInputDialog(InputType.Text, "", null,"Password.DecryptReason", true);
                    if (value != null)
                    {
                        reason = (string) value;
                    }

                    if (string.IsNullOrWhiteSpace(reason))
                    {
                        return;
                    }
                }

                string decryptedValue = "";
                try
                {
                    // Decrypts through the current session's container operations. On failure the
                    // error is shown and the item stays unchanged and hidden.
                    decryptedValue = AppSession.GetCurrentSession().DataAccess.Operations.ContainerOperations.DecryptContainerItem(containerItem, reason, true);
                }
                catch (Exception exception)
                {
                    ExceptionNotificationHelper.ShowMessage(exception);
                    return;
                }

                // Caching the clear value means a later reveal after HidePassword skips both the
                // reason prompt and the decryption.
                containerItem.PasswordValue = decryptedValue;
            }

            containerItem.ShowPasswordValue = true;
        }

        /// <summary>
        /// Hide the currently shown password value
        /// </summary>
        /// <param name="containerItem">Container Item with valid data</param>
        private void HidePassword(MtoContainerItem containerItem)
        {
            if (containerItem == null)
                return;

            // Hiding only clears the visibility flag; the decrypted PasswordValue stays cached on
            // the item.
            if (!containerItem.ShowPasswordValue)
                return;

            containerItem.ShowPasswordValue = false;
        }

        private async Task<string> OpenPasswordGenerator()
        {
            return await PopupHelper.OpenPasswordGenerator();
        }

        /// <summary>
        /// Generate a new password based on the restrictions of the Policy or our generator mechanism if no
        /// policy is used
        /// </summary>
        /// <param name="containerItem">Container Item for which we want to generate a password</param>
        private async void GeneratePassword(MtoContainerItem containerItem)
        {
            if (containerItem == null)
                return;

            try
            {
                string password = "";
                if (!containerItem.PolicyId.HasValue)
                {
                    // Without a policy, the user picks a password in the generator popup. A null
                    // result means it was cancelled, and the item is left as it was.
                    password = await OpenPasswordGenerator();
                    if (password == null)
                        return;
                }
                else
                {
                    var session = AppSession.GetCurrentSession();
                    
                    // With a policy, the stored policy is loaded by Id, mapped to the API type and
                    // passed to the static generator together with a one-element list holding the
                    // current user name.
                    password = PasswordManager.GeneratePolicyPasswordStatic(
                        EntityToVelrivikApiMapper.MapPolicy(
                            await session.DataAccess.Operations.PolicyOperations.GetPolicy(containerItem.PolicyId.GetValueOrDefault())),
                        new List<string>() {session.DataAccess.UserProfile.UserName});
                }

                // Strength is computed from the new password before it is stored, so Quality and
                // PasswordValue describe the same value.
                containerItem.Quality = PasswordManager.GetPasswordStrengthStatic(password);
                containerItem.PasswordValue = password;
                // Set from a value never decrypted (null), the new password is not flagged by the setter.
                containerItem.IsPasswordValueChanged = true;
                // The Quality change is raised explicitly so that bindings to it refresh.
                containerItem.RaisePropertyChanged(nameof(containerItem.Quality));
            }
            catch (Exception exception)
            {
                ExceptionNotificationHelper.ShowMessage(exception);
            }
        }
        
        /// <summary>
        /// Default command which is executed when the user taps on a container item in read only mode.
        /// For a password it offers to copy the value to clipboard or to show the typing assistance,
        /// any other value is copied to clipboard
        /// </summary>
        /// <param name="item">Current container item</param>
        private async void ItemTaped(MtoContainerItem item)
        {
            // Taps do nothing while the control is editable.
            if (!IsReadOnly)
                return;

            if (item == null)
                return;

            if (item.ContainerItemType == MtoContainerItemType.Password)
            {
                var restrictiveUser = AppSession.GetCurrentSession().DataAccess.UserInformation.IsRestrictiveUser;

                // Restrictive users get no copy or typing-assistance option for password items.
                // Other item types still take the else branch below and are copied for them.
                if (restrictiveUser)
                {
                    return;
                }

                var actionSheet = new Dictionary<string, ICommand>
                {
                    {"Global.CopyToClipboard", new DelegateCommand(() => CopyItemValueToClipboard(item))},
                    {"Password.TypingAssistance", new DelegateCommand(() => ShowLargePasswordInPopup(item))}
                };

                // Shows the two options plus a cancel entry whose command is null. Choosing cancel
                // therefore leaves action null, and nothing runs.
                var action = await PopupHelper.DisplayActionSheet("", new KeyValuePair<string, ICommand>("Global.Cancel", null),
                    actionSheet, true);
                
                action?.Execute(null);
            }
            else
            {
                // Any non-password item is copied straight away. For OTP items, the current token
                // rather than the secret ends up on the clipboard.
                CopyItemValueToClipboard(item);
            }
        }

        /// <summary>
        /// Copy the content of the current item to clipboard is popup a notification message and informs
        /// the user that he can paste his clipboard content into another application
        /// </summary>
        /// <param name="item">Current container item</param>
        private async void CopyItemValueToClipboard(MtoContainerItem item)
        {
            string value;
            if (item.IsProtected)
            {
                // Protected values go through DecryptPassword, which may prompt for a reason and
                // returns null when that prompt is cancelled.
                value = await DecryptPassword(item);
            }
            else
            {
                value = item.GetValueAsString();
            }

            // A null value means the reason prompt was cancelled, so the copy is abandoned without
            // a message.
            if (value == null)
                return;

            // For OTP items the value read is the secret. It is turned into the current one-time
            // password so the clipboard receives the token.
            if (item.ContainerItemType == MtoContainerItemType.OTP)
            {
                if(string.IsNullOrWhiteSpace(value))
                {
                    PopupHelper.DisplayAlert(null, "Password.NoOtpSecretConfigured", "Global.Ok", null, true);
                    return;
                }

                try
                {
                    value = OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(value).OneTimePassword;
                }
                catch (Exception exception)
                {
                    ExceptionNotificationHelper.ShowMessage(exception);
                    return;
                }
            }
            else if(string.IsNullOrWhiteSpace(value))
            {
                PopupHelper.DisplayAlert(null, string.Format(TranslateExtension.Instant("Password.PasswordFieldEmpty"), item.Name), TranslateExtension.Instant("Global.Ok"), null, false);
                return; 
            }
            
            // Sets the clipboard through Xamarin.Essentials, then posts a confirmation toast on
            // the UI thread via the IMessageAlert dependency service. The toast is skipped if no
            // implementation is registered.
            await Clipboard.SetTextAsync(value);

            await MobileApp.Threading.UiThread.ExecuteOnUi(() =>
            {
                DependencyService.Get<IMessageAlert>()?.ShortAlert(string.Format(TranslateExtension.Instant("Detail.CopiedToClipboard"), item.Name));
            });
        }

        private async void ShowLargePasswordInPopup(MtoContainerItem item)
        {
            // Only password items reach this method, from ItemTaped; any other type is rejected
            // with an exception.
            if (item.ContainerItemType != MtoContainerItemType.Password)
                throw new ArgumentException("The item is no Password item!", nameof(item));

            // DecryptPassword returns null on a cancelled reason prompt. The blank check below
            // treats that like an empty password and shows the empty-field alert.
            var value = await DecryptPassword(item);

            if (string.IsNullOrWhiteSpace(value))
            {
                PopupHelper.DisplayAlert(null, string.Format(TranslateExtension.Instant("Password.PasswordFieldEmpty"), item.Name), TranslateExtension.Instant("Global.Ok"), null, false);
                return;
            }

            await PopupHelper.ShowTypingAidPopup(value);
        }

        /// <summary>
        /// Decrypt a given Password item by asking the user for a decrypt reason. If the Password item
        /// does not need a reason no question will be shown.
        /// </summary>
        /// <param name="item">Current container item</param>
        /// <returns>Decrypted Password value</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private async Task<string> DecryptPassword(MtoContainerItem item)
        {
            // Unlike the view handlers, this helper throws on a null item or an item that is not
            // protected, so callers check IsProtected or the item type first.
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (!item.IsProtected)
                throw new ArgumentException("The item is no Password item!", nameof(item));

            var reason = "";
            // Same reason flow as DecryptContainerItemPasswordValue: cancelling or giving a blank
            // reason returns null instead of a value.
            if (item.SecretValueRequiredReason)
            {
                var value = await PopupHelper.DisplayInputDialog(InputType.Text, "", null,"Password.DecryptReason", true);
                if (value != null)
                {
                    reason = (string)value;
                }

                if (string.IsNullOrWhiteSpace(reason))
                {
                    return null;
                }
            }

            // Reads the value through GetValueAsString with the reason; PasswordValue and
            // ShowPasswordValue are not set here.
            return item.GetValueAsString(reason);
        }

        private void ItemValueChanged(object args)
        {
            (args as MtoContainerItem)?.CheckPlausi();
        }

        /// <summary>
        /// Reached from DoOtpActionCommand. Arguments that are not OTP container items are ignored.
        /// </summary>
        private void DoOtpAction(object args)
        {
            var item = args as MtoContainerItem;

            if (item == null || item.ContainerItemType != MtoContainerItemType.OTP)
                return;

            // In edit mode the OTP action opens the secret editor instead of toggling the token.
            if (!IsReadOnly)
            {
                ChangeOtpSecretForItem(item);
                return;
            }

            // A tap on a visible token hides it, forgets its secret, and stops the timer if no
            // other token is still visible.
            if (item.IsOtpTokenVisible)
            {
                item.IsOtpTokenVisible = false;
                item.CurrentOtpToken = null;

                if (_otpSecrets.ContainsKey(item.Id))
                    _otpSecrets.Remove(item.Id);

                StopOtpTimerIfRequired();
                return;
            }

            VelrivikGoogleAuthenticatorResult otpResult;

            try
            {
                // The secret is read without a decrypt-reason prompt. A blank secret shows an
                // alert, and no token is produced.
                var secret = item.GetValueAsString();

                if (string.IsNullOrWhiteSpace(secret))
                {
                    PopupHelper.DisplayAlert(null, "Password.NoOtpSecretConfigured", "Global.Ok", null, true);
                    return;
                }
                // Errors from reading the secret or generating the token are reported and leave
                // the item hidden. The secret is stored only after generation succeeds.
                otpResult = OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(secret);

                _otpSecrets[item.Id] = secret;
            }
            catch (Exception exception)
            {
                ExceptionNotificationHelper.ShowMessage(exception);
                return;
            }

            if (otpResult == null)
                return;

            // Overwrites the shared refresh time, so the progress value follows the window of the
            // most recently shown token.
            _otpNextRefreshTime = otpResult.ExpirationTimestamp;
            CalculateOtpProgress();

            // Tokens are shown spaced out; for example, "123456" becomes "1 2 3  4 5 6".
            item.CurrentOtpToken = InsertSpacesIntoToken(otpResult.OneTimePassword);
            item.IsOtpTokenVisible = true;

            StartOtpTimer();
        }

        /// <summary>
        /// Hide all OTP tokens in the item stack
        /// </summary>
        private void HideAllOtpTokens()
        {
            // Called from both property-change handlers. Every item is reset whatever its type,
            // and the timer is stopped once no token is visible.
            ContainerItems.ForEach((i) =>
            {
                i.IsOtpTokenVisible = false;
                i.CurrentOtpToken = "";
            });
            _otpSecrets.Clear();
            StopOtpTimerIfRequired();
        }

        /// <summary>
        /// Start the OTP refresh timer
        /// </summary>
        private void StartOtpTimer()
        {
            // Guarded so that showing another token does not restart an already running timer.
            if (!_otpRefreshTimer.Enabled)
            {
                _otpRefreshTimer.Start();
            }
        }

        /// <summary>
        /// Check if the timer is required, if not stop it, this must explicitly be called
        /// </summary>
        private void StopOtpTimerIfRequired()
        {
            // Any visible token keeps the timer running. Callers must invoke this after hiding
            // tokens, because nothing else stops the timer.
            if (ContainerItems.Any((i) => i.IsOtpTokenVisible))
                return;

            _otpRefreshTimer.Stop();
        }

        /// <summary>
        /// Called every timer tick
        /// If the timer ticked after _otpNextRefresh was reached will re-generate all
        /// otp codes if required
        /// </summary>
        private async void OtpTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Progress is refreshed on every 20 ms tick, on the UI thread because the timer fires
            // on a worker thread.
            await UiThread.ExecuteOnUi(() => CalculateOtpProgress());

            // Tokens are regenerated only once the shared expiration has passed, compared against
            // UTC now.
            if (_otpNextRefreshTime > DateTime.UtcNow)
                return;

            // Each visible token is regenerated from its stored secret. Every success moves the
            // shared expiration forward, so one refresh serves all items in the loop.
            foreach (var item in ContainerItems.Where((i) => i.IsOtpTokenVisible))
            {
                string newToken = "";
                // A missing secret or a generation failure leaves newToken empty, which hides that
                // item's token below instead of leaving a stale one.
                if (_otpSecrets.TryGetValue(item.Id, out var secret))
                {
                    try
                    {
                        var otpResult = OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(secret);
                        newToken = otpResult.OneTimePassword;
                        _otpNextRefreshTime = otpResult.ExpirationTimestamp;
                    }
                    catch
                    {
                        //ignored
                    }
                }

                // Item properties are changed on the UI thread, and the loop waits for each update
                // before moving to the next item.
                await UiThread.ExecuteOnUi(() =>
                {                    
                    if (!string.IsNullOrWhiteSpace(newToken))
                    {
                        newToken = InsertSpacesIntoToken(newToken);
                        item.CurrentOtpToken = newToken;
                    }
                    else
                    {
                        item.IsOtpTokenVisible = false;
                        item.CurrentOtpToken = "";
                    }
                });
            }
        }

        private string InsertSpacesIntoToken(string input)
        {
            // Only six-character tokens are spaced; any other length, including null, is returned
            // unchanged.
            if (input?.Length != 6)
                return input;

            // Inserts run from the right, so earlier positions stay valid: "123456" becomes "12345
            // 6", then "1234 5 6", "123  4 5 6", "12 3  4 5 6" and finally "1 2 3  4 5 6", with a
            // double space between the halves.
            return input.Insert(5, " ").Insert(4, " ").Insert(3, "  ").Insert(2, " ").Insert(1, " ");
        }

        private void CalculateOtpProgress()
        {
            // Milliseconds left until the shared refresh time; this turns negative once that time
            // has passed.
            var progress = (_otpNextRefreshTime - DateTime.UtcNow).TotalMilliseconds;

            // Example: 12000 ms left gives true, and 9000 ms gives false.
            OtpRefreshOver10Seconds = progress > 10000;

            // Divided by a fixed 30-second window: 15000 ms left gives 0.5, and an expired time
            // gives 0 after the clamp below. Only the lower bound is clamped.
            var relative = progress / 30000;
            OtpRefreshProgress = Math.Max(0, relative);
        }

        private async Task ChangeOtpSecretForItem(MtoContainerItem item)
        {
            if (item == null || item.ContainerItemType != MtoContainerItemType.OTP)
                return;

            // The popup content reports its button press through ButtonEventHandler, which
            // completes the dialog's task with the entered secret.
            var popupContent = new EditOtpSecretPopup();
            var popupDlg = new AlertDialogBase<string>(popupContent)
            {
                Animation = new ScaleAnimation()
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

            popupContent.ButtonEventHandler += (sender, args) =>
            {
                if (sender is EditOtpSecretPopup popup)
                    popupDlg.PageClosedTaskCompletionSource.SetResult(popup.SecretValue);
            };

            // Pushes the popup, waits for the button result, then pops it. The awaited task
            // completes only through the handler above.
            await PopupNavigation.Instance.PushAsync(popupDlg);
            var newSecretValue = await popupDlg.PageClosedTask;
            await PopupNavigation.Instance.PopAsync();

            // A null result is treated as cancel and leaves the item unchanged. An empty string is
            // kept and marks the OTP as not configured.
            if (newSecretValue == null)
                return;
            
            item.PasswordValue = newSecretValue;
            // Marked as changed explicitly alongside the new value, as GeneratePassword also does.
            item.IsPasswordValueChanged = true;

            if (string.IsNullOrWhiteSpace(item.PasswordValue))
            {
                item.OtpPlaceholder = TranslateExtension.Instant("Password.Otp.NotConfigured");
            }
            else
            {
                item.OtpPlaceholder = TranslateExtension.Instant("Password.Otp.Changed");
            }
        }

        /// <summary>
        /// Runs for this control's own raised properties and, in Xamarin.Forms, for bindable
        /// property changes such as ContainerItems.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // A newly assigned list has CheckPlausi run on every item before change listeners are
            // notified.
            if (propertyName == nameof(ContainerItems) && ContainerItems != null)
            {
                foreach (var containerItem in ContainerItems)
                {
                    containerItem.CheckPlausi();
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region commands

        private DelegateCommand<MtoContainerItem> _decryptCommand;

        /// <summary>
        /// Commands are created on first access and then reused. DecryptCommand wraps its async
        /// void handler in a lambda, while the others pass the method group directly.
        /// </summary>
        public DelegateCommand<MtoContainerItem> DecryptCommand => _decryptCommand ?? (_decryptCommand = new DelegateCommand<MtoContainerItem>(item => DecryptContainerItemPasswordValue(item)));

        private DelegateCommand<MtoContainerItem> _hidePasswordCommand;

        public DelegateCommand<MtoContainerItem> HidePasswordCommand => _hidePasswordCommand ?? (_hidePasswordCommand = new DelegateCommand<MtoContainerItem>(HidePassword));

        private DelegateCommand<MtoContainerItem> _generatePasswordCommand;
        public DelegateCommand<MtoContainerItem> GeneratePasswordCommand => _generatePasswordCommand ?? (_generatePasswordCommand = new DelegateCommand<MtoContainerItem>(GeneratePassword));
        private DelegateCommand<MtoContainerItem> _itemTapedCommand;
        public DelegateCommand<MtoContainerItem> ItemTapedCommand => _itemTapedCommand ?? (_itemTapedCommand = new DelegateCommand<MtoContainerItem>(ItemTaped));

        private DelegateCommand<object> _itemValueChangedCommand;
        public DelegateCommand<object> ItemValueChangedCommand => _itemValueChangedCommand ?? (_itemValueChangedCommand = new DelegateCommand<object>(ItemValueChanged));

        private DelegateCommand<object> _doOtpActionCommand;
        public DelegateCommand<object> DoOtpActionCommand => _doOtpActionCommand ?? (_doOtpActionCommand = new DelegateCommand<object>(DoOtpAction));

        #endregion
    }
}
