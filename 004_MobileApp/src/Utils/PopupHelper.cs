using MobileApp.Interfaces;
using MobileApp.Page.Dialogs;
using MobileApp.View;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using MobileApp.Enums;
using NotNullAttribute = OfflineAccessDataLayer.Annotations.NotNullAttribute;
using Xamarin.Forms;

namespace MobileApp.Utils
{
    /// <summary>
    /// Kapselt das Anzeigen von PopUps wie z.B. Nachrichten
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        /// Shared instance; PrivacyPolicyHelper builds an identical animation of its own.
        /// </summary>
        public static readonly ScaleAnimation DefaultAnimation = new ScaleAnimation
        {
            PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
            DurationIn = 200,
            ScaleIn = 1.4,
            EasingIn = Easing.SinOut,
            PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
            DurationOut = 200,
            ScaleOut = 0.6,
            EasingOut = Easing.SinIn,
            HasBackgroundAnimation = true,
        };

        /// <summary>
        /// Displays a message box on top of the current page and handles the user input.
        /// </summary>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message to display</param>
        /// <param name="cancel">Description of the close/cancel button</param>
        /// <param name="accept">Description of the accept button</param>
        /// <param name="needTranslation">If set to false, the title, message, cancel and accept parameters needs to be translated before calling this method. Default is set to false because language can't change dynamically</param>
        /// <returns>True, if accept is pressed or false, if cancel was pressed.</returns>
        public static async Task<bool> DisplayAlert(string title, string message, string cancel, string accept = null, bool needTranslation = false)
        {
            MessageBoxConfig config = new MessageBoxConfig
            {
                Title = title,
                Message = message,
                NegativeText = cancel,
                PositiveText = accept,
                NeedTranslation = needTranslation
            };

            // Initialize must run before the popup is wrapped and shown.
            CustomMessageBoxPopup customMessageBox = new CustomMessageBoxPopup();
            customMessageBox.Initialize(config);

            var popupDlg = new AlertDialogBase<bool>(customMessageBox)
            {
                Animation = DefaultAnimation,
                HasSystemPadding = Device.RuntimePlatform == Device.Android
            };

            customMessageBox.ButtonEventHandler += (sender, args) =>
            {
                if (sender is CustomMessageBoxPopup msgBox)
                {
                    // Only a real decision completes the task. A null decision keeps the dialog
                    // open, so the await below waits for another press.
                    if (msgBox.UserDesicion != null)
                        popupDlg.PageClosedTaskCompletionSource.SetResult(msgBox.UserDesicion.Value);
                }
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(popupDlg);

            //Wait for user
            var result = await popupDlg.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();

            return result;
        }

        /// <summary>
        /// Shows a message given as translation keys, with an OK button only.
        /// </summary>
        public static Task<bool> DisplayAlert(string title, string message) => DisplayAlert(title, message, "Global.Ok", null, true);

        public static async Task<ICommand> DisplayActionSheet(string title, KeyValuePair<string, ICommand>? cancel, Dictionary<string, ICommand> buttonsWithCommand, bool needTranslation = false)
        {
            ActionSheetConfig config = new ActionSheetConfig
            {
                Title = title,
                NeedTranslation = needTranslation,
                Buttons = new Dictionary<string, ICommand>()
            };

            // Without a cancel entry the sheet has no cancel button.
            if(cancel != null)
                config.Cancel = new KeyValuePair<string, ICommand>(cancel.Value.Key, cancel.Value.Value);

            foreach (var buttonWithCommand in buttonsWithCommand)
            {
                // Dictionary.Add throws on duplicate labels.
                config.Buttons.Add(buttonWithCommand.Key, buttonWithCommand.Value);
            }

            CustomActionSheetPopup customActionSheet = new CustomActionSheetPopup();
            customActionSheet.Initialize(config);

            var popupDlg = new AlertDialogBase<ICommand>(customActionSheet)
            {
                Animation = DefaultAnimation,
                HasSystemPadding = Device.RuntimePlatform == Device.Android
            };

            customActionSheet.ButtonEventHandler += (sender, args) =>
            {
                if (sender is CustomActionSheetPopup actionSheet)
                {
                    // The result may be null when the chosen entry has no command.
                    popupDlg.PageClosedTaskCompletionSource.SetResult(actionSheet.ExecuteCommand);
                }
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(popupDlg);

            //Wait for user
            var selectedCommand = await popupDlg.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();

            return selectedCommand;
        }

        /// <summary>
        /// Zeigt einen Dialog mit einer Eingabe an
        /// </summary>
        /// <param name="inputType">Inputart, z.B. Text</param>
        /// <param name="defaultValue">Vorgabewert</param>
        /// <param name="title">Titel des Dialogs</param>
        /// <param name="message">Beschreibung des Dialogs</param>
        /// <param name="blockInputUntil">Block all user input up until this time. Useful when opened from AppSwitcher</param>
        /// <returns>Wert der hier eingegeben wurde, auslösendes Ereignis kann eine Animation sein, ansonsten NULL (keine Eingabe)</returns>
        public static async Task<object> DisplayInputDialog(InputType inputType, [NotNull] Object defaultValue, string title, string message, bool needTranslation = false, DateTime? blockInputUntil = null)
        {
            InputPopup inputPopup = new InputPopup(inputType, defaultValue, title, message, needTranslation);
            // Used after app switching so stray taps cannot confirm the input before the given
            // time.
            if(blockInputUntil != null)
                inputPopup.BlockApplyUntil(blockInputUntil.Value);

            var popupDlg = new AlertDialogBase<object>(inputPopup) { Animation = DefaultAnimation };

            inputPopup.ButtonEventHandler += (sender, args) =>
            {
                if (sender is InputPopup inputBx)
                    popupDlg.PageClosedTaskCompletionSource.SetResult(inputBx.Value);
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(popupDlg);

            //Wait for user
            var result = await popupDlg.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();

            return result;
        }

        public static Task<bool> DisplayUnderDevelopmentMessage()
        {
            // The keys are translation keys, hence needTranslation is true.
            return DisplayAlert("Global.UnderDevelopment.Title", "Global.UnderDevelopment.Message", "Global.Ok", needTranslation: true);
        }

        /// <summary>
        /// Opens a popup for the passed confirmable page, waits by returning the results, until the page was confirmed or cancelled
        /// </summary>
        /// <param name="page">Page, to display</param>
        /// <typeparam name="TResult">Type to return</typeparam>
        /// <typeparam name="TPage">Page to display</typeparam>
        public static async Task<TResult> OpenConfirmablePopup<TResult, TPage>(TPage page) where TResult : class where TPage : Xamarin.Forms.View, IConfirmable<TResult>
        {
            var pageClosedTaskCompletionSource = new AlertDialogBase<TResult>(page) { Animation = DefaultAnimation };
            page.ConfirmButtonEventHandler += (sender, args) =>
            {
                // The sender must be the page itself, because the cast is to TPage.
                pageClosedTaskCompletionSource.PageClosedTaskCompletionSource.SetResult(((TPage)sender).Result);
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(pageClosedTaskCompletionSource);

            //Wait for user
            var results = await pageClosedTaskCompletionSource.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();

            // A cancelled page yields null even if a result was set, which is why TResult must be
            // a class.
            if (page.WasCancelled)
                return null;

            return results;
        }

        public static async Task<string> OpenPasswordGenerator()
        {
            var page = new PasswordGeneratorPage();
            // The generator page needs async setup before it is shown.
            await page.Initialize();
            return await OpenConfirmablePopup<string, PasswordGeneratorPage>(page);
        }

        /// <summary>
        /// Displays a selectable list for the users to choose from
        /// </summary>
        /// <param name="selection">List to choose from</param>
        /// <param name="title">Displayed title of the dialog</param>
        /// <param name="confirmText">Displayed text for the OK button</param>
        /// <returns>NULL if cancelled otherwise the selected items</returns>
        public static async Task<List<T>> ShowDataSelection<T>(List<T> selection, string title, string confirmText) where T : ISelectableData
        {
            // Items are cast to ISelectableData for the page and back to T afterwards; a cancel
            // gives null.
            return (await PopupHelper.OpenConfirmablePopup<List<ISelectableData>, ListSelectionPage>(new ListSelectionPage(selection.Cast<ISelectableData>().ToList(), title, confirmText)))?.Cast<T>().ToList();
        }

        public static async Task ShowTypingAidPopup(string displayValue)
        {
            var typingAidPopup = new TypingAidPopup(displayValue);
            var popupDlg = new AlertDialogBase<object>(typingAidPopup) { Animation = DefaultAnimation};

            typingAidPopup.CloseButtonEventHandler += (sender, args) =>
            {
                // The result value is irrelevant; it only ends the wait.
                popupDlg.PageClosedTaskCompletionSource.SetResult(true);
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(popupDlg);

            //Wait for user
            await popupDlg.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
