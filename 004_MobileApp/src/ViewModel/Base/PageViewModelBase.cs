using System;
using System.Linq;
using MobileApp.Session;
using MobileApp.Utils;
using Xamarin.Forms;

namespace MobileApp.ViewModel.Base
{
    /// <summary>
    /// Base of the page view models: the session (null before login), the title, property change
    /// notification, the page lifecycle and navigation on the app's navigation stack.
    /// </summary>
    public abstract class PageViewModelBase : BindableBase
    {
        private string _title;

        protected PageViewModelBase(AppSession session)
        {
            Session = session;
        }

        public AppSession Session { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Pushes the page, or makes it the app's main page when navigationRootPage is set (a page that is not a
        /// NavigationPage is then wrapped in one).
        /// </summary>
        public void NavigateTo(Xamarin.Forms.Page page, bool navigationRootPage = false)
        {
            if (navigationRootPage)
            {
                Application.Current.MainPage = page as NavigationPage ?? new NavigationPage(page);
                return;
            }
            Application.Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Goes back one page, or, with a target page type, back until a page of that type is on top.
        /// </summary>
        public async void NavigateBack(Type targetPage = null)
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (targetPage == null)
            {
                if (navigation.NavigationStack.Count > 1)
                    await navigation.PopAsync();
                return;
            }
            while (navigation.NavigationStack.Count > 1 && !targetPage.IsInstanceOfType(navigation.NavigationStack.Last()))
            {
                await navigation.PopAsync(false);
            }
        }
    }
}
