/*
 * Asks for a primary mailbox or an archive name. Next records whether the primary option is
 * checked and the trimmed archive name (empty when the box has no text), sets Result to Ok and
 * closes; the close button leaves Result unchanged.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers.Enums;

namespace BelveNia;

public partial class ExchangeServerWindow : Window
{
    public DialogResult Result { get; set; }
    public string ArchiveName { get; set; }
    public bool IsPrimaryChecked { get; set; }

    public ExchangeServerWindow()
    {
        InitializeComponent();
    }

    private void NextButton_Click(object? sender, RoutedEventArgs e)
    {
        IsPrimaryChecked = PrimaryOption.IsChecked == true;
        ArchiveName = ArchiveNameBox.Text?.Trim() ?? "";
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
