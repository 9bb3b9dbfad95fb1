// Stand-in for the web-view package's desktop start-up hook: nothing to set up for the text-only WebView.
namespace Avalonia.WebView.Desktop;

public static class AppBuilderExtensions
{
    public static AppBuilder UseDesktopWebView(this AppBuilder builder) => builder;
}
