/*
 * Chooses the template for an authentication step that the user has to fill in, based on the
 * runtime type of the step. Any other type, or null, gets an empty DataTemplate instead of null.
 */
using Xamarin.Forms;
using VelrivikApi.Internals.AuthFlow.Data;
using MobileApp.Utils.BindingObjects.Login;

namespace MobileApp.Wpf.TemplateSelectors
{
    public class FillableRequirementTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GoogleAuthConfigurationTemplate { get; set; }
        public DataTemplate ChangePasswordTemplate { get; set; }
        public DataTemplate SetupNewOfflineDbPasswordTemplate { get; set; }
        public DataTemplate SetupBiometricAuthenticationTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The `as` cast gives null for foreign items, and then every `is` check below fails.
            var authentication = item as FillableAuthentication;

            if (authentication is FillableGoogleAuthConfiguration)
            {
                return GoogleAuthConfigurationTemplate;
            }
            else if (authentication is BindableChangePasswordAuthentication)
            {
                return ChangePasswordTemplate;
            }
            else if (authentication is SetupNewOfflineDbPasswordAuthentication)
            {
                return SetupNewOfflineDbPasswordTemplate;
            }
            else if (authentication is SetupBiometricAuthentication)
            {
                return SetupBiometricAuthenticationTemplate;
            }

            // A fresh empty template is the fallback for unknown steps, so the list still has
            // something to render.
            return new DataTemplate();
        }
    }
}
