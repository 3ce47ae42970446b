/*
 * Gives the window's Blazor WebView the services built at App startup.
 */
namespace LordaVan.App
{
public partial class MainWindow : System.Windows.Window
{
    public MainWindow()
    {
        InitializeComponent();
        WebView.Services = App.Services;
    }
}
}
