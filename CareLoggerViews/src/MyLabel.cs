/*
 * Xamarin.Forms label that also carries a _JSonObjects reference and a DID string, starting as
 * "0".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class MyLabel : Label
    {
        public _JSonObjects jso;
        public string DID = "0";

        public MyLabel()
        {
        }
    }
}
