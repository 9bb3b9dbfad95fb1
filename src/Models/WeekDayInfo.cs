/*
 * One day column of a calendar week: weekday label, day-of-month text and that day's appointments.
 */
using System.Collections.ObjectModel;

namespace BelveNia.Models
{
    public class WeekDayInfo
    {
        public string DayNumber { get; set; } = "";
        public string MonthDay { get; set; } = "";
        public ObservableCollection<AppointmentInfo> CalendarDays { get; set; } = [];
    }
}
