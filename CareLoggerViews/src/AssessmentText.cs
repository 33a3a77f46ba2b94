/*
 * Builds a page listing assessment wording, one black label per row, inside a scroll view, with a
 * right-aligned name label above it and a branded Back button below it that pops the page.
 */
using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// Shows the assessment wording rows (AndroidRAAssessments) of a risk assessment, with Back.
    /// </summary>
    public class AssessmentText : ContentPage
    {
        public AssessmentText(string[][] szAssessmentItems)
        {
            Title = "Assessment";
            // The navigation bar's back arrow is hidden, so the Back button is the page's way out.
            NavigationPage.SetHasBackButton(this, false);
            StackLayout text = new StackLayout { Padding = 8 };
            // A null array gives an empty list instead of an exception, and each row's cells are
            // joined with spaces, so {"A","B"} shows as "A B".
            foreach (string[] row in szAssessmentItems ?? new string[0][])
                text.Children.Add(new Label { TextColor = Color.Black, FontSize = 20, Text = string.Join(" ", row) });
            Button btnBack = new Button { Text = "Back", BackgroundColor = Color.FromHex(App.mp.m_szColour), TextColor = Color.FromHex(App.mp.m_szTextColour) };
            btnBack.Clicked += (s, e) => Navigation.PopAsync();
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Children =
                {
                    new Label { Text = App.mp.m_szName, TextColor = Color.Black, HorizontalOptions = LayoutOptions.End },
                    new ScrollView { Content = text, VerticalOptions = LayoutOptions.FillAndExpand },
                    btnBack,
                }
            };
        }
    }
}
