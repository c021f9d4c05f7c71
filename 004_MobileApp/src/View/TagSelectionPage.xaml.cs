using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MobileApp.Enums;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects;
using MobileApp.Utils.Exception;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    /// <summary>
    /// The tags that can be added to an entry, to check; a new tag can be created here and comes checked.
    /// Confirming returns the checked tags, cancelling returns null.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagSelectionPage : ContentView
    {
        public event EventHandler ConfirmButtonEventHandler;

        public ObservableCollection<TagBinding> Tags { get; }

        public List<TagBinding> SelectedTags { get; private set; }

        public TagSelectionPage(List<MtoTag> available)
        {
            // The list is sorted by name once. Tags created later are appended at the end.
            Tags = new ObservableCollection<TagBinding>(available.OrderBy(t => t.Name).Select(t => new TagBinding(t)));

            InitializeComponent();
            BindingContext = this;
        }

        private async void CreateNewTag()
        {
            // Cancelling the dialog or entering only whitespace gives a null or blank name, and
            // nothing is created.
            var name = await PopupHelper.DisplayInputDialog(InputType.Text, "", "TagSelection.CreateNewTag", "", true) as string;
            if (string.IsNullOrWhiteSpace(name))
                return;

            try
            {
                var session = AppSession.GetCurrentSession();
                // The name is trimmed. The returned tag is what gets cached and listed.
                var tag = await session.DataAccess.Operations.TagOperations.AddOrUpdateTag(new MtoTag { Name = name.Trim() });
                // The cached tag list is already loaded, since the available tags were taken from it.
                session.CachedData.TagCache.AddItemToCache(tag);
                // A created tag is added already checked.
                Tags.Add(new TagBinding(tag, true));
            }
            catch (Exception ex)
            {
                // Nothing awaits this async void method, so failures are shown here and the list
                // stays unchanged.
                ExceptionNotificationHelper.ShowMessage(ex);
            }
        }

        private void Close(bool cancelled)
        {
            // Cancel gives null. Confirming with nothing checked gives an empty list.
            SelectedTags = cancelled ? null : Tags.Where(t => t.IsSelected).ToList();
            ConfirmButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private DelegateCommand _createNewTagCommand;
        public DelegateCommand CreateNewTagCommand => _createNewTagCommand ?? (_createNewTagCommand = new DelegateCommand(CreateNewTag));

        private DelegateCommand _confirmCommand;
        public DelegateCommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand(() => Close(false)));

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => Close(true)));
    }
}
