/*
 * Dialog with three exits: continue sets Result to Ok, cancel sets it to Cancel, and activate-now
 * sets ActivateNowRequested while leaving Result at its default. Each closes the window, and
 * pressing the border starts a window drag.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers.Enums;

namespace BelveNia;

public partial class DemoNotificationWindow : Window
{
    public DialogResult Result { get; set; }
    public bool ActivateNowRequested { get; set; }

    public DemoNotificationWindow()
    {
        InitializeComponent();
    }

    private void ContinueButton_Click(object? sender, RoutedEventArgs e)
    {
        Result = DialogResult.Ok;
        Close();
    }

    private void ActivateNowButton_Click(object? sender, RoutedEventArgs e)
    {
        ActivateNowRequested = true;
        Close();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Result = DialogResult.Cancel;
        Close();
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
}
