using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using BelveNia.Helpers.Enums;
using BelveNia.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class ExportRulesTests
{
    // Runs the progress window as ExportWindow does; returns the NordeLix folder it wrote.
    static async Task<string> ExportAsync(ExportProgressViewModel viewModel)
    {
        var window = new ProgressWindow { DataContext = viewModel };
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        await closed.Task;
        Assert.Equal(DialogResult.Ok, window.Result);
        return Path.Combine(viewModel.DestinationPath, "NordeLix");
    }

    static async Task<string[]> ExportSelectedAsync(string convention, params MapiMessage[] messages)
    {
        var destination = Directory.CreateTempSubdirectory().FullName;
        var nordeLix = await ExportAsync(new ExportProgressViewModel(messages.ToList(), "eml", destination, convention));
        return Directory.GetFiles(Path.Combine(nordeLix, "Search Result")).Select(Path.GetFileName).Order().ToArray()!;
    }

    static MapiMessage Mail(string subject) => new()
    {
        Subject = subject,
        SenderEmailAddress = "priya@belvenia.example",
        DeliveryTime = new DateTime(2026, 11, 20, 16, 5, 0)
    };

    [AvaloniaTheory]
    [InlineData("Subject+Date(DD-MM-YYYY)", "Q4 plan_costs (20-11-2026).eml")]
    [InlineData("Date(YYYY-MM-DD)+Subject", "(2026-11-20) Q4 plan_costs.eml")]
    [InlineData("From+Subject+Date(YYYY-MM-DD)", "[priya@belvenia.example] Q4 plan_costs (2026-11-20).eml")]
    [InlineData("Date(DD-MM-YYYY)+From+Subject", "(20-11-2026) [priya@belvenia.example] Q4 plan_costs.eml")]
    public async Task A_naming_template_orders_sender_subject_and_date(string convention, string expected)
    {
        Assert.Equal([expected], await ExportSelectedAsync(convention, Mail("Q4 plan/costs")));
    }

    [AvaloniaFact]
    public async Task Clashing_names_are_numbered_empty_subjects_named_and_long_ones_cut()
    {
        var longSubject = new string('x', 150);
        var files = await ExportSelectedAsync("Subject",
            Mail("Budget"), Mail("Budget"), Mail("Budget"), Mail("Report (3)"), Mail("Report (3)"), Mail(""), Mail(longSubject));

        Assert.Equal(new[] { "Budget.eml", "Budget (1).eml", "Budget (2).eml", "Report (3).eml", "Report (4).eml", "(no subject).eml", longSubject[..100] + ".eml" }.Order(), files);
    }

    [AvaloniaFact]
    public async Task A_selected_message_that_cannot_be_written_does_not_stop_the_rest()
    {
        var destination = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(destination, "NordeLix", "Search Result", "Budget.eml")); // a folder stands in the way

        var nordeLix = await ExportAsync(new ExportProgressViewModel([Mail("Budget"), Mail("Report")], "eml", destination, "Subject"));

        Assert.True(File.Exists(Path.Combine(nordeLix, "Search Result", "Report.eml")));
    }

    [AvaloniaFact]
    public async Task Date_filter_keeps_whole_days_from_start_to_end_inclusive()
    {
        App.IsDemo = true;
        var nordeLix = await ExportAsync(new ExportProgressViewModel(await TestApp.CheckedInboxAsync(), "eml", Directory.CreateTempSubdirectory().FullName,
            true, new DateTimeOffset(new DateTime(2026, 10, 1)), new DateTimeOffset(new DateTime(2026, 10, 31)), "Subject"));

        var inbox = Path.Combine(nordeLix, "Sample", "Inbox");
        Assert.Equal(8, Directory.GetFiles(inbox, "*.eml").Length);
        Assert.True(File.Exists(Path.Combine(inbox, "Quarterly security training reminder.eml")));
        Assert.Empty(Directory.GetFiles(Path.Combine(inbox, "Projects")));
    }

    [AvaloniaFact]
    public async Task Demo_pst_export_stops_at_twenty_copied_messages_after_the_date_filter()
    {
        App.IsDemo = true;
        var nordeLix = await ExportAsync(new ExportProgressViewModel(await TestApp.CheckedInboxAsync(), "pst", Directory.CreateTempSubdirectory().FullName,
            true, new DateTimeOffset(new DateTime(2026, 9, 7)), new DateTimeOffset(new DateTime(2026, 12, 31)), "Subject"));

        using var pst = PersonalStorage.FromFile(Directory.GetFiles(nordeLix, "*.pst").Single());
        var subjects = pst.RootFolder.GetSubFolder("Sample")!.GetSubFolder("Inbox")!.EnumerateMapiMessages().Select(m => m.Subject).ToList();
        Assert.Equal(20, subjects.Count);
        Assert.Equal("Your password expires in 7 days", subjects[0]);
        Assert.Equal("Re: Year-end report outline", subjects[^1]);
    }

    [AvaloniaFact]
    public async Task Demo_eml_export_counts_only_the_messages_in_the_date_range()
    {
        App.IsDemo = true;
        var nordeLix = await ExportAsync(new ExportProgressViewModel(await TestApp.CheckedInboxAsync(), "eml", Directory.CreateTempSubdirectory().FullName,
            true, new DateTimeOffset(new DateTime(2026, 11, 3)), new DateTimeOffset(new DateTime(2026, 12, 12)), "Subject"));

        Assert.Equal(11, Directory.GetFiles(Path.Combine(nordeLix, "Sample", "Inbox"), "*.eml").Length);
    }

    [AvaloniaTheory]
    [InlineData(512 * 1024, false, 0, true)]           // split off: a PST under 1 MB exports
    [InlineData(5 * 1024 * 1024, true, 0, true)]       // 1 MB parts of a 5 MB PST
    [InlineData(5 * 1024 * 1024, true, 1, false)]      // 1 GB parts of a 5 MB PST
    public void Pst_options_accept_a_split_size_only_below_the_pst_size(long pstSize, bool split, int unitIndex, bool accepted)
    {
        var window = new ExportPSTWindow(pstSize);
        window.Show();
        window.FindControl<CheckBox>("SplitCheckBox")!.IsChecked = split;
        window.FindControl<ComboBox>("SizeUnitComboBox")!.SelectedIndex = unitIndex;

        window.GetLogicalDescendants().OfType<Button>().Single(b => b.Classes.Contains("primaryButton"))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(accepted, window.Result == DialogResult.Ok);
    }
}
