using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// The app's entry; the platform heads give it their own look.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
