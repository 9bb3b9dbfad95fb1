/*
 * Tests the query that SearchMailViewModel builds. Found runs CreateCombinedQuery directly against
 * the sample Inbox through the storage library's GetContents and returns the matching subjects, so
 * the first two tests check the query alone. The last test instead goes through SearchCommand over
 * the tree that TestApp.CheckedInboxAsync fills.
 */
using Aspose.Email.Storage.Pst;
using Avalonia.Headless.XUnit;
using BelveNia.Models;
using BelveNia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class SearchRulesTests
{
    // Subjects of the sample Inbox's messages that the view model's query accepts.
    static string[] Found(SearchMailViewModel vm)
    {
        using var pst = PersonalStorage.FromFile(TestApp.SampleOst);
        return TestApp.SampleInbox(pst).GetContents(vm.CreateCombinedQuery()).Select(m => m.Subject).ToArray();
    }

    static SearchMailViewModel Search() => new(new ObservableCollection<TreeNode>());

    [Fact]
    public void Recipients_and_words_each_match_any_of_theirs_and_both_must_match()
    {
        var vm = Search();
        // Recipients are split on semicolons and matched as alternatives; the first one matches
        // nothing, so results come only from the second.
        vm.To = "nobody@nowhere.example; priya.natarajan";
        // Words are split on commas and also act as alternatives.
        vm.HasWords = "roundup, timesheets";

        // Only messages that pass both the recipient and the word condition remain, so the two
        // criteria are combined with AND.
        Assert.Equal(["BelveNia Weekly: October roundup", "Reminder: submit timesheets"], Found(vm));
    }

    [Fact]
    public void Read_unread_and_attachment_flags_narrow_the_subject_match()
    {
        var unread = Search();
        unread.Subject = "roundup";
        unread.IsUnreadChecked = true;
        // Of the subjects containing "roundup", only the unread one remains.
        Assert.Equal(["BelveNia Weekly: November roundup"], Found(unread));

        var readWithAttachment = Search();
        readWithAttachment.Subject = "roundup";
        readWithAttachment.IsReadChecked = true;
        readWithAttachment.IsHasAttachmentChecked = true;
        // Read and has-attachment together keep only the roundup that meets both flags.
        Assert.Equal(["BelveNia Weekly: October roundup"], Found(readWithAttachment));

        // With no criteria set there is no query at all, rather than one that matches everything.
        Assert.Null(Search().CreateCombinedQuery());
    }

    [AvaloniaFact]
    public async Task A_one_day_range_finds_the_messages_of_that_day()
    {
        // StartDate and EndDate on the same day still cover that whole day.
        var vm = new SearchMailViewModel(await TestApp.CheckedInboxAsync()) { StartDate = new DateTime(2026, 11, 30), EndDate = new DateTime(2026, 11, 30) };

        await vm.SearchCommand();

        Assert.Equal(["Shipping delay on order 4471"], vm.FilteredMessages.Select(m => m.Message.Subject));
    }
}
