using System;
using System.Collections.Generic;
using System.Linq;
using MobileApp.Interfaces;
using MobileApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Shows a value large, character by character with its position, coloured by kind (letter, number, special
    /// character), so it can be typed on another device.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypingAidPopup : ContentView, IPopupContent
    {
        public TypingAidPopup(string value)
        {
            // Key is the position counted from 1, Value the character.
            Characters = (value ?? "").Select((c, i) => new KeyValuePair<int, char>(i + 1, c)).ToList();

            BindingContext = this;
            InitializeComponent();
        }

        public List<KeyValuePair<int, char>> Characters { get; }

        public event EventHandler CloseButtonEventHandler;

        public void ForceClose()
        {
            CloseButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(ForceClose));
    }
}
