/*
 * Tests search through the UI. SearchMailViewModel runs over the tree from
 * TestApp.CheckedInboxAsync, and its SearchCommand fills FilteredMessages and the ItemsCount text.
 * A SearchMailWindow's default button starts searches, and their failures appear as MessageBox
 * windows owned by that window. A MessagePreviewWindow renders a MessageInfo built from a sample
 * message.
 */
using Aspose.Email.Storage.Pst;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using BelveNia.ViewModels;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using MessageInfo = BelveNia.Models.MessageInfo;

namespace BelveNia.Tests;

public class SearchTests
{
    [AvaloniaFact]
    public async Task Search_from_two_senders_over_checked_inbox_finds_both()
    {
        var vm = new SearchMailViewModel(await TestApp.CheckedInboxAsync());
        // Two senders separated by a semicolon; a message from either one matches.
        vm.From = "dana.reyes@contoso.example; marco.bianchi@fabrikam.example";

        await vm.SearchCommand();

        var senders = vm.FilteredMessages.Select(m => m.Message.SenderEmailAddress).ToList();
        Assert.Equal(8, senders.Count);
        // Eight hits come from exactly these two senders, sorted so the comparison does not depend
        // on result order.
        Assert.Equal(new[] { "dana.reyes@contoso.example", "marco.bianchi@fabrikam.example" }, senders.Distinct().Order());
        Assert.Equal("8 Messages Found.", vm.ItemsCount);
    }

    [AvaloniaFact]
    public async Task A_file_or_folder_that_cannot_be_read_is_reported_and_the_search_ends()
    {
        var nodes = await TestApp.CheckedInboxAsync();
        var vm = new SearchMailViewModel(nodes) { From = "dana" };
        var window = new SearchMailWindow { DataContext = vm };
        window.Show();
        // The default button is the window's search button; clicking it runs the same search as
        // the command.
        var search = window.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault);

        nodes[0].Nodes.Single(n => n.Name == "Inbox").EntryIdString = "0000000000000000"; // the file no longer holds the folder
        search.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The second search fails earlier, because the file itself can't be opened.
        nodes[0].File = Path.Combine(Path.GetTempPath(), "Missing.ost");
        search.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        var errors = window.OwnedWindows.OfType<BelveNia.Views.MessageBox>().Select(b => b.FindControl<TextBlock>("MessageText")!.Text).ToList();
        // Each failed click gives its own box, and the assertions expect the folder error first.
        Assert.Equal(2, errors.Count);
        Assert.StartsWith("Could not search the folder Inbox", errors[0]);
        Assert.Contains("Missing.ost", errors[1]);
        // After a failure the loading flag is cleared and the count reads zero instead of staying
        // at a partial result.
        Assert.False(vm.IsLoading);
        Assert.Equal("0 Messages Found.", vm.ItemsCount);
    }

    [AvaloniaFact]
    public void Preview_window_shows_subject_sender_initials_and_attachments()
    {
        using var pst = PersonalStorage.FromFile(TestApp.SampleOst);
        var message = TestApp.SampleInbox(pst).EnumerateMapiMessages().Single(m => m.Subject == "Holiday rota");

        // The view model gets both the MessageInfo summary and the raw MapiMessage, which the
        // attachment list needs.
        var window = new MessagePreviewWindow { DataContext = new MessagePreviewViewModel(MessageInfo.FromMapiMessage(message)) { MapiMessage = message } };
        window.Show();

        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Holiday rota", texts);
        Assert.Contains("Dana Reyes", texts);
        // The initials are derived from the sender's display name, as MessageInfo.GetInitials
        // does.
        Assert.Contains("DR", texts);
        Assert.Contains("notes-19.txt", texts);
    }
}
