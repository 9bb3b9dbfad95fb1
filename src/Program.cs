/*
 * Entry point: configures Avalonia with platform detection, desktop web view support, the Inter
 * font and trace logging, then runs it under the classic desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.WebView.Desktop;
using System;

namespace BelveNia;

internal sealed class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
    => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .UseDesktopWebView()
        .WithInterFont()
        .LogToTrace();
}
