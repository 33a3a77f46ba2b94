/*
 * Plain mutable holder pairing a name string with an integer ID.
 */
using Xamarin.Forms;

namespace Care_Logger.Views
{
    internal class ClientDisplay
    {
        public string Name { get; set; }

        public int ID { get; set; }

        public ClientDisplay()
        {
        }
    }
}
