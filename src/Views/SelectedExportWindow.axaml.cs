/*
 * Runs an export of the selected messages from this window. The export settings come from a
 * SelectedExportViewModel set as the data context. A modal progress window carries out the export,
 * and its result then chooses which message box is shown.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BelveNia.Helpers;
using BelveNia.ViewModels;
using BelveNia.Views;

namespace BelveNia;

public partial class SelectedExportWindow : Window
{   
    public SelectedExportWindow()
    {
        InitializeComponent();
    }

    private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Starts a drag of the whole window, so the user can move it by the pressed border.
        BeginMoveDrag(e);
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void ExportButton_Click(object? sender, RoutedEventArgs e)
    {
        // If the data context is not a SelectedExportViewModel, the click does nothing.
        if (DataContext is SelectedExportViewModel _viewModel)
        {
            // A null or empty destination stops here, before any progress window opens.
            if (string.IsNullOrEmpty(_viewModel.DestinationPath))
            {
                await MessageBox.ShowAsync(VisualRoot as Window, "Please select a destination path.", "Message", false, "OK");
                return;
            }

            ExportProgressViewModel _progressViewModel = new ExportProgressViewModel(_viewModel.Messages, _viewModel.ExportFormat, _viewModel.DestinationPath, _viewModel.SelectedConvention);
            ProgressWindow progressWindow = new ProgressWindow { DataContext = _progressViewModel };
            // Awaiting ShowDialog blocks this window until the progress window closes and its
            // Result can be read.
            await progressWindow.ShowDialog(this);
            // Results other than Ok and Error show no message.
            if (progressWindow.Result == Helpers.Enums.DialogResult.Ok)
            {
                await MessageBox.ShowAsync(VisualRoot as Window, $"Your data has been exported successfully at the specified location inside the folder named 'NordeLix'.", "Success", false, "OK");
            }
            else if (progressWindow.Result == Helpers.Enums.DialogResult.Error)
            {
                await MessageBox.ShowAsync(VisualRoot as Window, $"Process cancelled by user.", "Message", false, "OK");

            }
        }

    }
}
