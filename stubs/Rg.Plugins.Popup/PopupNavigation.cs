// Stand-in for Rg.Plugins.Popup's popup navigation: the stack of open popups and the INavigation extensions.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; set; } = new PilhaDePopups();

        class PilhaDePopups : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack;

            /// <summary>
            /// The animate argument is ignored, and the page is only recorded and sent Appearing;
            /// the library also displays the popup on the platform with its animation.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count > 0)
                {
                    var page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                    page.SendDisappearing();
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) =>
            PopupNavigation.Instance.PopAsync(animate);
    }
}
