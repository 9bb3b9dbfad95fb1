/*
 * Message dialog whose static ShowAsync fills in the title, text and button caption, then waits
 * for the box to close; it returns Ok only if OK was pressed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers.Enums;
using System.Threading.Tasks;

namespace BelveNia.Views;

public partial class MessageBox : Window
{
    /// <summary>
    /// Starts as Cancel, so the Cancel button and any other way of closing report Cancel.
    /// </summary>
    public DialogResult Result { get; private set; } = DialogResult.Cancel;

    public MessageBox()
    {
        InitializeComponent();
    }

    public static async Task<DialogResult> ShowAsync(Window? owner, string message, string title, bool showCancel = false, string buttons = "OK")
    {
        var box = new MessageBox { Title = title };
        box.TitleText.Text = title;
        box.MessageText.Text = message;
        box.OkButton.Content = buttons;
        box.CancelButton.IsVisible = showCancel;
        // Without a visible owner the box opens modeless, and a TaskCompletionSource completed by
        // Closed lets the caller await it the same way.
        if (owner is { IsVisible: true })
            await box.ShowDialog(owner);
        else
        {
            var closed = new TaskCompletionSource();
            box.Closed += (_, _) => closed.TrySetResult();
            box.Show();
            await closed.Task;
        }
        return box.Result;
    }

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        Result = DialogResult.Ok;
        Close();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
}
