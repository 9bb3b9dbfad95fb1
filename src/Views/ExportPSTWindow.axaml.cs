/*
 * Collects PST export options (whether output is separate, and whether to split files by a size in
 * MB or GB) and checks the split size against the PST size passed to the constructor. The choices
 * are exposed as public properties. Result becomes Ok only when Next passes validation; the close
 * button leaves it unset.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers.Enums;
using System;
using BelveNia.Views;

namespace BelveNia;

public partial class ExportPSTWindow : Window
{
    public DialogResult Result { get; set; }
    public bool IsSeparatePST { get; set; }
    public bool IsSplitPSTChecked { get; set; }
    public long FileSize { get; set; }
    public string SelectedSizeUnit { get; set; }
    public long PstSize { get; set; }
    public ExportPSTWindow(long pstSize)
    {
        InitializeComponent();
        PstSize = pstSize;
    }

    private void NextButton_Click(object? sender, RoutedEventArgs e)
    {
        IsSeparatePST = SeparatePST.IsChecked.Value;
        IsSplitPSTChecked = SplitCheckBox.IsChecked.Value;
        // A null box value counts as 0, and any fraction is truncated.
        FileSize = (long)(NumericBox.Value ?? 0);
        var selectedComboBoxItem = this.FindControl<ComboBox>("SizeUnitComboBox").SelectedItem as ComboBoxItem;

        if (selectedComboBoxItem != null)
        {
            SelectedSizeUnit = selectedComboBoxItem.Content.ToString();
        }

        // Conversion happens before the unit check, so a missing unit is measured as GB here.
        var Size = ConvertFileSizeToBytes(FileSize, SelectedSizeUnit);

        if (IsSplitPSTChecked && string.IsNullOrEmpty(SelectedSizeUnit))
        {
            // The message is not awaited; returning keeps the dialog open with Result unchanged.
            MessageBox.ShowAsync(this, "Please select a size unit for splitting PST files.", "Message", false);
            return;
        }

        if (IsSplitPSTChecked && FileSize <= 0)
        {
            MessageBox.ShowAsync(this, "Please enter a valid file size for splitting PST files.", "Message", false);
            return;
        }

        // For example, a split of 2 GB is 2147483648 bytes and is rejected for any smaller
        // PstSize.
        if (IsSplitPSTChecked && Size > PstSize)
        {
            MessageBox.ShowAsync(this, "The split size must be smaller than the PST file size.", "Message", false);
            return;
        }

        Result = DialogResult.Ok;
        Close();
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Unit matching ignores case, so 500 MB gives 524288000 bytes. A null or unrecognised unit
    /// falls back to GB.
    /// </summary>
    private long ConvertFileSizeToBytes(double SplitSize, string SplitUnit)
    {
        switch (SplitUnit?.ToLower())
        {
            case "gb":
                return (long)(SplitSize * 1024 * 1024 * 1024);
            case "mb":
                return (long)(SplitSize * 1024 * 1024);
            default:
                return (long)(SplitSize * 1024 * 1024 * 1024);
        }
    }
}
