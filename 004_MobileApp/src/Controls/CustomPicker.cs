using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// The app's picker; the platform heads give it their own look.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
