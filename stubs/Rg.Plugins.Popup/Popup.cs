// Stand-in for the Rg.Plugins.Popup package, which no registry here serves. Only the members the
// app calls: PopupPage, and PushPopupAsync / PopAllPopupAsync on a page's Navigation. The popups
// are kept in PopupNavigation.PopupStack, which the stand-in phone shows on top of the page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The open popups, the top one last.</summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack;

        internal static void Push(PopupPage page)
        {
            page.Parent = Application.Current;
            stack.Add(page);
            page.SendAppearing();
        }

        internal static void PopAll()
        {
            while (stack.Count > 0)
            {
                PopupPage page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.SendDisappearing();
                page.Parent = null;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            Services.PopupNavigation.Push(page);
            return Task.CompletedTask;
        }

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
        {
            Services.PopupNavigation.PopAll();
            return Task.CompletedTask;
        }
    }
}
