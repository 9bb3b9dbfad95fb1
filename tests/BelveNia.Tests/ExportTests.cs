/*
 * Runs the export pipeline end to end on the headless Avalonia platform. SampleTreeAsync builds
 * the Export window's tree of the sample OST and checks chosen top folders. ExportAsync opens a
 * ProgressWindow over an ExportProgressViewModel and waits for its Closed event, so each test
 * asserts only after the export has closed the window, whether it finished or stopped. Exports go
 * either to EML files in a temporary directory or, with the "LiveServer" target and an EWS client,
 * to a mailbox directory named by an environment variable. Each test sets App.IsDemo and that
 * variable itself because both are process-wide; TestApp turns off parallel runs.
 */
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using BelveNia.Helpers.Enums;
using BelveNia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class ExportTests
{
    // The Export window's tree of the sample with the named top folders checked.
    static async Task<ExportWindowViewModel> SampleTreeAsync(params string[] folders)
    {
        var viewModel = new ExportWindowViewModel(new ObservableCollection<string>());
        await viewModel.CreateTreeAsync(TestApp.SampleOst);
        // Nodes[0] is the sample file's node, so only its direct children are matched by name. A
        // nested name such as Projects would check nothing here, and an unknown name checks
        // nothing at all.
        foreach (var node in viewModel.Nodes[0].Nodes.Where(n => folders.Contains(n.Name)))
            node.IsChecked = true;
        return viewModel;
    }

    // Shows the progress window as ExportWindow does and waits until it closes itself; whileRunning acts once it is shown.
    static async Task<ProgressWindow> ExportAsync(ExportProgressViewModel progressViewModel, Action<ProgressWindow>? whileRunning = null)
    {
        var window = new ProgressWindow { DataContext = progressViewModel };
        // The completion source and handler are set up before Show so a close that comes right
        // after the window opens is not missed; TrySetResult also tolerates a second Closed.
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        // Runs right after Show returns and before the wait, which lets the abort test click a
        // button while the window is open.
        whileRunning?.Invoke(window);
        // Returns only once the window has closed itself; a run that never closes would leave the
        // test waiting.
        await closed.Task;
        return window;
    }

    [AvaloniaFact]
    public async Task Inbox_exported_as_eml_gives_its_files_under_NordeLix()
    {
        App.IsDemo = true;
        var tree = await SampleTreeAsync("Inbox");
        var destination = Directory.CreateTempSubdirectory().FullName;

        var window = await ExportAsync(new ExportProgressViewModel(tree.Nodes, "eml", destination, false, null, null, tree.SelectedConvention));

        Assert.Equal(DialogResult.Ok, window.Result);
        // Output nests as NordeLix, then the source file name without its extension (Sample), then
        // the folder path.
        var inbox = Path.Combine(destination, "NordeLix", "Sample", "Inbox");
        // GetFiles without a search option counts only the Inbox's own files, so the 20 excludes
        // the Projects subfolder's messages.
        Assert.Equal(20, Directory.GetFiles(inbox, "*.eml").Length);
        // Checking Inbox alone also exports its subfolder, and each message file is named after
        // its subject.
        Assert.True(File.Exists(Path.Combine(inbox, "Projects", "Project Atlas: status week 47.eml")));
        // Exactly one log is written, beside the exported tree rather than inside it.
        Assert.Single(Directory.GetFiles(Path.Combine(destination, "NordeLix"), "*.log"));
    }

    [AvaloniaFact]
    public async Task Checked_folders_exported_to_the_stand_in_mailbox()
    {
        App.IsDemo = true;
        var mailbox = Directory.CreateTempSubdirectory().FullName;
        // Set before the export starts, so the mailbox writes land in this test's temporary
        // directory.
        Environment.SetEnvironmentVariable("EWS_STANDIN_MAILBOX", mailbox);
        var tree = await SampleTreeAsync("Inbox", "Contacts", "Calendar");
        // The client ExchangeLoginWindow gets through ConnectionManager, whose sign-in call is not made here (no network).
        var client = EWSClient.GetEWSClient("https://outlook.office365.com/EWS/Exchange.asmx", new OAuthNetworkCredential("alex.morgan@belvenia.example", null));

        // With "LiveServer" the destination path is empty and the client comes through the
        // initializer. An empty ArchiveName puts each checked folder straight under root, e.g.
        // root/Inbox.
        var window = await ExportAsync(new ExportProgressViewModel(tree.Nodes, "LiveServer", "", false, null, null, tree.SelectedConvention)
        {
            IsPrimaryChecked = true,
            ArchiveName = "",
            Client = client
        });

        Assert.Equal(DialogResult.Ok, window.Result);
        Assert.Equal(20, Directory.GetFiles(Path.Combine(mailbox, "root", "Inbox"), "*.eml").Length);
        Assert.Equal(2, Directory.GetFiles(Path.Combine(mailbox, "root", "Inbox", "Projects"), "*.eml").Length);
        // Contacts go to the primary mailbox as .vcf files, while calendar items arrive as .eml.
        Assert.Equal(3, Directory.GetFiles(Path.Combine(mailbox, "root", "Contacts"), "*.vcf").Length);
        Assert.Equal(7, Directory.GetFiles(Path.Combine(mailbox, "root", "Calendar"), "*.eml").Length);

        // Into a named folder, contacts and appointments go up as mails made from their vCard and MSG forms.
        window = await ExportAsync(new ExportProgressViewModel(tree.Nodes, "LiveServer", "", false, null, null, tree.SelectedConvention)
        {
            IsPrimaryChecked = true,
            ArchiveName = "Old mail",
            Client = client
        });

        Assert.Equal(DialogResult.Ok, window.Result);
        // A non-empty ArchiveName adds two levels: root/Old mail/Sample, the archive name and then
        // the source file name.
        var named = Path.Combine(mailbox, "root", "Old mail", "Sample");
        Assert.True(File.Exists(Path.Combine(named, "Contacts", "Dana Reyes.eml")));
        Assert.Equal(3, Directory.GetFiles(Path.Combine(named, "Contacts"), "*.eml").Length);
        Assert.Equal(7, Directory.GetFiles(Path.Combine(named, "Calendar"), "*.eml").Length);
    }

    [AvaloniaFact]
    public async Task Abort_stops_the_export_to_the_stand_in_mailbox()
    {
        App.IsDemo = true;
        var mailbox = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("EWS_STANDIN_MAILBOX", mailbox);
        var tree = await SampleTreeAsync("Inbox");
        var client = EWSClient.GetEWSClient("https://outlook.office365.com/EWS/Exchange.asmx", new OAuthNetworkCredential("alex.morgan@belvenia.example", null));

        // Finds the single button whose content is "Abort" and raises its Click as soon as the
        // window is shown.
        var window = await ExportAsync(new ExportProgressViewModel(tree.Nodes, "LiveServer", "", false, null, null, tree.SelectedConvention)
        {
            IsPrimaryChecked = true,
            ArchiveName = "",
            Client = client
        }, running => running.GetLogicalDescendants().OfType<Button>().Single(b => b.Content is "Abort").RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));

        // An aborted run ends with Error rather than Ok.
        Assert.Equal(DialogResult.Error, window.Result);
        // Directory.GetFiles throws on a missing directory, so this also requires root/Inbox to
        // have been created before the abort left it empty.
        Assert.Empty(Directory.GetFiles(Path.Combine(mailbox, "root", "Inbox"), "*.eml"));
    }
}
