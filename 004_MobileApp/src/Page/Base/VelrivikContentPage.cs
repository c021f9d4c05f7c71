/*
 * Passes the page's appearing and disappearing events on to its binding context, but only when
 * that context is a PageViewModelBase.
 */
using Xamarin.Forms;

using MobileApp.ViewModel.Base;

namespace MobileApp.Page.Base
{
    public class VelrivikContentPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The as cast yields null for an unset or unrelated binding context, so such pages
            // skip the call instead of throwing.
            var viewModel = this.BindingContext as PageViewModelBase;
            if (viewModel != null)
            {
                viewModel.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = this.BindingContext as PageViewModelBase;
            if (viewModel != null)
            {
                viewModel.OnDisappearing();
            }
        }
    }
}
