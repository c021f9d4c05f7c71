using System.Linq;
using MobileApp.ViewModel;
using CarouselView = PanCardView.CarouselView;
using PanCardView.Controls;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// The carousel's page indicators; the styles are set in XAML. Their triggers tell the search tab ("Search") and
    /// the trailing new tab ("Last") apart by ClassId.
    /// </summary>
    public class CustomIndicatorsControl : IndicatorsControl
    {
        protected override void ApplyIndicatorStyle(Frame indicator, int index, bool isSelected)
        {
            var item = (BindingContext as CarouselView)?.ItemsSource?.Cast<object>().ElementAtOrDefault(index);
            indicator.ClassId = (item as PasswordListViewBinding)?.IsGlobalSearchTab == true ? "Search" : index == ItemsCount - 1 ? "Last" : null;
            base.ApplyIndicatorStyle(indicator, index, isSelected);
        }
    }
}
