using BelveNia.Helpers;
using BelveNia.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class CalendarRulesTests
{
    static readonly DateTime Day = new(2026, 12, 8);

    static AppointmentInfo At(string subject, double fromHour, double toHour) =>
        new() { Subject = subject, StartDate = Day.AddHours(fromHour), EndDate = Day.AddHours(toHour) };

    [Fact]
    public async Task Overlap_layout_sorts_by_start_keeps_touching_items_whole_and_splits_a_trailing_pair()
    {
        var laid = await OSTHelper.AdjustOverlappingAppointments(
            [At("Q", 11.5, 12.5), At("X", 8, 9), At("P", 11, 12), At("Y", 9, 10)]);

        Assert.Equal(["X", "Y", "P", "Q"], laid.Select(a => a.Subject));
        Assert.Equal([1.0, 1.0, 0.5, 0.5], laid.Select(a => a.Width));
        Assert.Equal([0.0, 0.5], laid.Skip(2).Select(a => a.XOffset));
    }

    [Fact]
    public async Task A_long_appointment_shares_its_width_with_each_one_inside_it()
    {
        var laid = await OSTHelper.AdjustOverlappingAppointments([At("Long", 9, 12), At("A", 9.5, 10), At("B", 10.5, 11)]);

        Assert.All(laid, a => Assert.Equal(1.0 / 3, a.Width, 6));
        Assert.Equal([0.0, 1.0, 2.0], laid.Select(a => Math.Round(a.XOffset * 3)));
    }
}
