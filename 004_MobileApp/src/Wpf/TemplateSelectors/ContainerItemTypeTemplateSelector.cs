/*
 * Chooses the row template for a container item by its item type, so that each field is shown with
 * the editor that fits it. Several text-like types share one template, and each remaining type has
 * its own template.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using Xamarin.Forms;

namespace MobileApp.Wpf.TemplateSelectors
{
    public class ContainerItemTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate PasswordTemplate { get; set; }
        public DataTemplate CheckTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }
        public DataTemplate IntTemplate { get; set; }
        public DataTemplate MemoTemplate { get; set; }
        public DataTemplate ListTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate OtpTemplate { get; set; }

        /// <summary>
        /// Any item that is not an MtoContainerItem, null included, gets null and no template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var containerItem = item as MtoContainerItem;
            if (containerItem == null)
                return null;

            switch (containerItem.ContainerItemType)
            {
                // Files, links, URLs, emails and even Unknown items are all shown as plain text.
                case MtoContainerItemType.Char:
                case MtoContainerItemType.String:
                case MtoContainerItemType.Blob:
                case MtoContainerItemType.Unknown:
                case MtoContainerItemType.File:
                case MtoContainerItemType.FileLocationLink:
                case MtoContainerItemType.Url:
                case MtoContainerItemType.Email:
                    return TextTemplate;

                // Both password kinds share the one masked template.
                case MtoContainerItemType.CryptPass:
                case MtoContainerItemType.WebPass:
                    return PasswordTemplate;

                case MtoContainerItemType.Bool:
                    return CheckTemplate;

                case MtoContainerItemType.DateOnly:
                    return DateTemplate;

                case MtoContainerItemType.Decimal:
                    return DecimalTemplate;

                case MtoContainerItemType.Int:
                    return IntTemplate;

                case MtoContainerItemType.Memo:
                    return MemoTemplate;

                case MtoContainerItemType.Catalog:
                    return ListTemplate;

                // Group items are not values; they are shown as section headers.
                case MtoContainerItemType.Group:
                    return HeaderTemplate;

                case MtoContainerItemType.RequestOTP:
                    return OtpTemplate;

                default:
                    // A type with no case here throws, so a new enum value needs a template mapped
                    // before it can be shown.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
