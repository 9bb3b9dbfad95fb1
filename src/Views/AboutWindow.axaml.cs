/*
 * About dialog that shows the assembly version, with a close button and drag-to-move.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace BelveNia.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        // ToString(3) gives major.minor.build, e.g. 1.2.3.
        VersionText.Text = "Version " + typeof(App).Assembly.GetName().Version?.ToString(3);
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
