/*
 * Code-behind for the mail pane of an OST viewer, linking Avalonia controls to MailViewModel and
 * the hosting MainWindow. When the control loads, it copies the demo flag and MailViewer into the
 * view model and reopens either an OST path given on the command line or the last saved path.
 * Opening a file adds it to the main view model's shared OstFilePaths, clears every section's
 * folder tree, then rebuilds the mail, calendar, contact, task and note trees from every path in
 * that list. Selecting a folder resets the filters and loads a page of messages, and selecting a
 * message loads its attachments. Opening attachments, saving and printing are refused in demo
 * mode, and a saved message is converted to the format matching the chosen file extension.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BelveNia.Helpers;
using BelveNia.Helpers.Enums;
using BelveNia.Models;
using BelveNia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace BelveNia.Views;

public partial class MailView : UserControl
{
    /// <summary>
    /// All setup waits for Loaded, because VisualRoot is null until the control is attached to a
    /// window, so the MainWindow and its demo flag cannot be reached earlier.
    /// </summary>
    public MailView()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            // If the control is not hosted in a MainWindow, nothing is reopened and IsDemo keeps
            // its default of true.
            if (VisualRoot is MainWindow mainWindow)
            {
                IsDemo = mainWindow.IsDemo;
                if (DataContext is MailViewModel viewModel)
                {
                    viewModel.IsDemo = IsDemo;
                    // The view model is given the viewer control so that view-model code, and
                    // PrintMessage_Click further down, can run scripts in it.
                    viewModel.MailViewer = MailViewer;
                    var lastOpenedFilePath = await viewModel._settingsService.GetLastOpenedFilePathAsync();
                    var args = Environment.GetCommandLineArgs();
                    // args[0] is the executable, so args[1] is the first real argument. If it ends
                    // in .ost in any letter case, it takes the place of the saved path. For
                    // example, launching with D:\mail\box.OST opens that file instead of the
                    // remembered one.
                    if (args.Length > 1 && args[1].ToLower().EndsWith(".ost"))
                    {
                        lastOpenedFilePath = args[1];
                    }

                    // A saved path whose file no longer exists is skipped here without a message
                    // and left in settings.
                    if (!string.IsNullOrEmpty(lastOpenedFilePath) && File.Exists(lastOpenedFilePath))
                        await OpenFile(lastOpenedFilePath);
                }
            }
        };
    }

    /// <summary>
    /// Starts as true, so licence-gated actions are refused until the Loaded handler copies the
    /// main window's real flag.
    /// </summary>
    public bool IsDemo = true;

    private async void OpenFileButton_Click(object? sender, RoutedEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(App.TopLevel);
        if (topLevel?.StorageProvider is { } provider)
        {
            // More than one file can be picked. They are opened one at a time, and OpenFile
            // ignores any that are already loaded.
            var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open OST File",
                FileTypeFilter = new List<FilePickerFileType>
                {
                    new("OST File")
                    {
                        // Both spellings are listed so the filter matches either case on platforms
                        // where pattern matching is case-sensitive.
                        Patterns = new[] { "*.ost", "*.OST" },
                        MimeTypes = new[] { "application/octet-stream" }
                    }
                },
                AllowMultiple = true
            });
            if (files.Count > 0)
            {
                foreach (var item in files)
                {
                    // A file URI's AbsolutePath is percent-encoded, so it is unescaped first. For
                    // example, /home/u/My%20Mail.ost becomes /home/u/My Mail.ost.
                    await OpenFile(Uri.UnescapeDataString(item.Path.AbsolutePath));
                }
            }
        }
    }

    /// <summary>
    /// Exports every opened OST file together, and shows a prompt instead when none has been opened
    /// yet.
    /// </summary>
    private async void ExportButton_Click(object? sender, RoutedEventArgs e)
    {
        var mainWindow = VisualRoot as MainWindow;
        try
        {
            if (mainWindow?.DataContext is MainWindowViewModel mainViewModel)
            {
                if (mainViewModel.OstFilePaths.Count <= 0)
                {
                    await MessageBox.ShowAsync(this.VisualRoot as Window, "Please click on open button to select the folder!", "Message");
                    return;
                }

                var viewModel = new ExportWindowViewModel(mainViewModel.OstFilePaths);
                var window = new ExportWindow(mainWindow) { DataContext = viewModel };
                await window.ShowDialog(this.VisualRoot as Window);
            }
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(mainWindow, ex.Message, "Error");
        }
    }

    private async void BuyButton_Click(object? sender, RoutedEventArgs e)
    {
        string link = "https://www.vendor.example/ost-to-pst-converter/purchase.php";
        await FileHelper.OpenUrl(link);
    }

    /// <summary>
    /// A successful activation ends the session. Exit is set before Close, so it is already true
    /// while the window's closing logic runs.
    /// </summary>
    private async void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (VisualRoot is MainWindow mainWindow)
        {
            var window = new ActivateWindow(mainWindow.tlli);
            await window.ShowDialog(mainWindow);
            if (window.Result == DialogResult.Ok)
            {
                mainWindow.Exit = true;
                mainWindow.Close();
            }
        }
    }

    private async void AboutButton_Click(object? sender, RoutedEventArgs e)
    {
        if (VisualRoot is MainWindow window)
        {
            AboutWindow aboutWindow = new AboutWindow();
            await aboutWindow.ShowDialog(window);
        }
    }

    /// <summary>
    /// Opens the guide page through the shell's default handler. Any failure, such as no registered
    /// browser, is swallowed and the click does nothing.
    /// </summary>
    private void SoftwareGuideButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://www.vendor.example/ost-to-pst-converter/how-it-works.php",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Unlike online activation, a successful offline activation sets Exit but leaves the main
    /// window open.
    /// </summary>
    private async void OfflineActivationButton_Click(object? sender, RoutedEventArgs e)
    {
        if (VisualRoot is MainWindow mainWindow)
        {
            var window = new OfflineLicenseWindow(mainWindow.tlli);
            await window.ShowDialog(mainWindow);

            if (window.Result == DialogResult.Ok)
            {
                mainWindow.Exit = true;
            }
        }
    }

    /// <summary>
    /// SelectedNode is set from the tree first. The check below reads that new value, so clearing
    /// the selection leaves the current message list in place.
    /// </summary>
    private async void TreeView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var dataContext = this.DataContext;
        if (dataContext is MailViewModel treeViewModel)
            treeViewModel.SelectedNode = FolderTree.SelectedItem as TreeNode;
        if (dataContext is MailViewModel viewModel && viewModel.SelectedNode != null)
        {
            // Paging and all quick filters are reset before loading, so the new folder starts at
            // index zero with no filter carried over from the previous folder.
            viewModel.IsLoading = true;
            viewModel.LoadIndex = 0;
            viewModel.Messages.Clear();
            viewModel.FilteredMessages.Clear();
            viewModel.IsUnreadChecked = false;
            viewModel.IsHasAttachmentsChecked = false;
            viewModel.FilterText = "";

            await viewModel.LoadMoreCommand();

            // After the first load, the first message is selected and HasMessages is set only
            // while LoadIndex has not gone past one PageSize. If the folder is empty,
            // SelectedMessage becomes null and HasMessages false.
            if (viewModel.LoadIndex <= MailViewModel.PageSize)
            {
                viewModel.SelectedMessage = viewModel.FilteredMessages.Count > 0 ? viewModel.FilteredMessages[0] : null;
                viewModel.HasMessages = viewModel.FilteredMessages.Count > 0;
            }

            viewModel.IsLoading = false;
        }
    }

    private async void ListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        try
        {
            var dataContext = this.DataContext;
            if (dataContext is MailViewModel viewModel)
            {
                // Cleared first, so a message without attachments shows an empty list rather than
                // the attachments of the previously selected message.
                viewModel.Attachments.Clear();

                if (ListView.SelectedItem is Models.MessageInfo selectedMessage)
                {
                    viewModel.SelectedMessage = selectedMessage;

                    if (selectedMessage.HasAttachment)
                    {

                        // The fetch uses the file of the currently selected folder together with
                        // the message's EntryId to locate the message.
                        var attachments = await OSTHelper.FetchAttachmentsAsync(viewModel.SelectedNode?.File, selectedMessage.EntryId);
                        // The fetch awaited, so the user may have selected another message in the
                        // meantime. In that case these results are dropped so they are not mixed
                        // into the newer message's list.
                        if (ListView.SelectedItem != selectedMessage)
                            return;

                        foreach (var item in attachments)
                        {
                            viewModel.Attachments.Add(item);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Pressing the search border opens the flyout attached to it in the markup.
    /// </summary>
    private void SearchBorder_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        if (sender is Control control)
        {
            Avalonia.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(control);
        }
    }

    private async void OpenAttachment_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (IsDemo)
            {
                await MessageBox.ShowAsync(this.GetVisualRoot() as Window, "Please purchase a suitable license to use this feature.", "Message");
                return;
            }
            // Acts only when the menu item's CommandParameter is a MapiAttachment; any other
            // parameter makes the click do nothing.
            if (sender is MenuItem { CommandParameter: MapiAttachment attachment })
            {
                await FileHelper.SaveAndOpenAttachment(attachment);
            }
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this.GetVisualRoot() as Window, ex.Message, "Error");
        }
    }

    private async void SaveAttachment_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (IsDemo)
            {
                await MessageBox.ShowAsync(this.GetVisualRoot() as Window, "Please purchase a suitable license to use this feature.", "Message");
                return;
            }
            var topLevel = TopLevel.GetTopLevel(App.TopLevel);
            if (sender is MenuItem { CommandParameter: MapiAttachment attachment })
            {
                // Path.GetExtension returns null only for a null name, which ?? turns into an
                // empty string. For example, report.pdf gives .pdf, a filter labelled PDF File and
                // the pattern *.pdf, while a name without an extension gives the pattern *.
                var ext = Path.GetExtension(attachment.FileName) ?? "";
                var file = await topLevel!.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Save Attachment",
                    SuggestedFileName = attachment.FileName,
                    DefaultExtension = ext,
                    ShowOverwritePrompt = true,
                    FileTypeChoices = new List<FilePickerFileType>
                    {
                        new(ext.TrimStart('.').ToUpper() + " File")
                        {
                            Patterns = ["*"+ext],
                            MimeTypes = [attachment.MimeTag]
                        }
                    }
                });
                if (file != null)
                {
                    // await using disposes the picked file's stream after the attachment has been
                    // written, including when Save throws.
                    await using var stream = await file.OpenWriteAsync();
                    attachment.Save(stream);
                }
            }
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this.GetVisualRoot() as Window, ex.Message, "Error");
        }
    }

    private async void SaveMessage_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Unlike the attachment handlers, this check reads App.IsDemo rather than this
            // control's IsDemo field.
            if (App.IsDemo)
            {
                await MessageBox.ShowAsync(VisualRoot as Window, "You are using the demo version of the software, Please activate the software by purchasing a suitable license to use this feature.", "Message");
                return;
            }
            var topLevel = TopLevel.GetTopLevel(App.TopLevel);
            if (sender is MenuItem { CommandParameter: Models.MessageInfo messageInfo })
            {
                string subject = messageInfo.Subject;

                // An empty or null subject becomes a placeholder. Otherwise every invalid
                // file-name character is replaced with an underscore: on Windows, Re: plan/budget
                // becomes Re_ plan_budget.
                if (subject == "" || subject == null)
                {
                    subject = "(no subject)";
                }
                else
                {
                    subject = string.Join("_", subject.Split(Path.GetInvalidFileNameChars()));
                }
                // The suggested name is cut to its first 25 characters, while a shorter name such
                // as (no subject), which has 12, is kept whole.
                string fileName = subject.Length > 25 ? subject.Substring(0, 25) : subject;

                var ext = ".eml";

                var file = await topLevel!.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Save Message",
                    SuggestedFileName = fileName,
                    DefaultExtension = ext,
                    ShowOverwritePrompt = true,
                    FileTypeChoices = new List<FilePickerFileType>
                    {
                        new(ext.TrimStart('.').ToUpper() + " Format")
                        {
                            Patterns = ["*"+ext]
                        },
                        new("EMLX Format")
                        {
                            Patterns = ["*.emlx"]
                        },
                        new("PDF Format")
                        {
                            Patterns = ["*.pdf"]
                        },
                         new("MSG Format")
                        {
                            Patterns = ["*.msg"]
                        },
                         new("HTML Format")
                        {
                            Patterns = ["*.html"]
                        },
                        new("MHTML Format")
                        {
                            Patterns = ["*.mhtml"]
                        },
                        new("Outlook Template Format")
                        {
                            Patterns = ["*.oft"]
                        }
                    }
                });

                if (file != null)
                {
                    if (DataContext is MailViewModel viewModel)
                    {
                        // The full message is read again from the selected folder's file by
                        // EntryId, because the list item holds only summary fields.
                        MapiMessage mapimsg = await OSTHelper.FetchMessageAsync(viewModel.SelectedNode.File, messageInfo.EntryId);

                        // The MailMessage form is used by the PDF, HTML and MHTML branches. The
                        // MSG, EMLX, OFT and default EML branches save the MapiMessage directly.
                        var msg = mapimsg.ToMailMessage(new MailConversionOptions());

                        await using var stream = await file.OpenWriteAsync();
                        // The output format follows the extension of the name actually picked, not
                        // the filter chosen. The match is case-sensitive: a.pdf takes the PDF
                        // branch, while a.PDF or a name without an extension falls to the default
                        // and is written as EML.
                        var format = Path.GetExtension(file.Name).TrimStart('.');

                        switch (format)
                        {
                            case "pdf":
                                // The PDF helper writes to a path, so the PDF is first written to
                                // a temporary file and then copied into the picked stream. The N
                                // format gives 32 hex digits without hyphens, so concurrent saves
                                // do not collide.
                                string tempPdf = Path.Combine(Path.GetTempPath(), $"md_pdf_{Guid.NewGuid():N}.pdf");
                                try
                                {
                                    // Because of ConfigureAwait(false), everything after this
                                    // await, including copying into and disposing the picked
                                    // stream, may run on a thread-pool thread.
                                    await PdfHelper.SaveAsPdfAsync(msg, tempPdf, renderCidImages: true)
                                .ConfigureAwait(false);

                                    await using var pdfStream = new FileStream(
                                        tempPdf,
                                        FileMode.Open,
                                        FileAccess.Read,
                                        FileShare.Read);
                                    await pdfStream.CopyToAsync(stream).ConfigureAwait(false);
                                    await stream.FlushAsync().ConfigureAwait(false);
                                }
                                finally
                                {
                                    // The temporary file is deleted whether or not the copy
                                    // succeeded. Errors while deleting are ignored so they cannot
                                    // replace an exception raised by the copy.
                                    try { if (File.Exists(tempPdf)) File.Delete(tempPdf); }
                                    catch { /* ignore */ }
                                }
                                break;
                            case "msg":
                                mapimsg.Save(stream, SaveOptions.DefaultMsgUnicode);
                                break;
                            case "emlx":
                                mapimsg.Save(stream, SaveOptions.DefaultEmlx);
                                break;
                            case "html":
                                // Images and other resources are embedded as base64 so the single
                                // HTML file displays without companion files. The flags add the
                                // header block with full sender and recipient addresses and render
                                // calendar events.
                                var htmlOptions = new HtmlSaveOptions
                                {
                                    ResourceRenderingMode = ResourceRenderingMode.AsBase64StringStyle,
                                    HtmlFormatOptions = HtmlFormatOptions.WriteHeader
                                | HtmlFormatOptions.WriteCompleteEmailAddress
                                | HtmlFormatOptions.WriteCompleteToEmailAddress
                                | HtmlFormatOptions.WriteCompleteCcEmailAddress
                                | HtmlFormatOptions.WriteCompleteBccEmailAddress
                                | HtmlFormatOptions.RenderCalendarEvent
                                };
                                msg.Save(stream, htmlOptions);
                                break;
                            case "mhtml":
                                // Besides the full-address header, MHTML output keeps the
                                // message's own date, includes attachments and uses Outlook-style
                                // display.
                                var mhtmlOptions = new MhtSaveOptions
                                {
                                    MhtFormatOptions = MhtFormatOptions.WriteHeader
                                | MhtFormatOptions.WriteCompleteEmailAddress
                                | MhtFormatOptions.WriteCompleteToEmailAddress
                                | MhtFormatOptions.WriteCompleteCcEmailAddress
                                | MhtFormatOptions.WriteCompleteBccEmailAddress
                                | MhtFormatOptions.DisplayAsOutlook,
                                    PreserveOriginalDate = true,
                                    SaveAttachments = true
                                };
                                msg.Save(stream, mhtmlOptions);
                                break;
                            case "oft":
                                mapimsg.Save(stream, SaveOptions.DefaultOft);
                                break;
                            default:
                                // Any extension not listed above, or none at all, produces EML.
                                mapimsg.Save(stream, SaveOptions.DefaultEml);
                                break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The PDF branch goes on off the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() => MessageBox.ShowAsync(this.GetVisualRoot() as Window, ex.Message, "Error"));
        }
    }

    private async void PrintMessage_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (IsDemo)
            {
                await MessageBox.ShowAsync(this.GetVisualRoot() as Window, "Please purchase a suitable license to use this feature.", "Message");
                return;
            }

            if (DataContext is MailViewModel viewModel)
            {
                // Invoke runs the async lambda on the UI thread and hands back its Task, which is
                // awaited here so that script errors reach the catch below, where they are
                // ignored.
                await Dispatcher.UIThread.Invoke(async () =>
                {
                    // Prints whatever the embedded viewer is currently showing, by calling the
                    // browser print function inside it.
                    await viewModel.MailViewer.ExecuteScriptAsync("window.print()");
                });
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Turns off all quick filters and the text filter, then reloads the current folder from its
    /// first page under the busy indicator.
    /// </summary>
    private async void ClearQuickFiltersButton_Click(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is MailViewModel mailViewModel)
        {
            mailViewModel.IsLoading = true;
            mailViewModel.IsReadChecked = false;
            mailViewModel.IsUnreadChecked = false;
            mailViewModel.IsHasAttachmentsChecked = false;
            mailViewModel.LoadIndex = 0;
            mailViewModel.Messages.Clear();
            mailViewModel.FilteredMessages.Clear();
            mailViewModel.IsUnreadChecked = false;
            mailViewModel.IsHasAttachmentsChecked = false;
            mailViewModel.FilterText = "";
            await mailViewModel.LoadMoreCommand();
            mailViewModel.IsLoading = false;
        }
    }

    /// <summary>
    /// Does nothing for a path that is already loaded. A path that is empty or points to a missing
    /// file instead clears the saved last path, so the next start does not try it again.
    /// </summary>
    private async Task OpenFile(string ostFilePath)
    {
        var mainWindow = VisualRoot as MainWindow;

        try
        {
            if (mainWindow?.DataContext is MainWindowViewModel mainViewModel)
            {
                var dataContext = this.DataContext;
                if (dataContext is MailViewModel viewModel)
                {

                    if (!string.IsNullOrEmpty(ostFilePath) && File.Exists(ostFilePath))
                    {
                        if (!mainViewModel.OstFilePaths.Contains(ostFilePath))
                        {
                            try
                            {
                                mainViewModel.OstFilePaths.Add(ostFilePath);
                                // The tree is cleared before rebuilding because RefreshTree walks
                                // the whole path list. Without clearing, files opened earlier
                                // would appear twice.
                                await ClearTree(mainViewModel);
                                await RefreshTree(mainViewModel);

                            }
                            catch (Exception ex)
                            {
                                // The failed path is removed so that later rebuilds and exports do
                                // not include it. Trees already cleared or partly rebuilt stay as
                                // they are.
                                mainViewModel.OstFilePaths.Remove(ostFilePath);
                                await MessageBox.ShowAsync(this.VisualRoot as Window, "Failed to load OST file: " + ex.Message, "Error");
                            }
                        }
                    }
                    else
                    {
                        await viewModel._settingsService.SaveLastOpenedFilePathAsync(null);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(mainWindow, ex.Message, "Error");
        }
    }

    /// <summary>
    /// Rebuilds each section's tree from every path in the list, in list order. Because the saved
    /// path is written for each file, the last one wins: after opening A and then B, the saved path
    /// is B.
    /// </summary>
    private async Task RefreshTree(MainWindowViewModel mainViewModel)
    {
        foreach (var ostFilePath in mainViewModel.OstFilePaths)
        {
            var dataContext = this.DataContext;
            if (dataContext is MailViewModel mailViewModel)
            {
                await mailViewModel.PopulateTree(ostFilePath);

                await mailViewModel._settingsService.SaveLastOpenedFilePathAsync(ostFilePath);
            }

            if (mainViewModel.CalendarView is CalendarViewModel calendarViewModel)
            {
                await calendarViewModel.PopulateTree(ostFilePath);
                // The calendar view is refreshed after each file's folders are added, not only
                // once at the end.
                await calendarViewModel.UpdateCalendar();
            }

            if (mainViewModel.ContactView is ContactViewModel contactViewModel)
            {
                await contactViewModel.PopulateTree(ostFilePath);
            }

            if (mainViewModel.TaskView is TaskViewModel taskViewModel)
            {
                await taskViewModel.PopulateTree(ostFilePath);
            }

            if (mainViewModel.NoteView is NoteViewModel noteViewModel)
            {
                await noteViewModel.PopulateTree(ostFilePath);
            }

        }

        // Expands the first root node. If its container has not been created yet,
        // ContainerFromItem returns null, and the assignment lands on a throwaway TreeViewItem
        // with no effect.
        if (this.FolderTree.Items.Count > 0)
            ((TreeViewItem?)FolderTree.ContainerFromItem(FolderTree.Items[0]!) ?? new TreeViewItem()).IsExpanded = true;
    }

    /// <summary>
    /// Empties the folder trees of all five sections and clears the saved path. RefreshTree writes
    /// the saved path again for each file it loads.
    /// </summary>
    private async Task ClearTree(MainWindowViewModel mainViewModel)
    {
        var dataContext = this.DataContext;
        if (dataContext is MailViewModel mailViewModel)
        {
            mailViewModel.Nodes.Clear();

            await mailViewModel._settingsService.SaveLastOpenedFilePathAsync(null);

            mailViewModel.FilteredMessages.Clear();
        }

        if (mainViewModel.CalendarView is CalendarViewModel calendarViewModel)
        {
            calendarViewModel.Nodes.Clear();
        }

        if (mainViewModel.ContactView is ContactViewModel contactViewModel)
        {
            contactViewModel.Nodes.Clear();
        }

        if (mainViewModel.TaskView is TaskViewModel taskViewModel)
        {
            taskViewModel.Nodes.Clear();
        }

        if (mainViewModel.NoteView is NoteViewModel noteViewModel)
        {
            noteViewModel.Nodes.Clear();
        }
    }

    /// <summary>
    /// Searching needs a loaded tree. The search window receives the view model's node collection,
    /// so it searches the folders of all opened files.
    /// </summary>
    private async void SearchButton_Click(object? sender, RoutedEventArgs e)
    {
        var viewModel = this.DataContext as MailViewModel;

        if (viewModel is not null)
        {
            if (viewModel.Nodes.Count <= 0)
            {
                await MessageBox.ShowAsync(this.VisualRoot as Window, "Please click on open button to select the folder!", "Message");
                return;
            }

            var searchWindow = new SearchMailWindow();
            var searchViewModel = new SearchMailViewModel(viewModel.Nodes);
            searchWindow.DataContext = searchViewModel;
            await searchWindow.ShowDialog(this.VisualRoot as Window);
        }
    }

    /// <summary>
    /// Exports only the file behind the right-clicked tree node. Nodes with no file path are
    /// ignored.
    /// </summary>
    private async void ExportMenuItem_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            if (menuItem.DataContext is TreeNode treeNode)
            {
                if (string.IsNullOrEmpty(treeNode.File))
                {
                    return;
                }

                var viewModel = new ExportWindowViewModel(new ObservableCollection<string> { treeNode.File });
                var window = new ExportWindow(this.VisualRoot as Window) { DataContext = viewModel };
                await window.ShowDialog(this.VisualRoot as Window);
            }
        }
    }
}
