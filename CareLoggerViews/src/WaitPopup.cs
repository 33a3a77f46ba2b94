using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// Modal overlay shown while a server call is running; closed by PopAllPopupAsync.
    /// </summary>
    public class WaitPopup : PopupPage
    {
        public WaitPopup()
        {
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = Color.White },
                    new Label { Text = "Please wait", TextColor = Color.White, FontSize = 20 },
                }
            };
        }
    }
}
