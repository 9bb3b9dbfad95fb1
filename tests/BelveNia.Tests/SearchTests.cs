using Aspose.Email.Storage.Pst;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using BelveNia.ViewModels;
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
        vm.From = "dana.reyes@contoso.example; marco.bianchi@fabrikam.example";

        await vm.SearchCommand();

        var senders = vm.FilteredMessages.Select(m => m.Message.SenderEmailAddress).ToList();
        Assert.Equal(8, senders.Count);
        Assert.Equal(new[] { "dana.reyes@contoso.example", "marco.bianchi@fabrikam.example" }, senders.Distinct().Order());
        Assert.Equal("8 Messages Found.", vm.ItemsCount);
    }

    [AvaloniaFact]
    public void Preview_window_shows_subject_sender_initials_and_attachments()
    {
        using var pst = PersonalStorage.FromFile(TestApp.SampleOst);
        var message = TestApp.SampleInbox(pst).EnumerateMapiMessages().Single(m => m.Subject == "Holiday rota");

        var window = new MessagePreviewWindow { DataContext = new MessagePreviewViewModel(MessageInfo.FromMapiMessage(message)) { MapiMessage = message } };
        window.Show();

        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Holiday rota", texts);
        Assert.Contains("Dana Reyes", texts);
        Assert.Contains("DR", texts);
        Assert.Contains("notes-19.txt", texts);
    }
}
