/*
 * A privacy policy popup that only allows accepting once its scroll view has been scrolled to the
 * bottom. Scroll events and size changes both run the same bottom check, which sets
 * HasReachedBottom. Setting it refreshes the accept command so bound buttons become enabled.
 * Accept and decline report the choice through ButtonEventHandler as true or false, and ForceClose
 * counts as a decline.
 */
using System;
using MobileApp.Interfaces;
using MobileApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPopup : ContentView, IPopupContent
    {
        private bool _hasReachedBottom;
        private DelegateCommand _declineCommand;
        private DelegateCommand _acceptCommand;

        public bool HasReachedBottom
        {
            get => _hasReachedBottom;
            set
            {
                _hasReachedBottom = value;
                OnPropertyChanged();
                // Makes bound controls re-query CanExecute. The null check is there because the
                // command is only created on first access.
                AcceptCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsInfo { get; }

        public PrivacyPolicyPopup(bool isInfo)
        {
            InitializeComponent();
            IsInfo = isInfo;
            BindingContext = this;
            // Re-runs the bottom check on resize, so content no taller than the view unlocks
            // accept without any scroll event. In that case the height difference is at most zero.
            SizeChanged += (sender, args) =>
            {
                ScrollView_OnScrolled(PolicyScrollView,
                    new ScrolledEventArgs(PolicyScrollView.ScrollX, PolicyScrollView.ScrollY));
            };
        }

        public void ForceClose()
        {
            Decline();
        }

        private void ScrollView_OnScrolled(object sender, ScrolledEventArgs e)
        {
            // Once set, the flag is never cleared here, so later scrolling back up keeps accept
            // enabled.
            if (HasReachedBottom || !(sender is ScrollView view))
                return;

            // For example, with content 1200 and view 800, the flag is set once ScrollY reaches
            // 400. Both sides are truncated, so 399.9 does not count.
            if ((int) (view.ContentSize.Height - view.Height) <= (int) e.ScrollY)
                HasReachedBottom = true;
        }

        public event EventHandler<bool> ButtonEventHandler;

        private void Decline()
        {
            ButtonEventHandler?.Invoke(this, false);
        }

        private void Accept()
        {
            // Re-checks the same condition the command uses, so the accept event never fires
            // before the bottom is reached.
            if (!AcceptCommand.CanExecute(null))
                return;
            ButtonEventHandler?.Invoke(this, true);
        }

        public DelegateCommand DeclineCommand
        {
            get
            {
                return _declineCommand ?? (_declineCommand =
                           new DelegateCommand(Decline, null));
            }
        }

        public DelegateCommand AcceptCommand
        {
            get
            {
                return _acceptCommand ?? (_acceptCommand =
                           new DelegateCommand(Accept, () => HasReachedBottom));
            }
        }
    }
}
