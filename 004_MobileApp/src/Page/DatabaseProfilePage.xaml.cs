using MobileClientLayer.Data;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    /// <summary>
    /// A <see cref="ContentPage"/> to edit, create or delete a <see cref="UserProfile"/>
    /// in the Database.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabaseProfilePage
    {
        /// <summary>
        /// Instantiates a new <see cref="DatabaseProfilePage"/> instance.
        /// </summary>
        /// <param name="profile">The <see cref="UserProfile"/> for this page.</param>
        public DatabaseProfilePage(UserProfile profile)
        {
            InitializeComponent();
            
            // Must follow InitializeComponent, which sets the XAML's ViewModelLocator
            // BindingContext; assigning earlier would let that value replace this profile's view
            // model.
            BindingContext = new DatabaseProfileViewModel( profile );
        }
    }
}
