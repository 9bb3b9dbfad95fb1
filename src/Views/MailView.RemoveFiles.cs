/*
 * Removes loaded file paths from the main window's view model and updates the tree: one handler
 * drops a single node's file, the other drops every path. Any exception is shown in an error
 * message box rather than leaving the async void handler.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BelveNia.Models;
using BelveNia.ViewModels;
using System;
namespace BelveNia.Views;

public partial class MailView : UserControl
{
    private async void RemoveNode_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem item && item.DataContext is TreeNode node)
        {
            var window = this.VisualRoot as MainWindow;

            try
            {
                if (window.DataContext is MainWindowViewModel mainViewModel)
                {
                    // This guard means a node whose file is already gone from the list causes no
                    // tree work.
                    if (mainViewModel.OstFilePaths.Contains(node.File))
                    {
                        mainViewModel.OstFilePaths.Remove(node.File);
                        // The tree is emptied before RefreshTree runs, so RefreshTree runs on an
                        // empty tree after the path list has shrunk.
                        await ClearTree(mainViewModel);
                        await RefreshTree(mainViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBox.ShowAsync(window, ex.Message, "Error", false);
            }
        }
    }

    private async void ClearButton_Click(object? sender, RoutedEventArgs e)
    {
        var window = this.VisualRoot as MainWindow;

        try
        {
            var viewModel = window.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                // Nothing is left to show once every path is cleared, so the tree is only emptied
                // and not refreshed.
                viewModel.OstFilePaths.Clear();
                await ClearTree(viewModel);
            }
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(window, ex.Message, "Error", false);
        }
    }


}
