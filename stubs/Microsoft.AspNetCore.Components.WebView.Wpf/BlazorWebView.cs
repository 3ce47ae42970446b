// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.Wpf (not served by the package registry here):
// just the members MainWindow.xaml, MainWindow.xaml.cs and App.xaml.cs use, so the WPF app builds. It hosts nothing;
// a Windows build that runs the app references the real package instead.
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class BlazorWebView : System.Windows.Controls.Control
    {
        public string? HostPage { get; set; }
        public RootComponentsCollection RootComponents { get; } = new();
        public IServiceProvider? Services { get; set; }
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent> { }

    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services) => services;
    }
}
