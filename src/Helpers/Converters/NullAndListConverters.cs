/*
 * Null and emptiness tests for bindings; IsListNotEmptyConverter negates the shared IsEmpty check,
 * so the two list converters always give opposite answers.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections;
using System.Globalization;

namespace BelveNia.Helpers.Converters;

public class IsNullConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value == null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class IsNotNullConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value != null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// collection (or its count) -> true when empty
public class IsListEmptyConverter : IValueConverter
{
    /// <summary>
    /// Cases are tried in order. An int is taken as a count, so binding to Count works, and
    /// ICollection reads Count without enumerating. Other sequences are probed for a first item. A
    /// string skips the sequence case and, being non-null, counts as not empty even when it is "".
    /// Any other non-null object is also not empty, and only null is empty.
    /// </summary>
    internal static bool IsEmpty(object? value) => value switch
    {
        int count => count == 0,
        ICollection collection => collection.Count == 0,
        IEnumerable items and not string => !items.GetEnumerator().MoveNext(),
        _ => value == null
    };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => IsEmpty(value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class IsListNotEmptyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !IsListEmptyConverter.IsEmpty(value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
