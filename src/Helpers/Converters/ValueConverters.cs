/*
 * Converters that format dates, round numbers, read a tree node's name and size the search flyout;
 * on a value of another type they return "", 0 or NaN.
 */
using Avalonia.Data.Converters;
using BelveNia.Models;
using System;
using System.Globalization;

namespace BelveNia.Helpers.Converters;

// DateTime -> text; the parameter is the format (default: short date and time)
public class DateTimeToStringConverter : IValueConverter
{
    /// <summary>
    /// "g" is the culture's short date plus short time; this converter uses the binding culture,
    /// and a parameter that is not a string falls back to "g".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString(parameter as string ?? "g", culture) : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// date -> text; the parameter is the format (default as MessageInfo.Date: "d MMM yyyy")
public class DateToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString(parameter as string ?? "d MMM yyyy", culture) : "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class DoubleToIntConverter : IValueConverter
{
    /// <summary>
    /// Math.Round defaults to banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double d ? (int)Math.Round(d) : 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// TreeNode -> its name
public class TreeNodeToTitleConverter : IValueConverter
{
    /// <summary>
    /// A null node and a null Name both give an empty title.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        (value as TreeNode)?.Name ?? "";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// width of the search box -> width of its flyout (less the parameter, if any)
public class SearchFlyoutWidthConverter : IValueConverter
{
    /// <summary>
    /// E.g. width 300 with parameter "24" gives 276; the result is clamped at 0, and an unparsable
    /// parameter subtracts nothing. A non-double gives NaN, which Avalonia layout treats as
    /// automatic size.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double width
            ? Math.Max(0, width - (double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var less) ? less : 0))
            : double.NaN;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
