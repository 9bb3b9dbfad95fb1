/*
 * Online activation dialog. The entered key goes to the licence client, and the window closes with
 * Ok only when the client then reports itself activated. Otherwise the client's message is shown
 * and the window stays open.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers;
using BelveNia.Helpers.Enums;
using LicenseServer;

namespace BelveNia.Views;

public partial class ActivateWindow : Window
{
    private readonly LicenseClient tlli;

    /// <summary>
    /// Stays None, the enum default, if the window closes without either button.
    /// </summary>
    public DialogResult Result { get; set; }

    public ActivateWindow() : this(new LicenseClient(TLLIntegrationHelper.InitChunk))
    {
    }

    public ActivateWindow(LicenseClient tlli)
    {
        InitializeComponent();
        this.tlli = tlli;
    }

    private async void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        var message = tlli.ActivateOnline(KeyTextBox.Text?.Trim() ?? "");

        if (tlli.IsActivated)
        {
            Result = DialogResult.Ok;
            Close();
            return;
        }

        await MessageBox.ShowAsync(this, message, "Activation", false, "OK");
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Result = DialogResult.Cancel;
        Close();
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
}
