using PanCardView.Controls;

namespace MobileApp.Controls
{
    /// <summary>
    /// The carousel's page indicators; the styles are set in XAML.
    /// </summary>
    public class CustomIndicatorsControl : IndicatorsControl
    {
    }
}
