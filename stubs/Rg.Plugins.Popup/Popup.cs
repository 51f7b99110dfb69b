// Stand-in for Rg.Plugins.Popup (no registry here serves it): the members the app calls, with a real
// popup stack shown above the current page. Popping an empty stack does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation { }

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        event EventHandler StackChanged;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }

    public class MoveAnimation : IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation { get; set; }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>Back is not handled by default, so Popup.SendBackPressed closes the popup.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>A tap outside the popup: closes it when OnBackgroundClicked says so.</summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.LastOrDefault() == this)
                await PopupNavigation.Instance.PopAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        [Obsolete("Use PopupNavigation.Instance")]
        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;

        [Obsolete("Use PopupNavigation.Instance")]
        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly object gate = new object();

        public IReadOnlyList<PopupPage> PopupStack { get { lock (gate) return stack.ToList(); } }

        public event EventHandler StackChanged;

        public Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            lock (gate)
            {
                if (stack.Contains(page)) return;
                stack.Add(page);
            }
            // As on the platform, a popup hangs under the main page, so its Navigation is the main page's.
            page.Parent = Application.Current.MainPage;
            page.SendAppearing();
            StackChanged?.Invoke(this, EventArgs.Empty);
        });

        public Task PopAsync(bool animate = true) => OnMainThread(() =>
        {
            PopupPage page;
            lock (gate)
            {
                if (stack.Count == 0) return;
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            Remove(page);
        });

        public Task PopAllAsync(bool animate = true) => OnMainThread(() =>
        {
            List<PopupPage> pages;
            lock (gate)
            {
                pages = Enumerable.Reverse(stack).ToList();
                stack.Clear();
            }
            pages.ForEach(Remove);
        });

        void Remove(PopupPage page)
        {
            page.SendDisappearing();
            // The platform lets go of the page's Parent only after the closing animation, so work a page goes on
            // with after a PopAsync it did not await still navigates through the main page: the stand-in keeps it.
            StackChanged?.Invoke(this, EventArgs.Empty);
        }

        static Task OnMainThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}

namespace Rg.Plugins.Popup
{
    /// <summary>The platform part: initialisation and the hardware back button.</summary>
    public static class Popup
    {
        public static void Init(object context, object bundle = null) { }

        /// <summary>Gives the back button to the top popup; returns false (and runs the fallback) when none is open.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) =>
            PopupNavigation.Instance.PopAsync(animate);
    }
}
