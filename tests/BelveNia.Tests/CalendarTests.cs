using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;
using BelveNia.Services;
using BelveNia.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class CalendarTests
{
    [AvaloniaFact]
    public async Task The_sample_week_shows_the_overlapping_pair_side_by_side_and_the_all_day_event_apart()
    {
        var calendar = new CalendarViewModel(new OSTDataService()) { ShownDate = new DateTime(2026, 12, 7) };
        var window = new Window
        {
            Content = new ContentControl { Content = calendar, ContentTemplate = (IDataTemplate)Application.Current!.FindResource("CalendarPage")! }
        };
        window.Show();

        await calendar.PopulateTree(TestApp.SampleOst);
        await calendar.UpdateCalendar();

        Assert.Equal("Calendar", calendar.SelectedNode.Name);
        var pair = calendar.WeekDays.Select(d => d.CalendarDays.Where(a => !a.IsAllDay && a.Width == 0.5).ToList()).Single(p => p.Count > 0);
        Assert.Equal([0.0, 0.5], pair.Select(a => a.XOffset));

        // The all-day event heads its day, apart from the timed appointments.
        var eventDay = calendar.WeekDays.Single(d => d.CalendarDays.Any(a => a.IsAllDay));
        Assert.True(eventDay.CalendarDays[0].IsAllDay);
        Assert.Single(eventDay.CalendarDays, a => a.IsAllDay);
    }
}
