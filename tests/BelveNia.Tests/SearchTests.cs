using Avalonia.Headless.XUnit;
using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;
using BelveNia.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class SearchTests
{
    [AvaloniaFact]
    public async Task Search_from_two_senders_over_checked_inbox_finds_both()
    {
        var root = await OSTHelper.PopulateTreeAsync(TestApp.SampleOst, await new OSTDataService().GetEmailFoldersAsync(TestApp.SampleOst));
        var vm = new SearchMailViewModel(new ObservableCollection<TreeNode> { root });
        root.Nodes.Single(n => n.Name == "Inbox").IsChecked = true;
        vm.From = "dana.reyes@contoso.example; marco.bianchi@fabrikam.example";

        await vm.SearchCommand();

        var senders = vm.FilteredMessages.Select(m => m.Message.SenderEmailAddress).ToList();
        Assert.Equal(8, senders.Count);
        Assert.Equal(new[] { "dana.reyes@contoso.example", "marco.bianchi@fabrikam.example" }, senders.Distinct().Order());
        Assert.Equal("8 Messages Found.", vm.ItemsCount);
    }
}
