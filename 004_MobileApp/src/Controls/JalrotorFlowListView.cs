/*
 * Fixes a FlowListView to the RecycleElement caching strategy, so row cells are reused.
 */
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    public class JalrotorFlowListView : FlowListView
    {
        public JalrotorFlowListView() : base( ListViewCachingStrategy.RecycleElement )
        {
        }
    }

}
