using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileApp.Utils.BindingObjects
{
    /// <summary>
    /// A tag offered in the tag selection, checked or not.
    /// </summary>
    public class TagBinding : BindableBase
    {
        public TagBinding(MtoTag tag, bool isSelected = false)
        {
            Tag = tag;
            _isSelected = isSelected;
        }

        public MtoTag Tag { get; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
