/*
 * Code-behind for a Xamarin.Forms page whose layout is XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#nullable disable
namespace Care_Logger;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MasterPage : ContentPage
{
  /// <summary>
  /// InitializeComponent builds the page's XAML-declared content.
  /// </summary>
  public MasterPage() => this.InitializeComponent();
}
