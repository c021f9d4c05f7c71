using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// The app's multi-line editor; the platform heads give it their own look.
    /// </summary>
    public class CustomEditor : Editor
    {
    }
}
