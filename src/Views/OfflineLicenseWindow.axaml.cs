/*
 * Offline activation dialog. The user picks a licence file, and its path is passed to the licence
 * client. The window closes with Ok only when the client then reports itself activated; any other
 * outcome shows the client's message.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using BelveNia.Helpers;
using BelveNia.Helpers.Enums;
using LicenseServer;
using System;

namespace BelveNia.Views;

public partial class OfflineLicenseWindow : Window
{
    private readonly LicenseClient tlli;

    /// <summary>
    /// Stays None, the enum default, if the window closes without a button.
    /// </summary>
    public DialogResult Result { get; set; }

    public OfflineLicenseWindow() : this(new LicenseClient(TLLIntegrationHelper.InitChunk))
    {
    }

    public OfflineLicenseWindow(LicenseClient tlli)
    {
        InitializeComponent();
        this.tlli = tlli;
    }

    private async void BrowseButton_Click(object? sender, RoutedEventArgs e)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Licence File",
            AllowMultiple = false
        });
        if (files.Count > 0)
        {
            // The picker returns a file URI; unescaping turns percent escapes such as %20 back
            // into characters.
            LicenseFileTextBox.Text = Uri.UnescapeDataString(files[0].Path.AbsolutePath);
        }
    }

    private async void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        // An empty path is refused before the licence client is called.
        if (string.IsNullOrEmpty(LicenseFileTextBox.Text))
        {
            await MessageBox.ShowAsync(this, "Please select a licence file.", "Message", false, "OK");
            return;
        }

        // The client's message is kept and shown only when activation did not succeed.
        var message = tlli.ActivateOffline(LicenseFileTextBox.Text);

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
