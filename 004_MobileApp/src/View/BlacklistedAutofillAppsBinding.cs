using MobileApp.Interfaces;
using MobileApp.Utils;

namespace MobileApp.View
{
    /// <summary>
    /// An app in the selection of apps the accessibility service leaves alone: the package name is
    /// stored, the application name is shown.
    /// </summary>
    public class BlacklistedAutofillAppsBinding : BindableBase, ISelectableData
    {
        public string PackageName { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
