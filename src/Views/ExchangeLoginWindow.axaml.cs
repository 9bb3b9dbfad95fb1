/*
 * Login dialog for an Exchange client. The login handler copies the typed e-mail, password and
 * server into properties, then asks ConnectionManager for a client built from the e-mail with the
 * tenant, app id and client secret fields. On success it sets Result to Ok and closes. A thrown
 * error is shown in a message box and keeps the dialog open, and the close button leaves Result at
 * its default.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Aspose.Email.Clients.Exchange.WebService;
using BelveNia.Helpers;
using BelveNia.Helpers.Enums;
using BelveNia.Views;

namespace BelveNia;

public partial class ExchangeLoginWindow : Window
{
    public DialogResult Result { get; set; }
    public IEWSClient Client { get; set; }
    public string Server { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }

    public ExchangeLoginWindow()
    {
        InitializeComponent();
    }

    private async void LoginButton_Click(object? sender, RoutedEventArgs e)
    {
        Email = EmailBox.Text ?? "";
        Password = PasswordBox.Text ?? "";
        Server = ServerBox.Text ?? "";
        try
        {
            Client = await ConnectionManager.GetEWSClientAsync(new AccessParameters
            {
                UserName = Email,
                TenantId = TenantIdBox.Text,
                AppId = AppIdBox.Text,
                ClientSecret = ClientSecretBox.Text
            });
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, ex.Message, "Error", false, "OK");
            return;
        }
        // A null client without an exception keeps the dialog open and shows nothing.
        if (Client == null)
            return;
        Result = DialogResult.Ok;
        Close();
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
}
