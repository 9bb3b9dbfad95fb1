/*
 * Sets up the application's process environment, window and shared state. Before XAML loads, it
 * creates a per-user local data folder and, unless one is already set, points WebView2's user data
 * variable at it for this process. After framework start-up, it builds a dependency injection
 * container and gives the resolved main view model to a MainWindow under either a desktop or a
 * single-view lifetime. It then records that window's TopLevel and fills ColorDictionary from the
 * system colors before calling the base method.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using BelveNia.Helpers;
using BelveNia.Services;
using BelveNia.ViewModels;
using BelveNia.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;

namespace BelveNia;

public partial class App : Application
{
    /// <summary>
    /// Set once the main window or main view exists; stays null if the lifetime is neither desktop
    /// nor single-view.
    /// </summary>
    public static Avalonia.Controls.TopLevel? TopLevel { get; private set; }
    /// <summary>
    /// Holds null until the awaited color lookup at the end of OnFrameworkInitializationCompleted
    /// finishes.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, Avalonia.Media.SolidColorBrush> ColorDictionary { get; private set; } = null!;
    public static bool IsDemo { get; set; } = false;
    public static bool IsPersonalLicense { get; set; } = false;
    public static ObservableCollection<string> PstFiles = new ObservableCollection<string>();

    public override void Initialize()
    {
        var userDataFolder = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NordeLix OST to PST Converter",
            "WebView2UserData"
        );
        // CreateDirectory does nothing when the folder already exists, so later launches reuse it.
        System.IO.Directory.CreateDirectory(userDataFolder);

        // A value already present in the environment wins, and the Process target keeps the change
        // out of user or machine settings.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER")))
        {
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_USER_DATA_FOLDER",
                userDataFolder,
                EnvironmentVariableTarget.Process
            );
        }

        AvaloniaXamlLoader.Load(this);
    }

    public override void RegisterServices()
    {
        base.RegisterServices();
    }

    public async override void OnFrameworkInitializationCompleted()
    {
        // Remove the first of Avalonia's built-in data validation plugins.
        BindingPlugins.DataValidators.RemoveAt(0);

        this.Name = "NordeLix OST to PST Converter";

        var serviceCollection = new ServiceCollection();
        // Transient view models are built anew on each resolve, while the two singleton services
        // are shared by every consumer.
        serviceCollection.AddTransient<MainWindowViewModel>();
        serviceCollection.AddTransient<MailViewModel>();
        serviceCollection.AddTransient<CalendarViewModel>();
        serviceCollection.AddTransient<ContactViewModel>();
        serviceCollection.AddSingleton<IOSTDataService, OSTDataService>();
        serviceCollection.AddSingleton<ISettingsService, SettingsService>();
        var serviceProvider = serviceCollection.BuildServiceProvider();
        var mainWindowVM = serviceProvider.GetRequiredService<MainWindowViewModel>();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = mainWindowVM };
            TopLevel = Avalonia.Controls.TopLevel.GetTopLevel(desktop.MainWindow);
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime lifetime)
        {
            lifetime.MainView = new MainWindow { DataContext = mainWindowVM };
            TopLevel = Avalonia.Controls.TopLevel.GetTopLevel(lifetime.MainView);
        }

        // The method is async void, so the framework does not wait here; the base call runs only
        // after the colors arrive.
        ColorDictionary = await ColorHelper.GetSystemColorsAsync();

        base.OnFrameworkInitializationCompleted();
    }
}
