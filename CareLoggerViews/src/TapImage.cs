using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// Magnifier beside the call log's service-user picker: tapped, it opens the search page on it.
    /// </summary>
    public class TapImageCl : Image
    {
        public TapImageCl()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Navigation.PushAsync(new pickersearch(calllog.m_cbClients));
            GestureRecognizers.Add(tap);
        }
    }

    /// <summary>
    /// Magnifier beside the call log's employee picker: tapped, it opens the search page on it.
    /// </summary>
    public class TapImageEmp : Image
    {
        public TapImageEmp()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Navigation.PushAsync(new pickersearch(calllog.m_cbEmployees));
            GestureRecognizers.Add(tap);
        }
    }
}
