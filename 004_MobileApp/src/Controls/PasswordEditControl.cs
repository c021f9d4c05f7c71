using System.Windows.Input;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using VelrivikApi.Managers;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// Edits a password: an entry that masks the text unless IsPasswordVisible (an editor for a
    /// visible multi-line value), buttons to reveal, hide and generate it, and a bar showing its
    /// quality. The commands get ContainerItem as parameter. Each text change recomputes
    /// PasswordQuality. A hidden password can be typed only when AllowHiddenPasswordEntry is set.
    /// </summary>
    public class PasswordEditControl : ContentView
    {
        public static readonly BindableProperty PasswordTextProperty = Create(nameof(PasswordText), typeof(string), null, BindingMode.TwoWay);
        /// <summary>
        /// Two-way, so a binding on the owner receives the quality computed from each new text.
        /// </summary>
        public static readonly BindableProperty PasswordQualityProperty = Create(nameof(PasswordQuality), typeof(int), 0, BindingMode.TwoWay);
        public static readonly BindableProperty IsPasswordVisibleProperty = Create(nameof(IsPasswordVisible), typeof(bool), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsReadonlyProperty = Create(nameof(IsReadonly), typeof(bool), false);
        public static readonly BindableProperty AllowHiddenPasswordEntryProperty = Create(nameof(AllowHiddenPasswordEntry), typeof(bool), false);
        public static readonly BindableProperty CanShowOrHidePasswordProperty = Create(nameof(CanShowOrHidePassword), typeof(bool), true);
        public static readonly BindableProperty ForceShowGeneratorProperty = Create(nameof(ForceShowGenerator), typeof(bool), false);
        public static readonly BindableProperty ShowPasswordQualityProperty = Create(nameof(ShowPasswordQuality), typeof(bool), false);
        public static readonly BindableProperty IsMultilineProperty = Create(nameof(IsMultiline), typeof(bool), false);
        public static readonly BindableProperty ContainerItemProperty = Create(nameof(ContainerItem), typeof(object), null);
        public static readonly BindableProperty RevealCommandProperty = Create(nameof(RevealCommand), typeof(ICommand), null);
        public static readonly BindableProperty HidePasswordCommandProperty = Create(nameof(HidePasswordCommand), typeof(ICommand), null);
        public static readonly BindableProperty GeneratePasswordCommandProperty = Create(nameof(GeneratePasswordCommand), typeof(ICommand), null);

        private readonly CustomEntry _entry = new CustomEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
        private readonly CustomEditor _editor = new CustomEditor { HorizontalOptions = LayoutOptions.FillAndExpand, AutoSize = EditorAutoSizeOption.TextChanges };
        private readonly Button _revealButton = new Button { Text = "PasswordEdit.Show".Instant() };
        private readonly Button _hideButton = new Button { Text = "PasswordEdit.Hide".Instant() };
        private readonly Button _generateButton = new Button { Text = "PasswordGenerator.GenerateNew".Instant() };
        private readonly ProgressBar _qualityBar = new ProgressBar { HeightRequest = 4 };

        public PasswordEditControl()
        {
            // Entry and editor both bind to PasswordText, so switching between them keeps the
            // text. Only one of them is visible at a time.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(PasswordText), BindingMode.TwoWay, source: this));
            _editor.SetBinding(Editor.TextProperty, new Binding(nameof(PasswordText), BindingMode.TwoWay, source: this));
            BindCommand(_revealButton, nameof(RevealCommand));
            BindCommand(_hideButton, nameof(HidePasswordCommand));
            BindCommand(_generateButton, nameof(GeneratePasswordCommand));

            Content = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _entry, _editor, _revealButton, _hideButton, _generateButton } },
                    _qualityBar
                }
            };
            // A changed callback does not run for default values, so the initial state is applied
            // here.
            UpdateView();
        }

        public string PasswordText { get => (string)GetValue(PasswordTextProperty); set => SetValue(PasswordTextProperty, value); }
        public int PasswordQuality { get => (int)GetValue(PasswordQualityProperty); set => SetValue(PasswordQualityProperty, value); }
        public bool IsPasswordVisible { get => (bool)GetValue(IsPasswordVisibleProperty); set => SetValue(IsPasswordVisibleProperty, value); }
        public bool IsReadonly { get => (bool)GetValue(IsReadonlyProperty); set => SetValue(IsReadonlyProperty, value); }
        public bool AllowHiddenPasswordEntry { get => (bool)GetValue(AllowHiddenPasswordEntryProperty); set => SetValue(AllowHiddenPasswordEntryProperty, value); }
        public bool CanShowOrHidePassword { get => (bool)GetValue(CanShowOrHidePasswordProperty); set => SetValue(CanShowOrHidePasswordProperty, value); }
        public bool ForceShowGenerator { get => (bool)GetValue(ForceShowGeneratorProperty); set => SetValue(ForceShowGeneratorProperty, value); }
        public bool ShowPasswordQuality { get => (bool)GetValue(ShowPasswordQualityProperty); set => SetValue(ShowPasswordQualityProperty, value); }
        public bool IsMultiline { get => (bool)GetValue(IsMultilineProperty); set => SetValue(IsMultilineProperty, value); }
        public object ContainerItem { get => GetValue(ContainerItemProperty); set => SetValue(ContainerItemProperty, value); }
        public ICommand RevealCommand { get => (ICommand)GetValue(RevealCommandProperty); set => SetValue(RevealCommandProperty, value); }
        public ICommand HidePasswordCommand { get => (ICommand)GetValue(HidePasswordCommandProperty); set => SetValue(HidePasswordCommandProperty, value); }
        public ICommand GeneratePasswordCommand { get => (ICommand)GetValue(GeneratePasswordCommandProperty); set => SetValue(GeneratePasswordCommandProperty, value); }

        /// <summary>
        /// Every property made here shares one changed callback that refreshes the view, so a new
        /// property that affects the layout needs no handler of its own. A PasswordText change also
        /// sets PasswordQuality, which runs the callback a second time.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue, BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(PasswordEditControl), defaultValue, mode, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (PasswordEditControl)bindable;
                // A null text (a password not decrypted yet) keeps the quality it has.
                if (name == nameof(PasswordText) && newValue != null)
                    control.PasswordQuality = PasswordManager.GetPasswordStrengthStatic((string)newValue);
                control.UpdateView();
            });
        }

        private void BindCommand(Button button, string commandName)
        {
            button.SetBinding(Button.CommandProperty, new Binding(commandName, source: this));
            // Each button passes ContainerItem to its command, so a shared command knows which
            // item it acts on.
            button.SetBinding(Button.CommandParameterProperty, new Binding(nameof(ContainerItem), source: this));
        }

        private void UpdateView()
        {
            // The editor is used only for a visible multi-line value. A hidden multi-line value
            // appears in the masked single-line entry.
            var showEditor = IsMultiline && IsPasswordVisible;
            _entry.IsVisible = !showEditor;
            _editor.IsVisible = showEditor;
            _entry.IsPassword = !IsPasswordVisible;
            // A masked entry stays read-only unless hidden entry is allowed. The editor only shows
            // visible text, so only IsReadonly applies to it.
            _entry.IsReadOnly = IsReadonly || (!IsPasswordVisible && !AllowHiddenPasswordEntry);
            _editor.IsReadOnly = IsReadonly;

            _revealButton.IsVisible = CanShowOrHidePassword && !IsPasswordVisible;
            _hideButton.IsVisible = CanShowOrHidePassword && IsPasswordVisible;
            // The generator button needs a command. ForceShowGenerator shows it even when the
            // control is read-only.
            _generateButton.IsVisible = GeneratePasswordCommand != null && (ForceShowGenerator || !IsReadonly);

            _qualityBar.IsVisible = ShowPasswordQuality;
            // Quality is read on a 0 to 100 scale, and Progress takes 0 to 1. A quality of 75
            // fills 0.75 of the bar.
            _qualityBar.Progress = PasswordQuality / 100.0;
            _qualityBar.ProgressColor = PasswordQualityHelper.GetPasswordQualityColor(PasswordQuality);
        }
    }
}
