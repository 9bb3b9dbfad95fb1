/*
 * Calendar entry copied from a MapiCalendar, with a null subject or location turned into an empty
 * string. Width starts at 1.0 and XOffset at 0, and FromMapiCalendar sets neither. Ordering
 * compares StartDate alone, and any instance sorts after null.
 */
using Aspose.Email.Mapi;
using System;

namespace BelveNia.Models
{
    public class AppointmentInfo : IComparable<AppointmentInfo>, IComparable
    {
        public string Subject { get; set; } = "";
        public string Location { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsAllDay { get; set; }
        public double Width { get; set; } = 1.0;
        public double XOffset { get; set; }

        public static AppointmentInfo FromMapiCalendar(MapiCalendar calendar)
        {
            return new AppointmentInfo
            {
                Subject = calendar.Subject ?? "",
                Location = calendar.Location ?? "",
                StartDate = calendar.StartDate,
                EndDate = calendar.EndDate,
                IsAllDay = calendar.IsAllDay
            };
        }

        public int CompareTo(AppointmentInfo? other) => other is null ? 1 : StartDate.CompareTo(other.StartDate);

        public int CompareTo(object? obj) => CompareTo(obj as AppointmentInfo);
    }
}
