using VelrivikApi.Data;
using Xamarin.Forms;

namespace MobileApp.Page.Dialogs
{
    /// <summary>
    /// Picks the input template for a second-factor field by its type; an unlisted type gets an empty template.
    /// </summary>
    public class MfaInputTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// These are set from XAML. A template left unset is returned as null for its type.
        /// </summary>
        public DataTemplate OneTimeTokenTemplate { get; set; }
        public DataTemplate NextOneTimeTokenTemplate { get; set; }
        public DataTemplate PinTemplate { get; set; }
        public DataTemplate NewPinTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // An item that is not a field gives a null type and also falls to default. The
            // returned template is empty rather than null.
            switch ((item as VelrivikMultiFactorAuthenticationField)?.FieldType)
            {
                case VelrivikMultiFactorAuthenticationFieldType.OneTimeToken:
                    return OneTimeTokenTemplate;
                case VelrivikMultiFactorAuthenticationFieldType.NextOneTimeToken:
                    return NextOneTimeTokenTemplate;
                case VelrivikMultiFactorAuthenticationFieldType.Pin:
                    return PinTemplate;
                case VelrivikMultiFactorAuthenticationFieldType.NewPin:
                    return NewPinTemplate;
                default:
                    return new DataTemplate();
            }
        }
    }
}
