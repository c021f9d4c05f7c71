// Stand-in for the Rg.Plugins.Popup package (not served): a stack of popup pages shown over the current page.
// Written from the app's callers. A pushed popup lives like a page of the app (its parent is the Application, so
// resources and bindings resolve; it gets Appearing/Disappearing, which also raise Application.PageAppearing/
// PageDisappearing). The phone host draws PopupStack on top of the main page; for a tap beside the popup it calls
// SendBackgroundClicked(), for back it calls SendBackButtonPressed() and, if that returns false, PopAsync().
// Nothing is drawn here, so there is no animation to run or skip: the page's animation hooks always run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Describes how a popup moves in and out; a host that draws animations reads it.</summary>
    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public int DurationIn { get; set; }
        public int DurationOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.IPopupAnimation Animation { get; set; }

        /// <summary>Whether the popup keeps clear of the system bars.</summary>
        public bool HasSystemPadding { get; set; }

        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;

        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        /// <summary>Returns true when a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => true;

        /// <summary>Called by the host for a tap beside the popup; closes it when OnBackgroundClicked says so.</summary>
        public async Task SendBackgroundClicked()
        {
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        internal async Task RunAppearingAnimationAsync()
        {
            await OnAppearingAnimationBeginAsync();
            await OnAppearingAnimationEndAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popup stack. Used from the UI thread only.</summary>
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> _stack = new List<PopupPage>();

        /// <summary>A copy of the stack, bottom first, so callers may pop while they enumerate it.</summary>
        public IReadOnlyList<PopupPage> PopupStack => _stack.ToArray();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            _stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            await page.RunAppearingAnimationAsync();
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("There is no popup to pop.");
            return RemovePageAsync(_stack[_stack.Count - 1]);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_stack.Remove(page))
                return Task.CompletedTask;
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
