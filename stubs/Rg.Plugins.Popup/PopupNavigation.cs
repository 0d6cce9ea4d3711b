// Stand-in for the Rg.Plugins.Popup package: popup pages and the stack they are shown on, sending Appearing and Disappearing as a shown popup would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page.
    /// </summary>
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// Shows and closes popup pages.
    /// </summary>
    public interface IPopupNavigation
    {
        /// <summary>
        /// The popups shown, the top one last.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImplementation();

        /// <summary>
        /// Keeps the popup stack. A pushed page joins the application's element tree and appears;
        /// a popped page disappears and leaves it.
        /// </summary>
        private class PopupNavigationImplementation : IPopupNavigation
        {
            private readonly List<PopupPage> popupStack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => this.popupStack;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                this.popupStack.Add(page);
                page.Parent = Application.Current;
                page.IsPlatformEnabled = true;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (this.popupStack.Count == 0)
                {
                    throw new InvalidOperationException("No page in the popup stack.");
                }

                var page = this.popupStack[this.popupStack.Count - 1];
                this.popupStack.RemoveAt(this.popupStack.Count - 1);
                page.SendDisappearing();
                page.IsPlatformEnabled = false;
                page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Popups from an INavigation; they all go to PopupNavigation.Instance.
    /// </summary>
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
