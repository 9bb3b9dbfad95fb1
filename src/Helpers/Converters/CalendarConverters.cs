/*
 * Value and multi-value converters for the calendar's day and week views and for appointment
 * details. All vertical placement comes from DateTimeToTimeOffsetConverter.HourHeight, so offsets,
 * heights and day-view margins stay aligned only while they share that constant. Horizontal
 * placement multiplies an item's XOffset and Width fractions by the bound width of the day column.
 * The other converters turn dates or AppointmentInfo items into text, brushes or flags. When the
 * value has the wrong type they fall back to an empty string, a default brush, 0 or false.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using BelveNia.Models;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelveNia.Helpers.Converters;

// Day view: the time line is HourHeight pixels per hour.
// DateTime -> offset from midnight; (StartDate, EndDate) -> height of the appointment.
public class DateTimeToTimeOffsetConverter : IValueConverter, IMultiValueConverter
{
    /// <summary>
    /// Pixels per hour of the time line, so the 24-hour column is 1152 pixels tall; changing it
    /// moves every offset, height and margin below together.
    /// </summary>
    public const double HourHeight = 48;

    /// <summary>
    /// The offset is the hours since midnight times HourHeight, e.g. 09:30 gives 9.5 × 48 = 456;
    /// the date part is ignored, and a non-DateTime gives 0.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.TimeOfDay.TotalHours * HourHeight : 0.0;

    /// <summary>
    /// Multi-binding form: the height is the duration in hours times HourHeight, e.g. 09:00 to
    /// 10:30 gives 1.5 × 48 = 72; it needs exactly two DateTime values, and an end before the start
    /// gives a negative height.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is DateTime start && values[1] is DateTime end ? (end - start).TotalHours * HourHeight : 0.0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// Day view: (XOffset, StartDate, width of the day) -> Margin in the Canvas
public class OffsetsToMarginConverter : IMultiValueConverter
{
    /// <summary>
    /// Left is the XOffset fraction of the day width and top is the same time offset as above, e.g.
    /// XOffset 0.5, width 200 and start 09:30 give (100, 456, 0, 0); a missing or mistyped value
    /// gives a zero margin.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 3 && values[0] is double xOffset && values[1] is DateTime start && values[2] is double width
            ? new Thickness(xOffset * width, start.TimeOfDay.TotalHours * DateTimeToTimeOffsetConverter.HourHeight, 0, 0)
            : new Thickness();
}

// Day view: (Width fraction, width of the day) -> pixels
public class PercentageToWidthConverter : IMultiValueConverter
{
    /// <summary>
    /// E.g. a fraction of 0.5 in a 200-pixel column gives 100 pixels; anything other than two
    /// doubles gives 0.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is double percentage && values[1] is double width ? percentage * width : 0.0;
}

/// <summary>
/// This and the next converter format with the thread's current culture rather than the culture
/// argument, so month and weekday names follow that culture.
/// </summary>
public class DateToDayMonthYearConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString("d MMMM yyyy") : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class DateTimeToWeekDayDayConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString("dddd d") : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class DateTimeToTimeRangeConverter : IValueConverter
{
    /// <summary>
    /// Takes the whole AppointmentInfo rather than a DateTime and shows its start and end clock
    /// times in 24-hour form, e.g. "09:00 – 10:30".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo item ? $"{item.StartDate:HH:mm} – {item.EndDate:HH:mm}" : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class ObjectToColorConverter : IValueConverter
{
    /// <summary>
    /// Both brushes are created once and shared by every item this converter colours.
    /// </summary>
    static readonly IBrush EventBrush = new SolidColorBrush(Color.Parse("#FF107C41"));
    static readonly IBrush AppointmentBrush = new SolidColorBrush(Color.Parse("#FF0F6CBD"));

    /// <summary>
    /// All-day items get the event brush; timed items, and any value that is not an
    /// AppointmentInfo, get the appointment brush.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo { IsAllDay: true } ? EventBrush : AppointmentBrush;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class ObjectToSubjectConverter : IValueConverter
{
    /// <summary>
    /// A placeholder replaces both an empty subject and a value that is not an appointment.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo item && !string.IsNullOrEmpty(item.Subject) ? item.Subject : "(No subject)";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class ObjectToIsEventBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo { IsAllDay: true };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class ObjectToIsAppointmentConverter : IValueConverter
{
    /// <summary>
    /// The property pattern needs an AppointmentInfo, so null makes both this and
    /// ObjectToIsEventBoolConverter false.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo { IsAllDay: false };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class EventDateToStringConverter : IValueConverter
{
    /// <summary>
    /// Only StartDate is shown; EndDate is not used for all-day items.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AppointmentInfo item ? $"{item.StartDate:dddd, d MMMM yyyy} (all day)" : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class StartDateToStringConverter : IValueConverter
{
    /// <summary>
    /// The start and end labels share one pattern: abbreviated weekday and month, then 24-hour
    /// time.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? $"Start: {date:ddd d MMM yyyy HH:mm}" : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class EndDateToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? $"End: {date:ddd d MMM yyyy HH:mm}" : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// Week view: (XOffset, width of the day) -> Margin. The day's items are stacked in rows of the
// height given as parameter; an item that overlaps the one before (XOffset > 0) moves up into its row.
public class WeekOffsetsToMarginConverter : IMultiValueConverter
{
    /// <summary>
    /// Top is minus the parameter's row height when XOffset is positive, which pulls the item up
    /// one row; otherwise it is 0. System.Convert must be qualified because the class's own Convert
    /// method hides the name. A null parameter converts to 0, and the invariant culture parses
    /// "22.5" the same under every culture.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is double xOffset && values[1] is double width
            ? new Thickness(xOffset * width, xOffset > 0 ? -System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture) : 0, 0, 0)
            : new Thickness();
}

// Week view: Width fraction -> MinWidth, the fraction of the smallest day width given as parameter
public class WeekDayPercentageToMinWidthConverter : IValueConverter
{
    /// <summary>
    /// E.g. 0.5 with parameter 120 gives 60; the same qualified System.Convert and invariant
    /// parsing apply.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double percentage ? percentage * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture) : 0.0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// Week view: (Width fraction, width of the day) -> pixels
public class WeekDayPercentageToWidthConverter : IMultiValueConverter
{
    /// <summary>
    /// Same computation as PercentageToWidthConverter, for the week view's bindings.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is double percentage && values[1] is double width ? percentage * width : 0.0;
}

// Date -> "7 – 13 Dec 2026", its week from Monday to Sunday
public class DayToWeekStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not DateTime date)
            return "";
        // (DayOfWeek + 6) % 7 counts days since Monday: Sunday (0) becomes 6 and Monday (1)
        // becomes 0, so a Wednesday steps back 2 days; date.Date drops the time of day.
        DateTime monday = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        // Only the end date carries a year, so a week that spans New Year shows just the later
        // year.
        return $"{monday:d MMM} – {monday.AddDays(6):d MMM yyyy}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class DateToWeekNumberConverter : IValueConverter
{
    /// <summary>
    /// ISO weeks start on Monday, and week 1 holds the year's first Thursday, so days near 1
    /// January can report week 52 or 53, or week 1 of the next year.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? $"Week {ISOWeek.GetWeekOfYear(date)}" : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
