using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.ViewModel.Base;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// Content of the trailing "new tab" entry: the organisational unit picked in the selection
    /// control is handed to the wrapper's AddTabCommand, which opens a tab for it.
    /// </summary>
    public class AddPasswordListViewModel : PageViewModelBase
    {
        public AddPasswordListViewModel(AppSession session, DelegateCommand<JalrotorOrganisationUnit> addTabCommand)
            : base(session)
        {
            AddTabCommand = addTabCommand;
        }

        public DelegateCommand<JalrotorOrganisationUnit> AddTabCommand { get; }
    }
}
