/*
 * Defines a Xamarin.Forms Label subclass with no behavior of its own.
 */
using Xamarin.Forms;

namespace MobileApp.Controls
{
    public class SelectableLabel : Label
    {
        public SelectableLabel()
        {
        }
    }
}
