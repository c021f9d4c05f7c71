/*
 * Picks the user or the group template for an organisation unit entry, and returns null for
 * anything else.
 */
using Xamarin.Forms;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileApp.Wpf.TemplateSelectors
{
    public class OrganisationUnitTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate UserTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject ou)
        {
            // The user type is checked first, so an item that matches both types gets
            // UserTemplate.
            if (item is MtoOrganisationUnitUser)
                return UserTemplate;

            if (item is JalrotorOrganisationUnitGroup)
                return GroupTemplate;

            return null;
        }
    }
}
