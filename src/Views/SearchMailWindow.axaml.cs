/*
 * Code-behind for a mail search dialog that reads its SearchMailViewModel from DataContext in
 * every handler. The Search button checks the view model's inputs in a fixed order. It shows a
 * message box and stops at the first failure; otherwise it awaits the view model's search and
 * reports any exception. Double-tapping a result row opens a modal preview of that message. Export
 * passes the checked results to a modal export window and is refused in demo mode.
 */
using Aspose.Email.Mapi;
using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Linq;

namespace BelveNia;

public partial class SearchMailWindow : Window
{
    public SearchMailWindow()
    {
        InitializeComponent();
        // The view model starts with an empty ObservableCollection of tree nodes, so the folder
        // tree has no entries until something adds them.
        DataContext = new SearchMailViewModel(new System.Collections.ObjectModel.ObservableCollection<BelveNia.Models.TreeNode>());
    }

    private void Border_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // BeginMoveDrag lets a pointer press on the border drag the whole window.
        BeginMoveDrag(e);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void DataGrid_DoubleTapped(object sender, TappedEventArgs e)
    {
        // e.Source is the element actually tapped, and its DataContext is the row item, so a tap
        // on a header or empty area finds no SearchMessageInfo and opens nothing.
        if (sender is Avalonia.Controls.DataGrid dataGrid && e.Source is Avalonia.Controls.Control control)
        {
            if (control.DataContext is Models.SearchMessageInfo mailInfo)
            {
                var mapiMessage = mailInfo.Message;

                MessageInfo messageInfo = MessageInfo.FromMapiMessage(mapiMessage);

                // The preview receives both the converted MessageInfo and the raw MapiMessage it
                // came from.
                var viewmodel = new MessagePreviewViewModel(messageInfo) { MapiMessage = mapiMessage };
                // Awaiting ShowDialog keeps this window blocked until the preview closes.
                await new MessagePreviewWindow { DataContext = viewmodel }.ShowDialog(this.VisualRoot as Window);
            }
        }
    }

    private async void SearchButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SearchMailViewModel viewModel)
        {
            if (!viewModel.IsAnyNodeChecked(viewModel.Nodes))
            {
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "Please select at least one folder to search from the folder tree.", "Message", buttons: "OK");
                return;
            }

            // Dates must be set together, so a start date alone is rejected here rather than
            // treated as an open-ended range.
            if ((viewModel.StartDate.HasValue && !viewModel.EndDate.HasValue) ||
                (viewModel.EndDate.HasValue && !viewModel.StartDate.HasValue))
            {
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "Please select both start dates and end dates to search the messages.", "Message", buttons: "OK");
                return;
            }

            // A complete date range counts as a criterion by itself, and the check above
            // guarantees the range is complete or absent.
            if (string.IsNullOrEmpty(viewModel.From) &&
                string.IsNullOrEmpty(viewModel.To) &&
                string.IsNullOrEmpty(viewModel.Subject) &&
                string.IsNullOrEmpty(viewModel.HasWords) &&
                !viewModel.IsReadChecked &&
                !viewModel.IsUnreadChecked &&
                !viewModel.IsHasAttachmentChecked &&
                (!viewModel.StartDate.HasValue || !viewModel.EndDate.HasValue))
            {
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "Please provide at least one search criterion from the search options.", "Message", buttons: "OK");
                return;
            }

            // Only the date parts are compared, so a start of 5 March 18:00 with an end of 5 March
            // 09:00 passes.
            if (viewModel.StartDate.HasValue && viewModel.EndDate.HasValue &&
                viewModel.StartDate.Value.Date > viewModel.EndDate.Value.Date)
            {
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "Please select valid dates, the start date must be smaller than the end date.", "Message", buttons: "OK");
                return;
            }

            try
            {
                await viewModel.SearchCommand();
            }
            catch (Exception ex)
            {
                // Search failures are shown as an error box instead of propagating out of this
                // async void handler.
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, ex.Message, "Error", buttons: "OK");
            }
        }
    }

    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        if (App.IsDemo)
        {
            await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "You are using the demo version of the software, Please activate the software by purchasing a suitable license to use this feature.", "Message", buttons: "OK");
            return;
        }

        if (DataContext is SearchMailViewModel vm)
        {
            // Only rows of FilteredMessages whose IsChecked is true are exported, as their
            // MapiMessage objects.
            var selectedMessages = vm.FilteredMessages
                .Where(msg => msg.IsChecked)
                .Select(msg => msg.Message)
                .ToList();

            if (selectedMessages.Count <= 0)
            {
                await BelveNia.Views.MessageBox.ShowAsync(this.VisualRoot as Window, "Please select message(s) to migrate.", "Message", buttons: "OK");
                return;
            }

            SelectedExportViewModel selectedExportViewModel = new(selectedMessages);
            SelectedExportWindow selectedExportWindow = new() { DataContext = selectedExportViewModel };
            await selectedExportWindow.ShowDialog(this.VisualRoot as Window);
        }
    }
}
