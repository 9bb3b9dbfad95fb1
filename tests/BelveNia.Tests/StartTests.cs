/*
 * Shows the MainWindow with its view models and checks that starting it turns App.IsDemo on. It
 * then opens ActivateWindow, enters a key and clicks the primary button. The refusal appears as a
 * single MessageBox owned by that window whose text is LicenseClient.Unreachable; Result is not
 * Ok, and demo mode stays on.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using BelveNia.Helpers.Enums;
using BelveNia.Services;
using BelveNia.ViewModels;
using BelveNia.Views;
using LicenseServer;
using System.Linq;
using Xunit;

namespace BelveNia.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void The_main_window_starts_in_demo_mode_and_an_activation_key_is_refused()
    {
        // Starts from false so the assertion after Show proves that the main window's startup set
        // demo mode.
        App.IsDemo = false;
        var data = new OSTDataService();
        var main = new MainWindow
        {
            DataContext = new MainWindowViewModel(new MailViewModel(new SettingsService(), data), new CalendarViewModel(data), new ContactViewModel(data), data)
        };
        main.Show();
        Assert.True(App.IsDemo);

        var activate = new ActivateWindow(main.tlli);
        activate.Show(main);
        activate.FindControl<TextBox>("KeyTextBox")!.Text = "NDLX-2026-0001";
        // The primary-styled button is the one that submits the key.
        activate.GetLogicalDescendants().OfType<Button>().Single(b => b.Classes.Contains("primaryButton"))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        var refusal = Assert.IsType<MessageBox>(Assert.Single(activate.OwnedWindows));
        Assert.Equal(LicenseClient.Unreachable, refusal.FindControl<TextBlock>("MessageText")!.Text);
        Assert.NotEqual(DialogResult.Ok, activate.Result);
        Assert.True(App.IsDemo);
        // Closes the box so no owned window is left open for later tests.
        refusal.Close();
    }
}
