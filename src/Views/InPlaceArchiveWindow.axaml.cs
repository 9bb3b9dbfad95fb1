/*
 * Window with no result: its close button closes it, and pressing the border starts a window drag.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace BelveNia;

public partial class InPlaceArchiveWindow : Window
{
    public InPlaceArchiveWindow()
    {
        InitializeComponent();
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
