/*
 * Runs an export job behind a progress window. When the window opens it reads an
 * ExportProgressViewModel from DataContext and does one of two things: it writes the selected
 * Messages, or it walks the checked tree in viewModel.Nodes into the chosen format. Each root node
 * carries a PST file path, and its children are folders looked up by EntryIdString in a
 * PersonalStorage opened from that file. Output can be per-message files, .ics and .vcf items, new
 * PST files (optionally split by size), MBOX files, or items appended to an Exchange mailbox
 * through viewModel.Client. Every step shares LogFilePath, which is appended one line at a time,
 * and the token of cts, which the close and abort buttons cancel. Many loops run under Task.Run
 * and push progress back through Dispatcher.UIThread. The run ends by setting Result or Error,
 * clearing IsRunning and closing the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using BelveNia.Helpers;
using BelveNia.Helpers.Enums;
using BelveNia.Models;
using BelveNia.ViewModels;
using BelveNia.Views;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace BelveNia;

public partial class ProgressWindow : Window
{
    /// <summary>
    /// Only builds the XAML layout; no export work happens here, since it waits for Window_Opened,
    /// when DataContext is expected to hold the view model.
    /// </summary>
    public ProgressWindow()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Set to DialogResult.Ok when an export path finishes without throwing and to
    /// DialogResult.Error when it ends by cancellation; a general failure leaves it unchanged and
    /// fills Error instead, so callers need to check both.
    /// </summary>
    public DialogResult Result { get; set; }
    /// <summary>
    /// Assigned at the start of each run and used by every log write in this class; a write that
    /// happens before assignment would get a null path.
    /// </summary>
    private string LogFilePath;
    /// <summary>
    /// Created anew at the start of ExportDataAsync and ExportSelectedDataAsync; both the close and
    /// abort handlers cancel it, and its token is threaded through every export method.
    /// </summary>
    private CancellationTokenSource cts;
    /// <summary>
    /// Receives the message of the exception that aborted the run; cancellation does not set it.
    /// </summary>
    public string Error { get; set; }
    /// <summary>
    /// A single instance, created with the window, that the archive export shows as a dialog when
    /// no archive root folder can be obtained from the mailbox.
    /// </summary>
    private InPlaceArchiveWindow inPlaceArchiveWindow = new InPlaceArchiveWindow();
    #region Events
    /// <summary>
    /// Cancels the running export rather than closing the window directly; the window closes once
    /// the export method unwinds through its OperationCanceledException handler and calls Close.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        cts.Cancel();
    }
    /// <summary>
    /// Lets the user drag the borderless window by pressing on this border.
    /// </summary>
    private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
    /// <summary>
    /// Starts the export as soon as the window is shown; if DataContext is not an
    /// ExportProgressViewModel, nothing runs and the window stays open.
    /// </summary>
    private async void Window_Opened(object sender, EventArgs e)
    {
        if (this.DataContext is ExportProgressViewModel vm)
        {
            // A non-empty Messages list means individual messages were picked, so the tree of PST
            // folders is ignored and the selected-message path runs instead.
            if (vm.Messages.Count > 0)
            {
                await ExportSelectedDataAsync(vm);
            }
            else
            {
                await ExportDataAsync(vm);
            }
        }
    }
    #endregion
    #region Method

    /// <summary>
    /// Exports the checked PST tree: it prepares the output folder and log, dispatches on
    /// ExportFormat to one writer method, records completion or cancellation, and always closes the
    /// window at the end.
    /// </summary>
    private async Task ExportDataAsync(ExportProgressViewModel viewModel)
    {

        try
        {
            cts = new CancellationTokenSource();
            // A live server export writes no items to disk, but the log still needs a folder, so
            // the Desktop becomes the destination for the NordeLix folder.
            if (viewModel.ExportFormat == "LiveServer")
            {
                viewModel.DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            // Every disk export and its log go under DestinationPath/NordeLix; CreateDirectory
            // does nothing if the folder already exists.
            string NordeLixDir = Path.Combine(viewModel.DestinationPath, "NordeLix");  //---For Log File
            Directory.CreateDirectory(NordeLixDir);
            // The log name is built from the current long time string with colons and slashes
            // removed, giving "logs (<time> ).log". Two runs started within the same second share
            // the file, because every writer opens it in append mode.
            LogFilePath = NordeLixDir + "/logs (" + DateTime.Now.ToLongTimeString().Replace(":", "").Replace("/", "") + " ).log";
            // IsRunning stays true until the final line of this method, which runs after either
            // success or a caught exception.
            viewModel.IsRunning = true;

            // Both MBOX formats go to ExportToMbox, which reads ExportFormat again to choose
            // between one file per source PST and one file per folder.
            if (viewModel.ExportFormat == "SingleMBOX" || viewModel.ExportFormat == "SeparateMBOX")
            {
                await ExportToMbox(NordeLixDir, viewModel, cts.Token);
            }
            else if (viewModel.ExportFormat == "LiveServer")
            {
                await ExportToLiveServer(viewModel, cts.Token);
            }

            else if (viewModel.ExportFormat == "pst")
            {
                // IsSeparatePst selects one new PST per source file; otherwise every checked
                // source is merged into a single PST with one top-level folder per source.
                if (viewModel.IsSeparatePst)
                {
                    await ExportSeparatePstFile(NordeLixDir, viewModel, cts.Token);
                }
                else
                {
                    await ExportSinglePstFile(NordeLixDir, viewModel, cts.Token);
                }
            }

            else if (viewModel.ExportFormat == "vcf")
            {
                await ExportContactsOnly(NordeLixDir, viewModel, cts.Token);
            }

            else if (viewModel.ExportFormat == "ics")
            {
                await ExportCalenderOnly(NordeLixDir, viewModel, cts.Token);
            }
            else
            {
                // Any other format string is treated as a per-message file format and is passed
                // down to ExportMessage, which maps it to a save option and uses it as the file
                // extension.
                await StartExport(NordeLixDir, viewModel, cts.Token);
            }

            // Only reached when the chosen writer returned normally; a writer that logs and
            // absorbs per-folder errors still ends here and reports completion.
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Export Completed! ]");
            }
            Result = DialogResult.Ok;
        }

        catch (OperationCanceledException)
        {
            // Cancellation raised anywhere below arrives here; it is logged, Result is set to
            // Error, and execution falls through to the cleanup below.
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Cancelled By User! ]");
            }
            Result = DialogResult.Error;
        }
        catch (Exception ex)
        {
            // A general failure is kept only in Error and is not written to the log; Result keeps
            // its previous value.
            Error = ex.Message;
        }


        // Runs on every path out of the try, so the progress view always stops showing a running
        // state before the window closes.
        viewModel.IsRunning = false;

        Close();

    }

    /// <summary>
    /// Writes each checked folder of every source PST as separate message files, or as .ics and
    /// .vcf items for calendar and contact folders. The output lands under NordeLix/&lt;PST file
    /// name without extension&gt;.
    /// </summary>
    private async Task StartExport(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
        }

        // Each top-level node stands for one PST file whose File property holds its path; its
        // Nodes are that file's top-level folders.
        foreach (TreeNode node in viewModel.Nodes)
        {
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
            }

            viewModel.ExportCompleted = "Exporting file: " + Path.GetFileName(node.File);
            // Output folder per source file; two source files with the same base name in different
            // directories would share it.
            string filePath = Path.Combine(NordeLixDir, Path.GetFileNameWithoutExtension(node.File));
            Directory.CreateDirectory(filePath);
            // The source is opened read-only with FileShare.Read, so other readers can keep the
            // file open while it is exported.
            using (FileStream srcStram = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (PersonalStorage PST = PersonalStorage.FromStream(srcStram))
                {
                    foreach (TreeNode t in node.Nodes)
                    {
                        // Cancellation is checked between top-level folders; deeper checks happen
                        // inside ExportEmailsFromFolder for each message.
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                        // The gate here is the PST root node; ExportEmailsFromFolder repeats the
                        // check on the folder node itself and returns without work when neither it
                        // nor any descendant is checked.
                        if (IsNodeChecked(node))
                        {
                            // t.File is passed along only so error log lines can name the file the
                            // folder came from.
                            await ExportEmailsFromFolder(t, PST, filePath, t.File, viewModel, token);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Exports one folder and its checked descendants to disk on a thread-pool task, mirroring the
    /// folder tree as directories. Calendar-like folders go to ExportCalendar, contact folders go
    /// to ExportContacts, and all others are written message by message through ExportMessage.
    /// </summary>
    private async Task ExportEmailsFromFolder(TreeNode node, PersonalStorage pst, string filePath, string PstFilePath, ExportProgressViewModel viewModel, CancellationToken token)
    {
        if (IsNodeChecked(node))
        {
            // Runs off the UI thread because reading the PST and writing files can take a long
            // time; every view model update inside goes back through Dispatcher.UIThread.
            await Task.Run(async () =>
            {
                try
                {
                    // The folder is located in the open PST by the entry id stored on the tree
                    // node, so the node must come from this same PersonalStorage.
                    FolderInfo folder = pst.GetFolderById(node.EntryIdString);
                    // A node that is not itself checked but has checked descendants skips its own
                    // items and goes straight to the subfolder step below, which keeps the
                    // directory hierarchy intact.
                    if (node.IsChecked)
                    {
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine(DateTime.Now.ToString() + ":: [ Exporting: " + folder.DisplayName + " ]");
                        }
                        // Calendar folders are recognised by their default names or by FolderType;
                        // the next two branches also send Birthdays and any name containing
                        // "Holidays" to the same .ics writer.
                        if (node.Name == "Calendar" || node.Name == "Calendar (This computer only)" || node.FolderType == "Calendar")
                        {
                            await ExportCalendar(folder, filePath, viewModel, token);
                        }
                        else if (node.Name == "Birthdays")
                        {
                            await ExportCalendar(folder, filePath, viewModel, token);
                        }
                        else if (node.Name.Contains("Holidays"))
                        {
                            await ExportCalendar(folder, filePath, viewModel, token);
                        }
                        else if (node.Name.Contains("Contacts") || (node.FolderType == "Contacts"))
                        {
                            await ExportContacts(folder, filePath, viewModel, token);
                        }
                        else
                        {
                            // The progress bar is reset for each folder, so it shows progress
                            // within the current folder rather than across the whole export.
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.ProgressValue = 0;
                                // When App.IsDemo is set, the maximum is capped at 20 to match the
                                // per-folder item limit below; for example, 57 items give 20 while
                                // 12 items give 12.
                                viewModel.ProgressMaximum = App.IsDemo && folder.ContentCount >= 20 ? 20 : folder.ContentCount;
                            }, DispatcherPriority.Background);
                            var count = 0; var failed = 0;
                            // Messages go into a subdirectory named after the folder;
                            // ToFolderPathPart replaces invalid characters and turns names made
                            // only of dots into underscores.
                            var path = Path.Combine(filePath, ToFolderPathPart(node.Name));
                            Directory.CreateDirectory(path);
                            foreach (MapiMessage message in folder.EnumerateMapiMessages())
                            {
                                try
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }

                                    // The limit counts exported messages only, so with a date
                                    // filter on, more than 20 messages may be read before the loop
                                    // stops.
                                    if (App.IsDemo && count >= 20)
                                    {
                                        break;
                                    }
                                    await Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.CurrentFolderName = folder.DisplayName + "/" + message.Subject;
                                    }, DispatcherPriority.Background);
                                    // The filter applies only when the checkbox is on and both
                                    // bounds are set; otherwise every message is exported.
                                    if (viewModel.IsDateFilterChecked && viewModel.StartDate != null && viewModel.EndDate != null)
                                    {
                                        // Start and end are compared by calendar day. Reversed
                                        // bounds are reported once, and the return below then
                                        // leaves the whole folder task.
                                        if (viewModel.StartDate.Value.Date > viewModel.EndDate.Value.Date)
                                        {
                                            var msgbox = await MessageBox.ShowAsync(this.VisualRoot as Window, "Please select valid dates, the start date must be smaller than the end date.", "Message", false, "OK");
                                            // Returning from the task lambda also skips the
                                            // subfolder step, so no child folders of this node are
                                            // exported.
                                            return;
                                        }
                                        else
                                        {
                                            // Both ends are inclusive, and the message's delivery
                                            // day is compared with the chosen bounds.
                                            if (message.DeliveryTime.Date >= viewModel.StartDate && message.DeliveryTime.Date <= viewModel.EndDate)
                                            {
                                                await ExportMessage(message, path, viewModel.ExportFormat, viewModel.NamingConvention, token);
                                                count++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        await ExportMessage(message, path, viewModel.ExportFormat, viewModel.NamingConvention, token);
                                        count++;
                                    }
                                    // ProgressValue advances for every message scanned, including
                                    // ones the date filter skipped, so the bar reaches
                                    // ProgressMaximum when the folder has been read.
                                    await Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ProgressValue++;
                                    }, DispatcherPriority.Background);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation is rethrown before the general catch below so
                                    // that it is not counted as a failed message and it stops the
                                    // whole export.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // A single bad message is counted and logged, and the loop
                                    // moves on to the next one.
                                    failed++;
                                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                                    {
                                        w.WriteLine(DateTime.Now.ToString() + ":: Folder: " + folder.DisplayName + " Message: " + ex.Message);
                                    }
                                }
                            }
                            // One summary line per folder; messages skipped by the date filter
                            // appear in neither count.
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folder.DisplayName + ", Exported Successfully: " + count + ", Failed: " + failed);
                            }
                        }
                    }

                    // Children are handled after the folder's own items. Their directory sits
                    // under the same per-folder path as the messages, so items and subfolders
                    // share one directory.
                    if (node.Nodes.Count > 0)
                    {
                        if (IsNodeChecked(node))
                        {
                            var path = Path.Combine(filePath, ToFolderPathPart(node.Name));
                            Directory.CreateDirectory(path);
                            // Each checked child recurses with the new path, which nests one
                            // directory level per folder level.
                            foreach (TreeNode childNode in node.Nodes)
                            {
                                if (IsNodeChecked(childNode))
                                {
                                    await ExportEmailsFromFolder(childNode, pst, path, PstFilePath, viewModel, token);
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so cancellation leaves the Task.Run and reaches ExportDataAsync
                    // instead of being logged as a folder error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error for this folder, such as a failed lookup or directory
                    // creation, is logged against the source file, and the export carries on with
                    // the next folder.
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  File : " + PstFilePath + ", Error : " + ex.Message);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Writes only calendar folders as .ics files. It looks at the first level of folders in each
    /// checked PST and does not descend into subfolders, because ExportCalendar itself does not
    /// recurse.
    /// </summary>
    private async Task ExportCalenderOnly(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
        }
        foreach (TreeNode node in viewModel.Nodes)
        {
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
            }

            viewModel.ExportCompleted = "Exporting file: " + Path.GetFileName(node.File);
            string filePath = Path.Combine(NordeLixDir, Path.GetFileNameWithoutExtension(node.File));
            Directory.CreateDirectory(filePath);
            using (FileStream srcStram = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (PersonalStorage PST = PersonalStorage.FromStream(srcStram))
                {
                    foreach (TreeNode t in node.Nodes)
                    {
                        // IsNodeChecked lets the folder through if it or any descendant is
                        // checked, but the condition below also requires the folder itself to be
                        // checked.
                        if (IsNodeChecked(t))
                        {
                            FolderInfo folder = PST.GetFolderById(t.EntryIdString);
                            try
                            {
                                // A folder is written only when it has a calendar name or type,
                                // the format is "ics", and its own checkbox is set.
                                if ((t.Name == "Calendar" || t.Name == "Calendar (This computer only)" || t.FolderType == "Calendar") && (viewModel.ExportFormat == "ics") && t.IsChecked)

                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }
                                    await ExportCalendar(folder, filePath, viewModel, token);

                                }
                            }
                            catch (OperationCanceledException)
                            {
                                // Rethrows only when this token is the one cancelled; an
                                // OperationCanceledException from any other source is absorbed
                                // here.
                                token.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                // Errors are logged per folder, and the loop continues with the
                                // next sibling folder.
                                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                                {
                                    w.WriteLine(DateTime.Now.ToString() + ":: Folder: " + folder.DisplayName + " Message: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves every item of one calendar folder as its own .ics file under
    /// &lt;path&gt;/Calender/&lt;folder name&gt;. Files are named from the subject, with a number
    /// appended on collision.
    /// </summary>
    private async Task ExportCalendar(FolderInfo folder, string path, ExportProgressViewModel viewModel, CancellationToken token)
    {
        var count = 0; var failed = 0;

        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        // Each folder gets its own directory, so calendars with the same item subjects in
        // different folders do not collide.
        path = path + "/Calender/" + ToFolderPathPart(folder.DisplayName);
        Directory.CreateDirectory(path);
        if (folder != null)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                viewModel.ProgressValue = 0;
                // Same cap as elsewhere: at most 20 while App.IsDemo is set, otherwise the
                // folder's ContentCount.
                viewModel.ProgressMaximum = App.IsDemo && folder.ContentCount >= 20 ? 20 : folder.ContentCount;
            }, DispatcherPriority.Background);
            foreach (MapiMessage message in folder.EnumerateMapiMessages())
            {
                try
                {
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }

                    // Checked before each item, so with App.IsDemo set exactly 20 items are saved
                    // and the rest are not read.
                    if (App.IsDemo && count >= 20)
                    {
                        break;
                    }
                    // Each message is converted to its typed item; anything that is not a
                    // MapiCalendar fails the cast and is counted as failed in the catch below.
                    MapiCalendar mapiCalendar = (MapiCalendar)message.ToMapiMessageItem();
                    // An empty or whitespace subject becomes "(no subject)", and invalid file name
                    // characters become underscores, cut to 100 characters.
                    string subject = SanitizeFileName(mapiCalendar.Subject);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = folder.DisplayName + "/" + message.Subject;
                    }, DispatcherPriority.Background);

                    // If "Team sync.ics" already exists, the next item with that subject is saved
                    // as "Team sync (1).ics", then "Team sync (2).ics", and so on.
                    mapiCalendar.Save(AppendFileNumberIfExists(path + "/" +  subject + ".ics", ".ics"), Aspose.Email.Calendar.AppointmentSaveFormat.Ics);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressValue++;
                    }, DispatcherPriority.Background);
                    count++;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation propagates only when this token was cancelled; otherwise the
                    // exception is swallowed and the loop continues.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    failed++;
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: Folder: " + folder.DisplayName + " Message: " + ex.Message);
                    }
                }
            }
        }
        // Logs the folder summary even when the loop stopped early because of the 20-item cap.
        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folder.DisplayName + ", Exported Successfully: " + count + ", Failed: " + failed);
        }
    }

    /// <summary>
    /// Writes only contact folders as .vcf files. It checks just the first level of folders in each
    /// checked PST and looks at no subfolders.
    /// </summary>
    private async Task ExportContactsOnly(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
        }

        foreach (TreeNode node in viewModel.Nodes)
        {
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
            }
            viewModel.ExportCompleted = "Exporting file: " + Path.GetFileName(node.File);
            string filePath = Path.Combine(NordeLixDir, Path.GetFileNameWithoutExtension(node.File));
            Directory.CreateDirectory(filePath);
            using (FileStream srcStram = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (PersonalStorage PST = PersonalStorage.FromStream(srcStram))
                {
                    // Checked once per source file, before its folders are scanned; the loop below
                    // repeats the check before each folder is written.
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }

                    foreach (TreeNode t in node.Nodes)
                    {
                        if (IsNodeChecked(t))
                        {
                            FolderInfo folder = PST.GetFolderById(t.EntryIdString);
                            try
                            {
                                // A folder qualifies if its name contains "Contacts" or its
                                // FolderType is "Contacts", and the format is "vcf" and the folder
                                // itself is checked.
                                if ((t.Name.Contains("Contacts") || (t.FolderType == "Contacts")) && (viewModel.ExportFormat == "vcf") && t.IsChecked)

                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }
                                    await ExportContacts(folder, filePath, viewModel, token);

                                }
                            }
                            catch (OperationCanceledException)
                            {
                                token.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                                {
                                    w.WriteLine(DateTime.Now.ToString() + ":: Folder: " + folder.DisplayName + " Message: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves every contact in one folder as a vCard under &lt;path&gt;/Contacts/&lt;folder
    /// name&gt;, named by the contact's display name, with numbering added when a name repeats.
    /// </summary>
    private async Task ExportContacts(FolderInfo folder, string path, ExportProgressViewModel viewModel, CancellationToken token)
    {
        var count = 0; var failed = 0;

        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        // The Contacts subfolder keeps vCards apart from messages written into the same per-PST
        // directory.
        path = path + "/Contacts/" + ToFolderPathPart(folder.DisplayName);
        Directory.CreateDirectory(path);

        if (folder != null)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                viewModel.ProgressValue = 0;
                viewModel.ProgressMaximum = App.IsDemo && folder.ContentCount >= 20 ? 20 : folder.ContentCount;
            }, DispatcherPriority.Background);
            foreach (MapiMessage message in folder.EnumerateMapiMessages())
            {
                try
                {
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }

                    if (App.IsDemo && count >= 20)
                    {
                        break;
                    }
                    // Items that are not contacts, such as distribution lists, fail this cast and
                    // are logged as failures.
                    MapiContact mapiContact = (MapiContact)message.ToMapiMessageItem();
                    // A contact without a display name is saved as "(no subject).vcf", and later
                    // ones as "(no subject) (1).vcf" and so on.
                    string displayName = SanitizeFileName(mapiContact.NameInfo.DisplayName);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = folder.DisplayName + "/" + message.Subject;
                    }, DispatcherPriority.Background);
                    // Path.Combine is used here, and AppendFileNumberIfExists is given ".vcf"
                    // explicitly so numbered names keep that extension.
                    mapiContact.Save(AppendFileNumberIfExists(Path.Combine(path, displayName + ".vcf"), ".vcf"), ContactSaveFormat.VCard);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressValue++;
                    }, DispatcherPriority.Background);
                    count++;
                }
                catch (OperationCanceledException)
                {
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    failed++;
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: Folder: " + folder.DisplayName + " Message: " + ex.Message);
                    }
                }
            }
            // This summary is written inside the folder check, unlike the calendar writer, which
            // writes its summary after the check.
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folder.DisplayName + ", Exported Successfully: " + count + ", Failed: " + failed);
            }
        }


    }

    /// <summary>
    /// Creates one new Unicode PST per checked source file and copies the checked folders into it
    /// through ExportMessagesFromFolder. If splitting is enabled, it then splits that new PST into
    /// size-limited parts in a separate timestamped directory.
    /// </summary>
    private async Task ExportSeparatePstFile(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {

        foreach (TreeNode node in viewModel.Nodes)
        {
            if (IsNodeChecked(node))
            {
                DateTimeOffset? startDate = viewModel.StartDate;
                DateTimeOffset? endDate = viewModel.EndDate;

                // Source and destination are both kept open for the whole copy; the destination is
                // disposed only after the optional split below has finished.
                using (FileStream srcStream = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (PersonalStorage srcPST = PersonalStorage.FromStream(srcStream))
                {
                    // Status updates go through the dispatcher because this method may be resumed
                    // on a thread-pool thread after awaiting ExportMessagesFromFolder.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ExportCompleted = "Processing: " + Path.GetFileName(node.File);
                    }, DispatcherPriority.Background);
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
                    }
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
                    }

                    try
                    {
                        // The name is the source's base name plus a timestamp made of a two-digit
                        // year, month and day, an underscore, then hours, minutes and seconds, so
                        // repeated runs write new files rather than overwriting.
                        string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss");
                        string newFileName = Path.GetFileNameWithoutExtension(node.File) + "_" + timestamp + ".pst";
                        string filePath = Path.Combine(NordeLixDir, newFileName);
                        // FileMode.Create truncates any same-named file, and FileShare.None keeps
                        // other processes out while the PST is being built.
                        using (FileStream dstStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                        using (PersonalStorage dstPST = PersonalStorage.Create(dstStream, FileFormatVersion.Unicode))
                        {
                            foreach (TreeNode t in node.Nodes)
                            {
                                if (token.IsCancellationRequested)
                                    token.ThrowIfCancellationRequested();

                                // Top-level folders go directly under the new PST's root, so the
                                // output mirrors the source layout without an extra wrapper
                                // folder.
                                if (IsNodeChecked(t))
                                    await ExportMessagesFromFolder(t, dstPST.RootFolder, srcPST, NordeLixDir, viewModel, token);
                            }
                            // Splitting happens only after all folders have been copied, so the
                            // size estimate uses the finished file.
                            if (viewModel.IsSplitPSTChecked)
                            {
                                try
                                {
                                    // Convert FileSize + Unit to bytes
                                    long sizeInBytes = ConvertFileSizeToBytes(viewModel.FileSize, viewModel.SizeUnit);

                                    // Calculate total estimated parts
                                    FileInfo finalFile = new FileInfo(filePath);
                                    // Estimated number of parts: a 5,000,000-byte file with a 2 MB
                                    // limit (2,097,152 bytes) gives 5,000,000 / 2,097,152 ≈ 2.38,
                                    // which rounds up to 3.
                                    long totalParts = (long)Math.Ceiling((double)finalFile.Length / sizeInBytes);

                                    await Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ProgressMaximum = totalParts;
                                        viewModel.ProgressValue = 0;
                                        viewModel.CurrentFolderName = "Splitting " + Path.GetFileName(node.File) + "...";
                                    }, DispatcherPriority.Background);

                                    // Called by the storage for every part it writes. It advances
                                    // the bar toward the estimated part count and logs the new
                                    // part's file name. The label shows the estimate first and the
                                    // running count second.
                                    async void SplitHandler(object sender, StorageProcessedEventArgs args)
                                    {
                                        await Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            viewModel.ProgressValue++;
                                            viewModel.CurrentFolderName = $"Splitting File ({viewModel.ProgressMaximum}/{viewModel.ProgressValue})";
                                        }, DispatcherPriority.Background);

                                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                                        {
                                            w.WriteLine($"{DateTime.Now} :: Created {Path.GetFileName(args.FileName)}");
                                        }
                                    }

                                    // The handler must be attached before SplitInto runs, or no
                                    // part events are reported.
                                    dstPST.StorageProcessed += SplitHandler;

                                    // Parts go into their own Split_<timestamp> folder next to the
                                    // full PST, so part files are not mixed with other output.
                                    string timestampD = $"Split_{DateTime.Now:yyMMdd_HHmmss}";
                                    string splitOutputDir = Path.Combine(NordeLixDir, timestampD);
                                    Directory.CreateDirectory(splitOutputDir);

                                    // SplitInto blocks, so it runs on the thread pool to keep the
                                    // window responsive while the parts are written.
                                    await Task.Run(() => dstPST.SplitInto(sizeInBytes, splitOutputDir));
                                }
                                catch (Exception ex)
                                {
                                    // A split failure is only logged; the full PST has already
                                    // been written, and the export still counts as completed.
                                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                                    {
                                        w.WriteLine($"{DateTime.Now} :: Error splitting {node.File} -> {ex.Message}");
                                    }
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the copy bubbles up only if this token was
                        // cancelled; the partly written PST stays on disk.
                        token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            // Any other error for this source file is logged, and the loop goes on
                            // to the next source.
                            w.WriteLine(DateTime.Now.ToString() + "::  File : " + node.File + ", Error : " + ex.Message);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Merges every checked source PST into one new Unicode PST. Each source gets a top-level
    /// folder named after its file, and splitting into parts, when requested, runs once at the end.
    /// </summary>
    private async Task ExportSinglePstFile(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {

        string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss");
        // One output file per run, named Single_pst_export_ plus a timestamp, placed directly in
        // the NordeLix folder.
        string exportFilePath = Path.Combine(NordeLixDir, "Single_pst_export_" + timestamp + ".pst");

        using (FileStream dstStream = new FileStream(exportFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        using (PersonalStorage dstPST = PersonalStorage.Create(dstStream, FileFormatVersion.Unicode))
        {
            foreach (TreeNode node in viewModel.Nodes)
            {
                if (IsNodeChecked(node))
                {
                    DateTimeOffset? startDate = viewModel.StartDate;
                    DateTimeOffset? endDate = viewModel.EndDate;

                    using (FileStream srcStream = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (PersonalStorage srcPST = PersonalStorage.FromStream(srcStream))
                    {
                        // The per-source folder keeps folders with the same name from different
                        // files apart, for example two Inbox folders under two file-named parents.
                        FolderInfo rootFolder = dstPST.RootFolder.AddSubFolder(Path.GetFileNameWithoutExtension(node.File));
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ExportCompleted = "Processing: " + Path.GetFileName(node.File);
                        }, DispatcherPriority.Background);
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
                        }
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
                        }

                        try
                        {
                            foreach (TreeNode t in node.Nodes)
                            {
                                if (token.IsCancellationRequested)
                                    token.ThrowIfCancellationRequested();

                                if (IsNodeChecked(t))
                                    await ExportMessagesFromFolder(t, rootFolder, srcPST, NordeLixDir, viewModel, token);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation leaves the loops only if this token was cancelled; the
                            // destination PST is still disposed by the enclosing using blocks.
                            token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  File : " + node.File + ", Error : " + ex.Message);
                            }
                        }
                    }
                }
            }
            // The split runs once, after all sources are copied, on the combined PST.
            if (viewModel.IsSplitPSTChecked)
            {
                try
                {
                    // Convert FileSize + Unit to bytes
                    long sizeInBytes = ConvertFileSizeToBytes(viewModel.FileSize, viewModel.SizeUnit);

                    // Calculate total estimated parts
                    FileInfo finalFile = new FileInfo(exportFilePath);
                    // Same estimate as in the separate export: the file length divided by the part
                    // size, rounded up. For example, 10 MB with a 4 MB limit gives 3 parts.
                    long totalParts = (long)Math.Ceiling((double)finalFile.Length / sizeInBytes);

                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressMaximum = totalParts;
                        viewModel.ProgressValue = 0;
                        viewModel.CurrentFolderName = "Splitting " + Path.GetFileName(exportFilePath) + "...";
                    }, DispatcherPriority.Background);

                    // Subscribing before the local function is declared is valid C#, because local
                    // functions are visible throughout their enclosing block.
                    dstPST.StorageProcessed += SplitHandler;

                    string timestampD = $"Split_{DateTime.Now:yyMMdd_HHmmss}";
                    string splitOutputDir = Path.Combine(NordeLixDir, timestampD);
                    Directory.CreateDirectory(splitOutputDir);

                    // Advances the split progress and logs each created part, the same as the
                    // handler in ExportSeparatePstFile.
                    async void SplitHandler(object sender, StorageProcessedEventArgs args)
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ProgressValue++;
                            viewModel.CurrentFolderName = $"Splitting File ({viewModel.ProgressMaximum}/{viewModel.ProgressValue})";
                        }, DispatcherPriority.Background);

                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine($"{DateTime.Now} :: Created {Path.GetFileName(args.FileName)}");
                        }
                    }

                    await Task.Run(() => dstPST.SplitInto(sizeInBytes, splitOutputDir)); // split fully on background thread
                }
                catch (Exception ex)
                {
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine($"{DateTime.Now} :: Error splitting final PST -> {ex.Message}");
                    }
                }
            }
        }
    }


    /// <summary>
    /// Copies one source folder into the destination PST and then recurses into its checked
    /// children. If the destination already has a folder with the same display name, that folder is
    /// reused, so repeated or merged sources add items to one folder.
    /// </summary>
    private async Task ExportMessagesFromFolder(TreeNode node, FolderInfo dstFolder, PersonalStorage srcPST, string nordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        if (IsNodeChecked(node))
        {
            // All PST reads and writes for this folder and its subtree run on one thread-pool
            // task, and each child recursion starts its own awaited task.
            await Task.Run(async () =>
            {
                FolderInfo srcFolder = srcPST.GetFolderById(node.EntryIdString);
                // Matching is by display name only, among the direct subfolders of dstFolder; new
                // folders keep the source ContainerClass so calendars and contacts stay typed.
                FolderInfo newFolder = dstFolder.EnumerateFolders().FirstOrDefault(f => f.DisplayName == srcFolder.DisplayName);
                if (newFolder == null)
                    newFolder = dstFolder.AddSubFolder(srcFolder.DisplayName, srcFolder.ContainerClass);

                // The folder is created even when only descendants are checked, so checked
                // subfolders keep their original parent chain in the new PST.
                if (node.IsChecked)
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressValue = 0;
                        // For example, a folder with 57 items shows a maximum of 57, or 20 when
                        // App.IsDemo is set.
                        viewModel.ProgressMaximum = (App.IsDemo && srcFolder.ContentCount >= 20) ? 20 : srcFolder.ContentCount;
                    }, Avalonia.Threading.DispatcherPriority.Background);


                    int msgCount = 0;
                    int skipped = 0;
                    int failed = 0;

                    foreach (MapiMessage msg in srcFolder.EnumerateMapiMessages())
                    {
                        // The cap is checked before the try, so it counts copied messages only and
                        // date-filtered ones do not use up the 20.
                        if (App.IsDemo && msgCount >= 20)
                            break;
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            var shouldCopy = true;

                            // With the filter on and both bounds set, a message is copied only if
                            // its delivery day falls within the inclusive range.
                            if (viewModel.IsDateFilterChecked && viewModel.StartDate != null && viewModel.EndDate != null)
                            {
                                shouldCopy = msg.DeliveryTime.Date >= viewModel.StartDate.Value && msg.DeliveryTime.Date <= viewModel.EndDate.Value;
                            }

                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.CurrentFolderName = $"{srcFolder.DisplayName}/{msg.Subject}";
                            }, Avalonia.Threading.DispatcherPriority.Background);

                            if (shouldCopy)
                            {
                                // AddMessage copies the MapiMessage into the destination folder.
                                newFolder.AddMessage(msg);
                                msgCount++;
                            }
                            else
                            {
                                skipped++;
                            }
                            // Progress counts every message examined, copied or skipped.
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.ProgressValue++;
                            }, Avalonia.Threading.DispatcherPriority.Background);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine($"{DateTime.Now} :: Message: {ex.Message}");
                            }
                        }
                    }
                    // Everything in ContentCount that was not copied is reported as skipped. For
                    // example, 50 items with 30 copied and 5 filtered gives 5 + (50 − 35) = 20;
                    // this figure also includes failed items and items past the App.IsDemo cap.
                    skipped += srcFolder.ContentCount - (msgCount + skipped);

                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(
                            DateTime.Now + "::  Folder : " + srcFolder.DisplayName +
                            ", Items: Exported Successfuly = " + msgCount +
                            ", Skipped = " + skipped +
                            ", Failed = " + failed
                        );
                    }
                }


                // Recurse subfolders
                if (node.Nodes.Count > 0)
                {
                    // Every child is passed down, and each call checks IsNodeChecked again, so
                    // unchecked branches return straight away.
                    if (IsNodeChecked(node))
                    {
                        foreach (TreeNode childNode in node.Nodes)
                        {
                            await ExportMessagesFromFolder(childNode, newFolder, srcPST, nordeLixDir, viewModel, token);
                        }
                    }
                }
            });
        }
    }



    /// <summary>
    /// Turns the split size and unit into bytes using binary multiples. For example, 2 "MB" gives
    /// 2,097,152 and 1.5 "GB" gives 1,610,612,736. The unit is case-insensitive, and any unit other
    /// than "mb" is treated as gigabytes.
    /// </summary>
    private long ConvertFileSizeToBytes(double SplitSize, string SplitUnit)
    {
        return SplitUnit.ToLower() switch
        {
            "gb" => (long)(SplitSize * 1024 * 1024 * 1024),
            "mb" => (long)(SplitSize * 1024 * 1024),
            _ => (long)(SplitSize * 1024 * 1024 * 1024),
        };
    }

    /// <summary>
    /// Uploads checked PST folders to the mailbox behind viewModel.Client. IsPrimaryChecked and
    /// ArchiveName together select one of four layouts: into the primary mailbox's own folders,
    /// into a named folder under its root, straight into the archive root, or into a named folder
    /// under the archive root.
    /// </summary>
    private async Task ExportToLiveServer(ExportProgressViewModel viewModel, CancellationToken token)
    {
        if (viewModel.IsPrimaryChecked)
        {
            // With no archive name, items go into the primary mailbox. ExportToOffice365Primary
            // maps folders such as Inbox or Sent Items to the mailbox's own folders.
            if (string.IsNullOrEmpty(viewModel.ArchiveName))
            {
                foreach (TreeNode node in viewModel.Nodes)
                {
                    if (IsNodeChecked(node))
                    {
                        foreach (TreeNode t in node.Nodes)
                        {
                            if (IsNodeChecked(t))
                            {
                                // The PST is reopened from disk for every checked top-level folder
                                // and disposed after that folder's subtree is uploaded.
                                using (PersonalStorage PST = PersonalStorage.FromFile(node.File))
                                {
                                    // The mailbox root is the parent, which lets
                                    // ExportToOffice365Primary recognise a top-level Inbox and use
                                    // the mailbox Inbox for it.
                                    await ExportToOffice365Primary(PST, t, viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.RootUri), token);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // These objects are replaced by the out arguments of FolderExists or by
                    // CreateFolder before they are used.
                    var archivemsgfolderroot = new ExchangeFolderInfo();
                    var PSTFolder = new ExchangeFolderInfo();
                    // The named folder is reused if it already exists under the mailbox root, so
                    // running the export again adds to it instead of creating a duplicate.
                    if (!viewModel.Client.FolderExists(viewModel.Client.MailboxInfo.RootUri, viewModel.ArchiveName, out archivemsgfolderroot))
                    {
                       archivemsgfolderroot=  viewModel.Client.CreateFolder(viewModel.Client.MailboxInfo.RootUri, viewModel.ArchiveName);
                    }
                    foreach (TreeNode node in viewModel.Nodes)
                    {
                        if (IsNodeChecked(node))
                        {
                            // Each source PST gets a subfolder named after its tree node, so
                            // folders from different files stay apart.
                            if (!viewModel.Client.FolderExists(archivemsgfolderroot.Uri, node.Name, out PSTFolder))
                            {
                                PSTFolder = viewModel.Client.CreateFolder(archivemsgfolderroot.Uri, node.Name);
                            }
                            foreach (TreeNode t in node.Nodes)
                            {
                                if (IsNodeChecked(t))
                                {
                                    using (PersonalStorage PST = PersonalStorage.FromFile(node.File))
                                    {
                                        await ExportToOffice365(PST, t, PSTFolder, token);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        // The error is logged and rethrown, so ExportDataAsync stores its message
                        // in Error and closes the window.
                        w.WriteLine(DateTime.Now.ToString() + "::  Error : " + ex.Message);
                    }
                    throw;
                }
            }
        }
        else
        {
            // Archive export: items go into the mailbox's archive message folder root, which is
            // requested by the well-known folder name "archivemsgfolderroot".
            if (string.IsNullOrEmpty(viewModel.ArchiveName))
            {
                try
                {
                    var archivemsgfolderroot = viewModel.Client.GetFolderInfo("archivemsgfolderroot");

                    // If no archive root comes back, the archive window is shown further down.
                    if (archivemsgfolderroot != null)
                    {
                        foreach (TreeNode node in viewModel.Nodes)
                        {
                            if (IsNodeChecked(node))
                            {
                                foreach (TreeNode t in node.Nodes)
                                {
                                    if (IsNodeChecked(t))
                                    {
                                        using (PersonalStorage PST = PersonalStorage.FromFile(node.File))
                                        {
                                            await ExportToOffice365(PST, t, archivemsgfolderroot, token);
                                        }
                                    }
                                }
                            }
                        }
                        // Returning here skips the archive dialog after a successful upload.
                        return;
                    }
                    // Reached only when the archive root lookup returned null; the upload is
                    // skipped and the export still finishes as completed.
                    await inPlaceArchiveWindow.ShowDialog(this);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  Error : " + ex.Message);
                    }
                    throw;
                }
            }
            else
            {
                try
                {
                    var archivemsgfolderroot = viewModel.Client.GetFolderInfo("archivemsgfolderroot");
                    var archiveFolder = new ExchangeFolderInfo();
                    var PSTFolder = new ExchangeFolderInfo();
                    if (archivemsgfolderroot != null)
                    {
                        // The named folder is created under the archive root if it is missing, and
                        // each source PST then gets its own subfolder inside it, as in the primary
                        // layout.
                        if (!viewModel.Client.FolderExists(archivemsgfolderroot.Uri, viewModel.ArchiveName, out archiveFolder))
                        {
                            archiveFolder = viewModel.Client.CreateFolder(archivemsgfolderroot.Uri, viewModel.ArchiveName);
                        }
                        foreach (TreeNode node in viewModel.Nodes)
                        {
                            if (IsNodeChecked(node))
                            {
                                if (!viewModel.Client.FolderExists(archiveFolder.Uri, node.Name, out PSTFolder))
                                {
                                    PSTFolder = viewModel.Client.CreateFolder(archiveFolder.Uri, node.Name);
                                }
                                foreach (TreeNode t in node.Nodes)
                                {
                                    if (IsNodeChecked(t))
                                    {
                                        using (PersonalStorage PST = PersonalStorage.FromFile(node.File))
                                        {
                                            await ExportToOffice365(PST, t, PSTFolder, token);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no archive root available, nothing is uploaded; the dialog is shown
                        // and the method returns normally.
                        await inPlaceArchiveWindow.ShowDialog(this);
                        return;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // In this branch any non-cancellation error ends with the archive dialog
                    // rather than a log line.
                    await inPlaceArchiveWindow.ShowDialog(this);
                    return;
                }
            }

        }

    }

    /// <summary>
    /// Uploads one PST folder and its checked subtree into parentFolder, finding or creating a
    /// mailbox folder with the same name. Each item is converted to a MailMessage in a way that
    /// depends on the folder's ContainerClass. Unchecked nodes create no folder, and their children
    /// are uploaded directly into parentFolder.
    /// </summary>
    private async Task ExportToOffice365(PersonalStorage PST, TreeNode Node, ExchangeFolderInfo parentFolder, CancellationToken token)
    {
        // The view model is read from DataContext instead of being passed in; if DataContext is
        // not an ExportProgressViewModel, the call does nothing.
        var viewModel = DataContext as ExportProgressViewModel;
        if (viewModel != null)
        {
            if (Node.IsChecked)
            {
                ExchangeFolderInfo folder = new ExchangeFolderInfo();
                FolderInfo Folder = PST.GetFolderById(Node.EntryIdString);
                try
                {
                    int count = 0;
                    int failed = 0;
                    string folderName = Node.Name;
                    // FolderExists fills folder through its out argument when a match exists;
                    // otherwise a new folder is created, so the mailbox tree mirrors the PST tree
                    // by name.
                    if (!viewModel.Client.FolderExists(parentFolder.Uri, folderName, out folder))
                    {
                        folder = viewModel.Client.CreateFolder(parentFolder.Uri, folderName);
                    }

                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressMaximum = (App.IsDemo && Folder.ContentCount > 20) ? 20 : Folder.ContentCount;
                        viewModel.ProgressValue = 0;
                        viewModel.ExportCompleted = "[ Exporting Items Inside : " + folderName + " ]";
                    });

                    // Declared outside the loop so the error log can print a subject; after a
                    // failed conversion it still holds the previous item.
                    MailMessage Msg = new MailMessage();
                    foreach (MapiMessage message in Folder.EnumerateMapiMessages())
                    {

                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.CurrentFolderName = "[ Exporting : " + folderName + " / " + message.Subject + " ]";
                        }, DispatcherPriority.Background); // below input, so that Abort is heard between items

                        if (App.IsDemo && count >= 20)
                        {
                            break;
                        }
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            // Holds the typed appointment for the date check further down, which
                            // uses the appointment's end date instead of the message date.
                            var mapiCalendar = new MapiCalendar();
                            // Appointments, contacts, journal entries and sticky notes are each
                            // saved to a memory stream in their own format and loaded back as a
                            // MailMessage; other classes convert directly with TNEF encoding.
                            if (Folder.ContainerClass == "IPF.Appointment")
                            {
                                mapiCalendar = (MapiCalendar)message.ToMapiMessageItem();
                                MapiCalendar v = (MapiCalendar)message.ToMapiMessageItem();
                                MemoryStream ms = new MemoryStream();
                                v.Save(ms, Aspose.Email.Calendar.AppointmentSaveFormat.Msg);
                                // The stream must be rewound after saving, or MailMessage.Load
                                // would start reading at the end.
                                ms.Position = 0;
                                Msg = MailMessage.Load(ms);
                            }
                            else if (Folder.ContainerClass == "IPF.Contact")
                            {
                                MapiContact contact = (MapiContact)message.ToMapiMessageItem();
                                MemoryStream ms = new MemoryStream();
                                contact.Save(ms, ContactSaveFormat.Vcard21);
                                ms.Position = 0;
                                Msg = MailMessage.Load(ms);
                            }
                            else if (Folder.ContainerClass == "IPF.Journal")
                            {
                                MapiJournal contact = (MapiJournal)message.ToMapiMessageItem();
                                MemoryStream ms = new MemoryStream();
                                contact.Save(ms);
                                ms.Position = 0;
                                Msg = MailMessage.Load(ms);
                            }
                            else if (Folder.ContainerClass == "IPF.StickyNote")
                            {
                                MapiNote note = (MapiNote)message.ToMapiMessageItem();
                                MemoryStream ms = new MemoryStream();
                                note.Save(ms, NoteSaveFormat.TextFormat);
                                ms.Position = 0;
                                Msg = MailMessage.Load(ms);
                            }
                            else if (Folder.ContainerClass == "IPF.Task")
                            {
                                // Tasks use the same TNEF conversion as the general branch below.
                                Msg = message.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                            }
                            else
                            {
                                Msg = message.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                            }

                            // For appointments, the date filter checks the event's end date; for
                            // all other items it checks the converted message's Date.
                            if (Folder.ContainerClass == "IPF.Appointment")
                            {
                                if (viewModel.IsDateFilterChecked)
                                {
                                    // StartDate and EndDate are nullable. If either one is unset,
                                    // the lifted comparison is false and the item is not appended.
                                    if (((DateTimeOffset)mapiCalendar.EndDate.Date) >= viewModel.StartDate && ((DateTimeOffset)mapiCalendar.EndDate.Date) <= viewModel.EndDate)
                                    {
                                        viewModel.Client.AppendMessage(folder.Uri, Msg);
                                    }
                                }
                                else
                                {
                                    viewModel.Client.AppendMessage(folder.Uri, Msg);
                                }
                            }
                            else
                            {
                                if (viewModel.IsDateFilterChecked)
                                {
                                    if (((DateTimeOffset)Msg.Date.Date) >= viewModel.StartDate && ((DateTimeOffset)Msg.Date.Date) <= viewModel.EndDate)
                                    {
                                        viewModel.Client.AppendMessage(folder.Uri, Msg);
                                    }
                                }
                                else
                                {
                                    viewModel.Client.AppendMessage(folder.Uri, Msg);
                                }
                            }

                            // The count and progress move forward for every item that converts,
                            // even when the date filter kept it out of the mailbox.
                            count++;
                            viewModel.ProgressValue++;
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderName + ", Message Subject: " + Msg.Subject + ", Message Index : " + count + ", Error : " + ex.Message);
                            }
                        }
                    }
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderName + ", Exported Successfully: " + count + ", Failed: " + failed);
                    }
                    // The bar is reset after each folder so the next folder starts from zero.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressValue = 0;
                    });
                    // Checked children are uploaded inside the folder just found or created.
                    if (Node.Nodes.Count > 0)
                    {
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            if (IsNodeChecked(childNode))
                            {
                                await ExportToOffice365(PST, childNode, folder, token);
                            }
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                    // Rethrown so cancellation stops the whole upload instead of being logged as a
                    // folder error.
                    throw;
                }
                catch (Exception ex)
                {
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + Node.Name + ", Error : " + ex.Message);
                    }
                }
            }
            else
            {
                // Children of an unchecked node go into the same parent, so the unchecked level
                // does not appear in the mailbox.
                if (Node.Nodes.Count > 0)
                {
                    foreach (TreeNode childNode in Node.Nodes)
                    {
                        await ExportToOffice365(PST, childNode, parentFolder, token);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uploads one top-level PST folder into the primary mailbox, mapping it to a built-in mailbox
    /// folder where one fits. Contacts, calendars and Birthdays are handed to dedicated methods.
    /// Other folders are found or created by name, and checked children continue through
    /// ExportToOffice365.
    /// </summary>
    private async Task ExportToOffice365Primary(PersonalStorage PST, TreeNode Node, ExchangeFolderInfo parentFolder, CancellationToken token)
    {
        var viewModel = DataContext as ExportProgressViewModel;
        if (viewModel != null)
        {
            ExchangeFolderInfo folder = new ExchangeFolderInfo();
            FolderInfo Folder = PST.GetFolderById(Node.EntryIdString);
            try
            {
                if (Node.IsChecked)
                {
                    int count = 0;
                    int failed = 0;
                    string folderName = Node.Name;
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ExportCompleted = "[ Creating Folder : " + folderName + " ]";

                    });
                    try
                    {
                        // The folder is fetched again by its own EntryId before its ContainerClass
                        // is inspected.
                        Folder = PST.GetFolderById(Folder.EntryId);
                        // Contact, appointment and Birthdays folders are uploaded by the
                        // synchronous helpers below. The return then ends this call, so their
                        // child nodes are not visited from here; the helpers walk PST subfolders
                        // themselves.
                        if (Folder.ContainerClass == "IPF.Contact")
                        {
                            ExportContacts(viewModel.Client, Folder, token);
                            return;
                        }
                        else if (Folder.ContainerClass == "IPF.Appointment")
                        {
                            ExportCalendar(viewModel.Client, Folder, token);
                            return;
                        }
                        else if (folderName.Contains("Birthdays"))
                        {
                            ExportBirthdays(viewModel.Client, Folder, token);
                            return;
                        }
                        else if (folderName == "Inbox")
                        {
                            if (parentFolder.Uri == viewModel.Client.MailboxInfo.RootUri)
                            {
                                folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.InboxUri);
                            }
                            else
                            {
                                if (!viewModel.Client.FolderExists(parentFolder.Uri, folderName, out folder))
                                {
                                    folder = viewModel.Client.CreateFolder(parentFolder.Uri, folderName);
                                }
                            }
                        }
                        else if (folderName == "Drafts")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.DraftsUri);
                        }
                        else if (folderName == "Outbox")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.OutboxUri);
                        }
                        else if (folderName == "Sent Items")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.SentItemsUri);
                        }
                        else if (folderName == "Junk E-mail")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.JunkeMailsUri);
                        }
                        else if (folderName == "Deleted Items")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.DeletedItemsUri);
                        }
                        else if (Folder.ContainerClass == "IPF.StickyNote")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.NotesUri);
                        }
                        else if (Folder.ContainerClass == "IPF.Task")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.TasksUri);
                        }
                        else if (Folder.ContainerClass == "IPF.Journal")
                        {
                            folder = viewModel.Client.GetFolderInfo(viewModel.Client.MailboxInfo.JournalUri);
                        }
                        else
                        {
                            // A parent without a Uri is treated as the mailbox root; in both
                            // branches an existing folder of the same name is reused instead of
                            // duplicated.
                            if (parentFolder.Uri == null)
                            {
                                if (viewModel.Client.FolderExists(viewModel.Client.MailboxInfo.RootUri, folderName))
                                {
                                    viewModel.Client.FolderExists(viewModel.Client.MailboxInfo.RootUri, folderName, out folder);
                                }
                                else
                                {
                                    folder = viewModel.Client.CreateFolder(viewModel.Client.MailboxInfo.RootUri, folderName);
                                }
                            }
                            else
                            {
                                if (viewModel.Client.FolderExists(parentFolder.Uri, folderName))
                                {
                                    viewModel.Client.FolderExists(parentFolder.Uri, folderName, out folder);
                                }
                                else
                                {
                                    folder = viewModel.Client.CreateFolder(parentFolder.Uri, folderName);
                                }
                            }

                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                    }
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Same cap rule: at most 20 while App.IsDemo is set, otherwise the
                        // folder's ContentCount.
                        viewModel.ProgressMaximum = (App.IsDemo && Folder.ContentCount > 20) ? 20 : Folder.ContentCount;
                        viewModel.ProgressValue = 0;
                        viewModel.CurrentFolderName = "[ Exporting Items Inside : " + folderName + " ]";
                    });
                    MailMessage Msg = new MailMessage();
                    foreach (MapiMessage message in Folder.EnumerateMapiMessages())
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.CurrentFolderName = "[ Exporting : " + folderName + " / " + message.Subject + " ]";
                        }, DispatcherPriority.Background);
                        if (App.IsDemo && count >= 20)
                        {
                            break;
                        }
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            // Every item is converted with TNEF encoding, with no per-class
                            // handling, because the special classes either returned earlier or
                            // were mapped to built-in folders.
                            Msg = message.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                            if (viewModel.IsDateFilterChecked)
                            {
                                // If either date bound is null, the comparison is false and the
                                // item is skipped.
                                if (((DateTimeOffset)Msg.Date.Date) >= viewModel.StartDate && ((DateTimeOffset)Msg.Date.Date) <= viewModel.EndDate)
                                {
                                    viewModel.Client.AppendMessage(folder.Uri, Msg);
                                }
                            }
                            else
                            {
                                viewModel.Client.AppendMessage(folder.Uri, Msg);
                            }


                            count++;
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.ProgressValue++;
                            });
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderName + ", Message Subject: " + Msg.Subject + ", Message Index : " + count + ", Error : " + ex.Message);
                            }
                        }
                    }
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderName + ", Exported Successfully: " + count + ", Failed: " + failed);
                    }
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressValue = 0;
                    });
                    // Below the top level, ExportToOffice365 is used, so only top-level folders
                    // are mapped to built-in mailbox folders.
                    if (Node.Nodes.Count > 0)
                    {
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            if (IsNodeChecked(childNode))
                            {
                                await ExportToOffice365(PST, childNode, folder, token);
                            }
                        }
                    }

                }
                else
                {
                    // An unchecked top-level node uploads its checked children into the parent it
                    // was given, which here is the mailbox root.
                    if (Node.Nodes.Count > 0)
                    {
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            if (IsNodeChecked(childNode))
                            {
                                await ExportToOffice365(PST, childNode, parentFolder, token);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + Node.Name + ", Error : " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Creates a mailbox contact for every item of a PST contact folder, then repeats this for each
    /// PST subfolder. Runs synchronously, and its progress updates are posted to the UI thread
    /// without waiting for them.
    /// </summary>
    private void ExportContacts(IEWSClient Client, FolderInfo folderInfo, CancellationToken token)
    {
        var viewModel = DataContext as ExportProgressViewModel;
        if (viewModel != null)
        {
            var folder = new ExchangeFolderInfo();

            try
            {
                int count = 0;
                int failed = 0;

                // InvokeAsync is not awaited here, so progress updates are queued and this method
                // keeps going without waiting for the UI.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressMaximum = (App.IsDemo && folderInfo.ContentCount > 20) ? 20 : folderInfo.ContentCount;
                    viewModel.ProgressValue = 0;
                    viewModel.ExportCompleted = "[ Exporting Items Inside : " + folderInfo.DisplayName + " ]";
                });


                MapiContact contact = new MapiContact();
                foreach (MapiMessage message in folderInfo.EnumerateMapiMessages())
                {

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = "[ Exporting : " + folderInfo.DisplayName + " / " + message.Subject + " ]";
                    });

                    if (App.IsDemo && count >= 20)
                    {
                        break;
                    }
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        contact = (MapiContact)message.ToMapiMessageItem();
                        // Each contact is created in the mailbox's contacts; subfolder structure
                        // is not mirrored, because every level goes to the same place.
                        Client.CreateContact(contact);
                        count++;
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ProgressValue++;
                        });
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            // The contact variable still holds the last contact that converted, so
                            // a failed cast logs the previous name.
                            w.WriteLine(DateTime.Now.ToString() + "::  Folder : Contacts, Contact Name: " + contact.NameInfo.DisplayName + ", Message Index : " + count + ", Error : " + ex.Message);
                        }
                    }
                }
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : Contacts, Exported Successfully: " + count + ", Failed: " + failed);
                }
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressValue = 0;
                });
                // Recursion here follows the PST's own subfolders, not the tree nodes, so all
                // subfolders are uploaded whether or not they were checked.
                if (folderInfo.HasSubFolders)
                {
                    foreach (FolderInfo childNode in folderInfo.EnumerateFolders())
                    {
                        ExportContacts(Client, childNode, token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderInfo.DisplayName + ", Error : " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Appends every item of a PST calendar folder to the mailbox calendar, then repeats this for
    /// each PST subfolder. Folders whose display name contains "Birthdays" are handed to
    /// ExportBirthdays instead.
    /// </summary>
    private void ExportCalendar(IEWSClient Client, FolderInfo folderInfo, CancellationToken token)
    {
        var viewModel = DataContext as ExportProgressViewModel;
        if (viewModel != null)
        {
            // This check also applies to subfolders during recursion, so a nested Birthdays folder
            // goes to its own destination.
            if (folderInfo.DisplayName.Contains("Birthdays"))
            {
                ExportBirthdays(Client, folderInfo, token);
                return;
            }
            try
            {
                int count = 0;
                int failed = 0;

                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressMaximum = (App.IsDemo && folderInfo.ContentCount > 20) ? 20 : folderInfo.ContentCount;
                    viewModel.ProgressValue = 0;
                    viewModel.ExportCompleted = "[ Exporting Items Inside : " + folderInfo.DisplayName + " ]";
                });

                MailMessage Msg = new MailMessage();

                foreach (MapiMessage message in folderInfo.EnumerateMapiMessages())
                {

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = "[ Exporting : " + folderInfo.DisplayName + " / " + message.Subject + " ]";
                    });
                    if (App.IsDemo && count >= 20)
                    {
                        break;
                    }
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        Msg = message.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                        // All calendar levels are appended to the single mailbox calendar folder,
                        // which flattens any subfolder structure.
                        Client.AppendMessage(Client.MailboxInfo.CalendarUri, Msg);
                        count++;
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ProgressValue++;
                        });

                    }
                    catch (Exception ex)
                    {
                        failed++;
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine(DateTime.Now.ToString() + ":: , Folder : Calendar, Message Subject: " + Msg.Subject + ", Message Index : " + count + ", Error : " + ex.Message);
                        }
                    }
                }
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : Calendar, Exported Successfully: " + count + ", Failed: " + failed);
                }
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressValue = 0;
                });
                if (folderInfo.HasSubFolders)
                {
                    foreach (FolderInfo childNode in folderInfo.EnumerateFolders())
                    {
                        ExportCalendar(Client, childNode, token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + folderInfo.DisplayName + ", Error : " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Uploads every item of a PST Birthdays folder into the mailbox calendar's subfolder named
    /// "Birthdays". Subfolders are not processed.
    /// </summary>
    private void ExportBirthdays(IEWSClient Client, FolderInfo folderInfo, CancellationToken token)
    {
        var viewModel = DataContext as ExportProgressViewModel;
        if (viewModel != null)
        {
            try
            {
                int count = 0;
                int failed = 0;
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressMaximum = (App.IsDemo && folderInfo.ContentCount > 20) ? 20 : folderInfo.ContentCount;
                    viewModel.ProgressValue = 0;
                    viewModel.ExportCompleted = "[ Exporting Items Inside : " + folderInfo.DisplayName + " ]";
                });

                MapiCalendar mapiCalendar = new MapiCalendar();

                foreach (MapiMessage message in folderInfo.EnumerateMapiMessages())
                {

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = "[ Exporting : " + folderInfo.DisplayName + " / " + message.Subject + " ]";
                    });
                    if (App.IsDemo && count >= 20)
                    {
                        break;
                    }
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        ExchangeFolderInfo Birthdays = new ExchangeFolderInfo();
                        // The calendar's subfolders are listed again for every item. If several
                        // are named "Birthdays", the last one listed is used.
                        foreach (ExchangeFolderInfo subfolder in Client.ListSubFolders(Client.MailboxInfo.CalendarUri))
                        {
                            if (subfolder.DisplayName == "Birthdays")
                            {
                                Birthdays = subfolder;
                            }
                        }
                        var mailMessage = message.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                        // If no subfolder matched, Birthdays is still the empty ExchangeFolderInfo
                        // created above, and the append for this item goes into the catch.
                        Client.AppendMessage(Birthdays.Uri, mailMessage);

                        count++;
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ProgressValue++;
                        });

                    }
                    catch (Exception ex)
                    {
                        failed++;
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            // The log prints the subject of mapiCalendar, which is never assigned
                            // after it is created, rather than the failing message's subject.
                            w.WriteLine(DateTime.Now.ToString() + ":: , Folder : Birthdays, Message Subject: " + mapiCalendar.Subject + ", Message Index : " + count + ", Error : " + ex.Message);
                        }
                    }
                }
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : Birthdays, Exported Successfully: " + count + ", Failed: " + failed);
                }
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressValue = 0;
                });
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : Birthdays, Error : " + ex.Message);
                }
            }
        }
    }



    public async Task ExportToMbox(string nordeLixdir, ExportProgressViewModel viewModel, CancellationToken token)
    {

        foreach (TreeNode node in viewModel.Nodes)
        {
            if (IsNodeChecked(node))
            {
                // Root folder for this PST export
                string folderPath = Path.Combine(nordeLixdir, Path.GetFileNameWithoutExtension(node.File) + "_MBOX_Export");
                // The export directory is created even if every folder turns out to be empty or
                // filtered out.
                Directory.CreateDirectory(folderPath);

                using (FileStream srcStream = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (PersonalStorage srcPST = PersonalStorage.FromStream(srcStream))
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ExportCompleted = "Processing: " + Path.GetFileName(node.File);

                    }, DispatcherPriority.Background);
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
                    }
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
                    }

                    try
                    {
                        // Any format other than "SeparateMBOX" that reaches this method, in
                        // practice "SingleMBOX", takes the single-file branch.
                        if (viewModel.ExportFormat == "SeparateMBOX")
                        {
                            foreach (TreeNode t in node.Nodes)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    token.ThrowIfCancellationRequested();
                                }
                                if (IsNodeChecked(t))
                                {
                                    await ExportFolderToMbox(t, srcPST, folderPath, viewModel, token);
                                }
                            }
                        }
                        else
                        {
                            string mboxFilePath = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(node.File) + ".mbox");
                            // One writer stays open across all folders of this source file, and it
                            // is disposed only after the last folder has been appended.
                            using (MboxrdStorageWriter writer = new MboxrdStorageWriter(mboxFilePath, false))
                            {
                                foreach (TreeNode t in node.Nodes)
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }
                                    if (IsNodeChecked(t))
                                    {
                                        await AppendFolderToSingleMbox(t, srcPST, writer, viewModel, token);
                                    }
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrows only if this token was cancelled; otherwise the exception is
                        // swallowed and the next source file is processed.
                        token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            // Errors are logged per source file, and the remaining files are still
                            // exported.
                            w.WriteLine(DateTime.Now.ToString() + "::  File : " + node.File + ", Error : " + ex.Message);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes one folder to its own .mbox file in parentFolder, then puts checked children into a
    /// &lt;name&gt;.sbd directory next to it and recurses. A folder that is not itself checked
    /// produces no .mbox, but its .sbd directory is still created when any child is checked.
    /// </summary>
    public async Task ExportFolderToMbox(TreeNode node, PersonalStorage srcPST, string parentFolder, ExportProgressViewModel viewModel, CancellationToken token)
    {
        await Task.Run(async () =>
        {
            if (node.IsChecked)
            {
                FolderInfo srcFolder = srcPST.GetFolderById(node.EntryIdString);

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressValue = 0;
                    viewModel.ProgressMaximum = (App.IsDemo && srcFolder.ContentCount >= 20) ? 20 : srcFolder.ContentCount;
                }, DispatcherPriority.Background);

                // Path to the MBOX file for this folder
                string mboxFilePath = Path.Combine(parentFolder, ToFolderPathPart(srcFolder.DisplayName) + ".mbox");

                int msgCount = 0;
                int skipped = 0;
                int failed = 0;

                using (MboxrdStorageWriter writer = new MboxrdStorageWriter(mboxFilePath, false))
                {
                    foreach (MapiMessage msg in srcFolder.EnumerateMapiMessages())
                    {
                        // The cap counts written messages, so date-filtered messages do not use up
                        // the 20 allowed when App.IsDemo is set.
                        if (App.IsDemo && msgCount >= 20)
                        {
                            break;
                        }
                        try
                        {
                            token.ThrowIfCancellationRequested();
                            bool append = true;
                            // With the filter on, a missing bound excludes every message. Both
                            // ends compare calendar days and are inclusive.
                            if (viewModel.IsDateFilterChecked)
                            {
                                append = viewModel.StartDate != null &&
                                         viewModel.EndDate != null &&
                                         msg.DeliveryTime.Date >= viewModel.StartDate.Value.Date &&
                                         msg.DeliveryTime.Date <= viewModel.EndDate.Value.Date;
                            }
                            if (append)
                            {
                                await Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.CurrentFolderName = srcFolder.DisplayName + "/" + msg.Subject;
                                }, DispatcherPriority.Background);
                                // Messages are converted without TNEF so the MBOX gets plain MIME
                                // messages.
                                writer.WriteMessage(msg.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = false }));
                                msgCount++;
                                await Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.ProgressValue++;
                                }, DispatcherPriority.Background);
                            }
                            else
                            {
                                skipped++;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation goes up only when this token is cancelled; other
                            // OperationCanceledExceptions are absorbed, and the loop continues.
                            token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
                            }
                        }
                    }
                }

                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + srcFolder.DisplayName + ", Items: Exported Successfuly = " + msgCount + ", Skipped = " + skipped + ", Failed = " + failed);
                }
            }



            // The .sbd directory is created only if at least one child is checked or has a checked
            // descendant.
            if (node.Nodes.Any(IsNodeChecked))
            {
                // Export any subfolders
                string sourceDirectory = Path.Combine(parentFolder, ToFolderPathPart(node.Name) + ".sbd");
                Directory.CreateDirectory(sourceDirectory);

                foreach (TreeNode childNode in node.Nodes)
                {
                    // sourceDirectory already includes parentFolder; with an absolute
                    // parentFolder, Path.Combine returns sourceDirectory unchanged.
                    await ExportFolderToMbox(childNode, srcPST, Path.Combine(parentFolder, sourceDirectory), viewModel, token);
                }
            }
        });

    }

    /// <summary>
    /// Appends one folder's messages to an already open MBOX writer and then recurses into checked
    /// children with the same writer. As a result, every folder of a source file ends up in one
    /// .mbox, in tree order.
    /// </summary>
    public async Task AppendFolderToSingleMbox(TreeNode node, PersonalStorage srcPST, MboxrdStorageWriter writer, ExportProgressViewModel viewModel, CancellationToken token)
    {
        await Task.Run(async () =>
        {
            if (node.IsChecked)
            {
                FolderInfo srcFolder = srcPST.GetFolderById(node.EntryIdString);

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ProgressValue = 0;
                    viewModel.ProgressMaximum = (App.IsDemo && srcFolder.ContentCount >= 20) ? 20 : srcFolder.ContentCount;
                }, DispatcherPriority.Background);

                int msgCount = 0;
                int skipped = 0;
                int failed = 0;

                foreach (MapiMessage msg in srcFolder.EnumerateMapiMessages())
                {
                    // The status label is updated before the cap check, so it may briefly show a
                    // message that is never written.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.CurrentFolderName = srcFolder.DisplayName + "/" + msg.Subject;
                    }, DispatcherPriority.Background);
                    if (App.IsDemo && msgCount >= 20)
                    {
                        break;
                    }
                    try
                    {
                        token.ThrowIfCancellationRequested();
                        bool append = true;
                        if (viewModel.IsDateFilterChecked)
                        {
                            // Same inclusive day-range rule as ExportFolderToMbox; with the filter
                            // on and a bound missing, nothing is written.
                            append = viewModel.StartDate != null &&
                                     viewModel.EndDate != null &&
                                     msg.DeliveryTime.Date >= viewModel.StartDate.Value.Date &&
                                     msg.DeliveryTime.Date <= viewModel.EndDate.Value.Date;
                        }
                        if (append)
                        {
                            writer.WriteMessage(msg.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = false }));
                            msgCount++;
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.ProgressValue++;
                            }, DispatcherPriority.Background);
                        }
                        else
                        {
                            skipped++;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        using (StreamWriter w = new StreamWriter(LogFilePath, true))
                        {
                            w.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
                        }
                    }
                }

                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : " + srcFolder.DisplayName + ", Items: Exported Successfuly = " + msgCount + ", Skipped = " + skipped + ", Failed = " + failed);
                }
            }

            // Export any subfolders
            foreach (TreeNode childNode in node.Nodes)
            {
                if (IsNodeChecked(childNode))
                {
                    await AppendFolderToSingleMbox(childNode, srcPST, writer, viewModel, token);
                }
            }
        });
    }

    /// <summary>
    /// Returns a path that does not exist yet by adding or raising a "(n)" suffix. For example, if
    /// "Report.eml" exists, it tries "Report (1).eml", then "Report (2).eml". When ext is empty,
    /// the extension comes from the file path itself.
    /// </summary>
    private string AppendFileNumberIfExists(string file, string ext = "")
    {
        if (File.Exists(file))
        {
            var dir = Path.GetDirectoryName(file);
            var name = Path.GetFileNameWithoutExtension(file);
            var extn = String.IsNullOrEmpty(ext) ? Path.GetExtension(file) : ext;
            int i = 0;
            // Matches a trailing number in parentheses on the bare file name, for example the
            // "(3)" in "Report (3)".
            Regex r = new Regex(@"\(([0-9]+)\)$");
            var m = r.Match(name);
            string sep = " ";
            if (m.Success)
            {
                sep = String.Empty;
                // For "Report (3)", the "(3)" is removed and counting starts at 3. No separator is
                // added because the space before it remains, so the next candidate is "Report
                // (4)".
                var fileNumber = m.Groups[1].Captures[0].Value; name = name.Replace("(" + fileNumber + ")", "");
                i = int.Parse(fileNumber);
            }
            // The loop runs at least once, so the returned path always carries a number whenever
            // the original existed.
            do
            {
                i++;
                var newFile = $"{name}{sep}({i}){extn}";
                file = Path.Combine(dir, newFile);
            } while (File.Exists(file));
        }
        return file;
    }
    /// <summary>
    /// True when the node or any node below it is checked; the export methods use it to decide
    /// whether to enter a branch, and they check IsChecked itself to decide whether to write that
    /// folder's own items.
    /// </summary>
    public bool IsNodeChecked(TreeNode treeNode)
    {
        return treeNode.IsChecked || treeNode.Nodes.Any(IsNodeChecked);
    }

    #endregion

    /// <summary>
    /// Cancels through the same token source as the close button; the running export stops at its
    /// next cancellation check.
    /// </summary>
    private void AbortBtn_Click(object sender, RoutedEventArgs e)
    {
        cts.Cancel();
    }
    /// <summary>
    /// Exports the messages in viewModel.Messages instead of walking the tree. It can write one
    /// MBOX, one PST, or individual files under "Search Result", then logs the outcome and closes
    /// the window.
    /// </summary>
    private async Task ExportSelectedDataAsync(ExportProgressViewModel viewModel)
    {
        try
        {
            cts = new CancellationTokenSource();
            // Save selected Emails on that particular destination path.......
            string NordeLixDir = Path.Combine(viewModel.DestinationPath, "NordeLix");  //---For Log File
            Directory.CreateDirectory(NordeLixDir);
            LogFilePath = NordeLixDir + "/logs (" + DateTime.Now.ToLongTimeString().Replace(":", "").Replace("/", "") + " ).log";
            viewModel.IsRunning = true;
            // Only "SingleMBOX" and "pst" have dedicated writers; every other format goes to
            // ExportEmails, which writes one file per message.
            if (viewModel.ExportFormat == "SingleMBOX")
            {
                await ExportSelectedMsgToMbox(NordeLixDir, viewModel, cts.Token);
            }
            else if (viewModel.ExportFormat == "pst")
            {
                await ExportSelectedMsgToPst(NordeLixDir, viewModel, cts.Token);
            }
            else
            {
                await ExportEmails(NordeLixDir, viewModel, cts.Token);
            }
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Export Completed! ]");
            }
            Result = DialogResult.Ok;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is logged and marked as DialogResult.Error, the same as in the tree
            // export.
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Cancelled By User! ]");
            }
            Result = DialogResult.Error;
        }
        catch (Exception ex)
        {
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                // Unlike ExportDataAsync, a general failure is also written to the log before its
                // message is stored in Error.
                w.WriteLine(DateTime.Now.ToString() + "::  File : " + "" + ", Error : " + ex.Message);
            }
            Error = ex.Message;
        }
        viewModel.IsRunning = false;
        Close();
    }
    /// <summary>
    /// Saves each selected message as its own file in NordeLix/Search Result through ExportMessage.
    /// Failures are counted and logged without stopping the loop.
    /// </summary>
    public async Task ExportEmails(string nordeLixdir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        int msgCount = 0;
        int failed = 0;
        string exportFolder = Path.Combine(nordeLixdir, "Search Result");
        Directory.CreateDirectory(exportFolder);

        await Task.Run(async () =>
        {
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export into:Search Result ...]");
            }

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The maximum is cleared before being set to Messages.Count, so the bar restarts
                // even when the count has not changed.
                viewModel.ProgressMaximum = 0;
                viewModel.ProgressValue = 0;
                viewModel.ProgressMaximum = viewModel.Messages.Count;
            }, DispatcherPriority.Background);

            foreach (var msg in viewModel.Messages)
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    // ExportMessage uses the chosen format and naming convention, and duplicate
                    // names get a "(n)" suffix.
                    await ExportMessage(msg, exportFolder, viewModel.ExportFormat, viewModel.NamingConvention, token);
                    msgCount++;
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Label and progress are only updated after a successful save, so failed
                        // messages leave the bar short of its maximum.
                        viewModel.CurrentFolderName = "Search Result/" + msg.Subject;
                        viewModel.ProgressValue++;
                    }, DispatcherPriority.Background);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so cancellation stops the loop instead of being counted as a
                    // failure.
                    throw; // Let the caller handle cancellation
                }
                catch (Exception ex)
                {
                    failed++;
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  File : , Error : " + ex.Message);
                    }
                }
            }
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + "::  Folder : Search Result, Items: Exported Successfuly = " + msgCount + ", Failed = " + failed);
            }

        });
    }

    /// <summary>
    /// Builds a file name from the message using the chosen naming convention, then saves the
    /// message in the requested format. The lowercased format string is also used as the file
    /// extension.
    /// </summary>
    private async Task ExportMessage(MapiMessage message, string folderPath, string exportFormat, string namingConvention, CancellationToken token)
    {
        // Lowercasing makes format matching case-insensitive; for example "EML" becomes "eml",
        // which is both the extension and the default branch below.
        var format = exportFormat.ToLowerInvariant();

        // Blank subjects become empty here, rather than "(no subject)" as SanitizeFileName would
        // return, and are then replaced on the next line.
        var subject = SanitizeNamePart(message.Subject, 100);
        if (string.IsNullOrWhiteSpace(subject))
            subject = "(no subject)";

        var sender = SanitizeNamePart(message.SenderEmailAddress, 80);
        // A message with no delivery time is named with the current time instead of the minimum
        // date.
        var date = message.DeliveryTime != DateTime.MinValue ? message.DeliveryTime : DateTime.Now;

        // Both date parts are 12 characters including the parentheses, in day-month-year or
        // year-month-day order.
        var dateDDMMYYYY = $"({date:dd-MM-yyyy})";
        var dateYYYYMMDD = $"({date:yyyy-MM-dd})";
        string fileName;
        // Convention names must match exactly; any unrecognised value, including null, falls to
        // the default case and uses the subject.
        switch (namingConvention)
        {
            case "Subject":
                fileName = subject;
                break;
            case "Subject+Date(YYYY-MM-DD)":
                fileName = JoinNameParts(subject, dateYYYYMMDD);
                break;
            case "Subject+Date(DD-MM-YYYY)":
                fileName = JoinNameParts(subject, dateDDMMYYYY);
                break;
            case "Date(YYYY-MM-DD)+Subject":
                fileName = JoinNameParts(dateYYYYMMDD, subject);
                break;
            case "Date(DD-MM-YYYY)+Subject":
                fileName = JoinNameParts(dateDDMMYYYY, subject);
                break;
            case "From+Subject+Date(DD-MM-YYYY)":
                // An empty sender still gives "[]", which JoinNameParts keeps because it is not
                // whitespace.
                fileName = JoinNameParts("[" + sender + "]", subject, dateDDMMYYYY);
                break;
            case "From+Subject+Date(YYYY-MM-DD)":
                fileName = JoinNameParts("[" + sender + "]", subject, dateYYYYMMDD);
                break;
            case "Date(DD-MM-YYYY)+From+Subject":
                fileName = JoinNameParts(dateDDMMYYYY, "[" + sender + "]", subject);
                break;
            case "Date(YYYY-MM-DD)+From+Subject":
                fileName = JoinNameParts(dateYYYYMMDD, "[" + sender + "]", subject);
                break;
            // "N" format gives 32 hex digits with no hyphens, so every file gets a distinct name.
            case "Unique Id":
                Guid guid = Guid.NewGuid();
                fileName = guid.ToString("N");
                break;
            default:
                fileName = string.IsNullOrWhiteSpace(subject) ? Guid.NewGuid().ToString("N") : subject;
                break;
        }
        // The joined name is cleaned again and cut to 180 characters. A 100-character subject, a
        // full 82-character bracketed sender, a 12-character date and two spaces add up to 196, so
        // the last 16 characters are dropped.
        fileName = SanitizeNamePart(fileName, 180);

        if (string.IsNullOrWhiteSpace(fileName))
        {
            Guid guid = Guid.NewGuid();
            fileName = guid.ToString("N");
        }



        // For example, a subject of "Budget" with format "msg" gives "<folderPath>/Budget.msg"
        // before any number suffix is added.
        var outputPath = Path.Combine(folderPath, $"{fileName}." + format);

        switch (format)
        {
            case "pdf":
                // The number suffix is applied before the stream opens, so FileMode.Create never
                // overwrites an earlier message with the same name.
                string path = AppendFileNumberIfExists(outputPath);
                await using (FileStream pdfFs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // The PDF helper is given the open stream, the final path and the token, and
                    // the stream is flushed and closed only after it returns.
                    await PdfHelper.SaveAsPdfAsync(message, pdfFs, path, token);
                    await pdfFs.FlushAsync(token);
                }
                break;
            case "msg":
                message.Save(AppendFileNumberIfExists(outputPath), SaveOptions.DefaultMsg);
                break;
            case "emlx":
                message.Save(AppendFileNumberIfExists(outputPath), SaveOptions.DefaultEmlx);
                break;
            case "html":
                // The HTML output includes the header block with complete sender and To, Cc and
                // Bcc addresses, and renders calendar events; resources are written in linked
                // mode.
                var htmlOptions = new HtmlSaveOptions
                {
                    ResourceRenderingMode = ResourceRenderingMode.LinkedResource,
                    HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress | HtmlFormatOptions.WriteCompleteToEmailAddress
                              | HtmlFormatOptions.WriteCompleteCcEmailAddress | HtmlFormatOptions.WriteCompleteBccEmailAddress | HtmlFormatOptions.RenderCalendarEvent
                };
                message.Save(AppendFileNumberIfExists(outputPath), htmlOptions);
                break;
            case "mhtml":
                // The MHTML output includes the header and complete addresses in an Outlook-like
                // layout, keeps the original date, and saves attachments.
                var mhtOptions = new MhtSaveOptions
                {
                    MhtFormatOptions = MhtFormatOptions.WriteHeader | MhtFormatOptions.WriteCompleteEmailAddress | MhtFormatOptions.WriteCompleteToEmailAddress
                              | MhtFormatOptions.WriteCompleteCcEmailAddress | MhtFormatOptions.WriteCompleteBccEmailAddress | MhtFormatOptions.DisplayAsOutlook,
                    PreserveOriginalDate = true,
                    SaveAttachments = true
                };
                message.Save(AppendFileNumberIfExists(outputPath), mhtOptions);
                break;
            case "rtf":
                // Only the RTF body text is written; headers and attachments are not included in
                // this format.
                await File.WriteAllTextAsync(AppendFileNumberIfExists(outputPath), message.BodyRtf);
                break;
            default:
                // Any other format, including "eml", is saved as EML, but the extension is still
                // the format string, so an unknown format gives an EML file with that extension.
                message.Save(AppendFileNumberIfExists(outputPath), SaveOptions.DefaultEml);
                break;
        }
    }

    /// <summary>
    /// Replaces every character the platform forbids in file names with an underscore and cuts the
    /// result to maxLength. For example, "Q1/Q2 plan" becomes "Q1_Q2 plan". A null or whitespace
    /// input returns "(no subject)".
    /// </summary>
    public static string SanitizeFileName(string subject, int maxLength = 100)
    {
        if (string.IsNullOrWhiteSpace(subject)) return "(no subject)";

        var badChars = Path.GetInvalidFileNameChars();
        string cleaned = new string(subject.Select(c => badChars.Contains(c) ? '_' : c).ToArray());
        // Truncation keeps the first maxLength characters; for the default of 100, a 140-character
        // subject loses its last 40.
        return cleaned.Length > maxLength ? cleaned.Substring(0, maxLength) : cleaned;
    }

    /// <summary>
    /// Same cleaning as SanitizeFileName, but blank input gives an empty string instead of "(no
    /// subject)", so an empty sender or date part can be dropped when the parts are joined.
    /// </summary>
    internal static string SanitizeNamePart(string value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;

        string cleaned = SanitizeFileName(value, maxLength);
        // Truncation can leave only whitespace; for example "   x" cut to 2 characters is two
        // spaces, which gives an empty string here.
        if (!string.IsNullOrWhiteSpace(cleaned)) return cleaned;
        return string.Empty;
    }

    /// <summary>
    /// Joins the non-blank parts with single spaces; for example ("(date)", "", "Budget") gives
    /// "(date) Budget".
    /// </summary>
    internal static string JoinNameParts(params string[] parts)
    {
        return string.Join(' ', parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }

    /// <summary>
    /// Turns a folder name into one usable path segment. Invalid characters become underscores with
    /// no length limit, and a name made only of dots, such as "." or "..", becomes all underscores
    /// so it cannot point at the current or parent directory.
    /// </summary>
    private static string ToFolderPathPart(string name)
    {
        // Null becomes an empty string, but a whitespace-only name is returned as it is, so
        // Path.Combine then adds a whitespace directory name.
        if (string.IsNullOrWhiteSpace(name)) return name ?? string.Empty;
        string cleaned = SanitizeFileName(name, name.Length);
        return cleaned.Trim('.').Length == 0 ? cleaned.Replace('.', '_') : cleaned;
    }

    /// <summary>
    /// Export selected emails to PST file
    /// </summary>
    private async Task ExportSelectedMsgToPst(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        // Copies the selected messages into a new Unicode PST named "Search
        // Result_<timestamp>.pst" in the NordeLix folder, all in one "Search Result" folder. The
        // whole write runs on a thread-pool task.
        int msgCount = 0;
        int failed = 0;
        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export into " + viewModel.ExportFormat.ToUpper() + " ... ]");
        }

        string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss");
        string exportFilePath = Path.Combine(NordeLixDir, "Search Result_" + timestamp + ".pst");

        await Task.Run(async () =>
        {
            using (FileStream dstStream = new FileStream(exportFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (PersonalStorage dstPST = PersonalStorage.Create(dstStream, FileFormatVersion.Unicode))
            {
                try
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.ProgressMaximum = 0;
                        viewModel.ProgressValue = 0;
                        viewModel.ProgressMaximum = viewModel.Messages.Count;
                    }, DispatcherPriority.Background);

                    // The selected messages may come from different source folders, but they all
                    // go into this one folder.
                    FolderInfo folderInfo = dstPST.RootFolder.AddSubFolder("Search Result");

                    foreach (var msg in viewModel.Messages)
                    {
                        // Cancellation is checked before each message, and this throw is caught by
                        // the outer handler below.
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            folderInfo.AddMessage(msg);
                            msgCount++;
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  File : , Error : " + ex.Message);
                            }
                        }

                        // Progress advances for every message, whether or not AddMessage
                        // succeeded, so the bar always reaches Messages.Count.
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.CurrentFolderName = folderInfo.DisplayName + "/" + msg.Subject;
                            viewModel.ProgressValue++;
                        }, DispatcherPriority.Background);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrows only when this token was cancelled, in which case the summary line
                    // below is not written.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    failed++;
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "::  File : , Error : " + ex.Message);
                    }
                }

                using (StreamWriter w = new StreamWriter(LogFilePath, true))
                {
                    // Unless cancellation propagated, the summary is written while the PST is
                    // still open, after the last message has been added.
                    w.WriteLine(DateTime.Now.ToString() + "::  Folder : Search Result" + ", " + "Items: Exported Successfuly = " + msgCount + ", Failed = " + failed);
                }
            }
        });
    }


    /// <summary>
    /// Export selected emails to MBOX file
    /// </summary>
    public async Task ExportSelectedMsgToMbox(string nordeLixdir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        // Writes the selected messages into one MBOX file, "Search Result_<timestamp>.mbox", in
        // the NordeLix folder, converting each without TNEF. Counts and errors are logged the same
        // way as for the PST variant.
        int msgCount = 0;
        int failed = 0;

        string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss");
        string mboxFilePath = Path.Combine(nordeLixdir, "Search Result_" + timestamp + ".mbox");

        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export into:Search Result ...]");
        }

        try
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                viewModel.ProgressMaximum = 0;
                viewModel.ProgressValue = 0;
                viewModel.ProgressMaximum = viewModel.Messages.Count;
            }, DispatcherPriority.Background);

            // The writer is created on the calling thread, used inside the task below, and
            // disposed only after that task has finished.
            using (MboxrdStorageWriter writer = new MboxrdStorageWriter(mboxFilePath, false))
            {
                await Task.Run(async () =>
                {
                    foreach (var msg in viewModel.Messages)
                    {
                        // This throw leaves the Task.Run; the outer catch rethrows it only if this
                        // token was cancelled.
                        token.ThrowIfCancellationRequested();

                        try
                        {
                            writer.WriteMessage(msg.ToMailMessage(new MailConversionOptions { ConvertAsTnef = false }));
                            msgCount++;
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            using (StreamWriter w = new StreamWriter(LogFilePath, true))
                            {
                                w.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
                            }
                        }

                        // Progress advances after each message whatever the outcome, so failed
                        // messages still move the bar.
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.CurrentFolderName = "Search Result/" + msg.Subject;
                            viewModel.ProgressValue++;
                        }, DispatcherPriority.Background);
                    }
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Rethrows only if this token was cancelled; a cancelled run skips the summary line
            // below.
            token.ThrowIfCancellationRequested();
        }
        catch (Exception ex)
        {
            // Errors outside the per-message loop, such as failing to create the MBOX file, are
            // added to the failure count and logged.
            failed++;
            using (StreamWriter w = new StreamWriter(LogFilePath, true))
            {
                w.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
            }
        }

        using (StreamWriter w = new StreamWriter(LogFilePath, true))
        {
            w.WriteLine(DateTime.Now.ToString() + "::  Folder : Search Result" + ", " + "Items: Exported Successfuly = " + msgCount + ", Failed = " + failed);
        }
    }


}
