/*
 * Declares an empty TabbedPage subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace Care_Logger
{
    public class ScrollableTabbedPage : TabbedPage
    {
        public ScrollableTabbedPage ()
        {

        }
    }
}
