/*
 * Lays out each list row as a single label bound to the row item's Name property.
 */
using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// List cell showing a ClientDisplay's Name (Details and Intervention lists).
    /// </summary>
    public class CustomCell : ViewCell
    {
        public CustomCell()
        {
            var lblCategory = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center };
            // The path is matched as a string, so renaming ClientDisplay.Name leaves every row's
            // label empty without an error.
            lblCategory.SetBinding(Label.TextProperty, "Name");

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblCategory,
                }
            };
        }
    }
}
