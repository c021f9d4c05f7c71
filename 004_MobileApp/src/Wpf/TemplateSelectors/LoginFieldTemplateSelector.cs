/*
 * Chooses the input template for one login field from its field type. Null items get null, and
 * types with no mapping get an empty DataTemplate.
 */
using Xamarin.Forms;
using VelrivikApi.Internals.AuthFlow.Data;
using VelrivikApi.Data.Authentication.Enums;

namespace MobileApp.Wpf.TemplateSelectors
{
    public class LoginFieldTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PasswordTemplate { set; get; }
        public DataTemplate TokenTemplate { set; get; }
        public DataTemplate PinTemplate { set; get; }
        public DataTemplate QrCodeTemplate { set; get; }
        public DataTemplate UserNameTemplate { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var fieldRequirement = item as AuthenticationField;

            // Items that are not an AuthenticationField get null, which is different from the
            // empty template used for unmapped field types.
            if (fieldRequirement == null)
                return null;

            switch (fieldRequirement.FieldType)
            {
                case AuthenticationFieldType.Password:
                    return PasswordTemplate;

                // OTP fields use the token template.
                case AuthenticationFieldType.OTP:
                    return TokenTemplate;

                case AuthenticationFieldType.Pin:
                    return PinTemplate;

                case AuthenticationFieldType.QrCode:
                    return QrCodeTemplate;

                case AuthenticationFieldType.UserName:
                    return UserNameTemplate;
                // User and UserName share one template.
                case AuthenticationFieldType.User:
                    return UserNameTemplate;
                default:
                    // An empty template is the fallback, so a new field type renders blank instead
                    // of failing.
                    return new DataTemplate();
            }
        }
    }
}
