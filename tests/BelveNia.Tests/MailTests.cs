/*
 * Checks paging in the mail view. MailViewModel fills its tree from the sample OST, and selecting
 * the Inbox node then calling LoadMoreCommand loads a first page of 20. The generated
 * LoadMoreCommandCommand is then run until it can no longer execute.
 */
using Avalonia.Headless.XUnit;
using BelveNia.Services;
using BelveNia.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class MailTests
{
    [AvaloniaFact]
    public async Task Inbox_lists_twenty_messages_then_the_rest_on_demand()
    {
        var viewModel = new MailViewModel(new SettingsService(), new OSTDataService());
        await viewModel.PopulateTree(TestApp.SampleOst);

        var inbox = viewModel.Nodes[0].Nodes.First(n => n.Name == "Inbox");
        viewModel.SelectedNode = inbox;
        await viewModel.LoadMoreCommand();

        Assert.Equal(20, viewModel.FilteredMessages.Count);
        Assert.True(inbox.Count > 20);

        // Stops when CanExecute turns false, which means everything is loaded; ten pages is only a
        // cap so a broken flag can't loop forever.
        for (int page = 0; page < 10 && viewModel.LoadMoreCommandCommand.CanExecute(null); page++)
            await viewModel.LoadMoreCommandCommand.ExecuteAsync(null);

        Assert.Equal(inbox.Count, viewModel.FilteredMessages.Count);
        // Distinct entry ids show that no page repeated a message.
        Assert.Equal(inbox.Count, viewModel.FilteredMessages.Select(m => m.EntryId).Distinct().Count());
    }
}
