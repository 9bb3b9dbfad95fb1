/*
 * Calendar pane. PopulateTree adds the calendar folders of a storage file to the tree and selects
 * the first folder, and each change of SelectedNode, like each Previous or Next step, reruns
 * UpdateCalendar. UpdateCalendar fetches the selected folder's items keyed by date text, builds
 * the seven day columns of the shown week, and splits the shown day into all-day Events and timed
 * Appointments. The bound collections are cleared and refilled only after every await has
 * finished.
 */
using Aspose.Email.Mapi;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelveNia.ViewModels;

public partial class CalendarViewModel : ViewModelBase
{
    readonly IOSTDataService _pstDataService;

    [ObservableProperty]
    private TreeNode _selectedNode;

    [ObservableProperty]
    private DateTime _shownDate = DateTime.Today;

    [ObservableProperty]
    private bool _isWeekView = true;

    public ObservableCollection<TreeNode> Nodes { get; set; } = [];

    // The shown day: all-day events apart from the timed appointments
    public ObservableCollection<AppointmentInfo> Events { get; } = [];
    public ObservableCollection<AppointmentInfo> Appointments { get; } = [];

    // The week (Monday to Sunday) of the shown date
    public ObservableCollection<WeekDayInfo> WeekDays { get; } = [];

    public CalendarViewModel(IOSTDataService pstDataService)
    {
        _pstDataService = pstDataService;
    }

    public async Task PopulateTree(string OstFilePath)
    {
        if (!string.IsNullOrEmpty(OstFilePath))
        {
            var folderInfoList = await _pstDataService.GetCalendarFoldersAsync(OstFilePath);
            var rootNode = await OSTHelper.PopulateTreeAsync(OstFilePath, folderInfoList);
            Nodes.Add(rootNode);

            // Assigning a different node raises OnSelectedNodeChanged, which starts the first
            // refresh.
            if (rootNode.Nodes.Count > 0)
                SelectedNode = rootNode.Nodes[0];
        }
    }

    public async Task UpdateCalendar()
    {
        Dictionary<string, List<MapiCalendar>> calendarItems = [];
        // With no selected folder or an empty entry id the dictionary stays empty, so every day
        // shows no items.
        if (!string.IsNullOrEmpty(SelectedNode?.EntryIdString))
            calendarItems = await OSTHelper.FetchCalendarItemsForDateAsync(SelectedNode.File, SelectedNode.EntryIdString);

        // Monday-based week start: DayOfWeek counts Sunday as 0, so (value + 6) % 7 is the number
        // of days since Monday; a Wednesday (3) steps back 2 days and a Sunday (0) steps back 6.
        DateTime weekStart = ShownDate.Date.AddDays(-(((int)ShownDate.DayOfWeek + 6) % 7));
        List<WeekDayInfo> weekDays = [];
        for (int d = 0; d < 7; d++)
        {
            DateTime date = weekStart.AddDays(d);
            weekDays.Add(new WeekDayInfo
            {
                DayNumber = date.ToString("ddd"),
                MonthDay = date.Day.ToString(),
                CalendarDays = await GetCalendarItemsAsync(calendarItems, date)
            });
        }
        var dayItems = await GetCalendarItemsAsync(calendarItems, ShownDate);

        WeekDays.Clear();
        foreach (var weekDay in weekDays)
            WeekDays.Add(weekDay);

        Events.Clear();
        Appointments.Clear();
        foreach (var item in dayItems)
            (item.IsAllDay ? Events : Appointments).Add(item);
    }

    // All-day events first, then the timed appointments laid out side by side where they overlap
    private static async Task<ObservableCollection<AppointmentInfo>> GetCalendarItemsAsync(Dictionary<string, List<MapiCalendar>> calendarItems, DateTime date)
    {
        // Keys are the day in "d-MM-yy" form, formatted with the current culture, so the fetched
        // dictionary must use the same form; day 5 of month 3 gives "5-03-" plus the two-digit
        // year. A day with no key gives an empty collection.
        if (!calendarItems.TryGetValue(date.ToString("d-MM-yy"), out var items))
            return [];

        var appointments = await OSTHelper.AdjustOverlappingAppointments(new(items.Where(c => !c.IsAllDay).Select(AppointmentInfo.FromMapiCalendar)));
        return [.. items.Where(c => c.IsAllDay).Select(AppointmentInfo.FromMapiCalendar), .. appointments];
    }

    [RelayCommand]
    private Task Previous()
    {
        // Week view steps seven days, day view one; the date is changed before the refresh so
        // UpdateCalendar reads the new value.
        ShownDate = ShownDate.AddDays(IsWeekView ? -7 : -1);
        return UpdateCalendar();
    }

    [RelayCommand]
    private Task Next()
    {
        ShownDate = ShownDate.AddDays(IsWeekView ? 7 : 1);
        return UpdateCalendar();
    }

    partial void OnSelectedNodeChanged(TreeNode value)
    {
        // The returned task is discarded, so the setter returns before the calendar has been
        // refreshed.
        _ = UpdateCalendar();
    }
}
