/*
 * Asks the user what to do about an invalid certificate and reports the choice as Result. Each of
 * the three commands sets Result to one InvalidCertificateAction value and then raises
 * ButtonEventHandler, so the handler can read the choice when the event fires.
 */
using System;
using MobileApp.Interfaces;
using MobileApp.Utils;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CertificateWarningPopup : IPopupContent
    {

        /// <summary>
        /// Null until a button or ForceClose sets it.
        /// </summary>
        public MobileClientLayer.Enums.InvalidCertificateAction? Result { get; private set; }


        public CertificateWarningPopup()
        {
            InitializeComponent();
            // The popup is its own binding context, so XAML bindings resolve the command
            // properties on this class.
            BindingContext = this;
        }

        public void ForceClose()
        {
            // Closing from outside counts as cancelling the sign-in: Result becomes Deny and
            // listeners are notified as for a button press.
            Block();
        }


        private DelegateCommand _allowThisTimeCommand;
        private DelegateCommand _allowAlwaysCommand;
        private DelegateCommand _blockCommand;
        /// <summary>
        /// Raised with empty args after Result is set, whichever choice was made.
        /// </summary>
        public event EventHandler ButtonEventHandler;

        private void AllowThisTime()
        {
            Result = MobileClientLayer.Enums.InvalidCertificateAction.AllowThisSession;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void AllowAlways()
        {
            Result = MobileClientLayer.Enums.InvalidCertificateAction.AllowAlways;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void Block()
        {
            Result = MobileClientLayer.Enums.InvalidCertificateAction.Deny;
            ButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public DelegateCommand AllowThisTimeCommand
        {
            get
            {
                // Created on first access and cached, so later reads return the same command
                // instance.
                return _allowThisTimeCommand ?? (_allowThisTimeCommand = new DelegateCommand(AllowThisTime));
            }
        }

        public DelegateCommand AllowAlwaysCommand
        {
            get
            {
                return _allowAlwaysCommand ?? (_allowAlwaysCommand = new DelegateCommand(AllowAlways));
            }
        }

        public DelegateCommand BlockCommand
        {
            get
            {
                return _blockCommand ?? (_blockCommand = new DelegateCommand(Block));
            }
        }
    }
}
