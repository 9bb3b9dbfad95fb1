using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveNia.Helpers.Converters;

static class ConverterResources
{
    // A brush from the application resources (a Color resource such as SystemAccentColor becomes a brush)
    public static IBrush? Brush(string key)
    {
        var app = Application.Current;
        if (app == null || !app.TryGetResource(key, app.ActualThemeVariant, out var value))
            return null;
        return value is Color color ? new SolidColorBrush(color) : value as IBrush;
    }
}

// IsRead -> foreground: unread mail in the accent colour, read mail in the normal text colour
public class IsReadToForegroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is false ? ConverterResources.Brush("SystemAccentColor") : ConverterResources.Brush("SystemControlForegroundBaseHighBrush");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// bool -> brush; the parameter may name the colours ("True" or "True,False"), else accent / transparent
public class BooleanToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var colors = (parameter as string)?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (value is true)
            return colors is { Length: > 0 } ? new SolidColorBrush(Color.Parse(colors[0])) : ConverterResources.Brush("SystemAccentColor");
        return colors is { Length: > 1 } ? new SolidColorBrush(Color.Parse(colors[1])) : Brushes.Transparent;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// bool -> accent brush, else transparent
public class BoolToAccentColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ConverterResources.Brush("SystemAccentColor") : Brushes.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// string -> true when it has text
public class StringToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// bool -> opacity: 1 when true, dimmed (0.5) when false
public class BooleanToOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 1.0 : 0.5;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class BoolToOpacityConverter : BooleanToOpacityConverter
{
}

// bool -> X translation: the parameter's distance (default 20) when true, 0 when false
public class BooleanToTranslateXConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? (double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : 20.0) : 0.0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// bool (unread) -> Bold, else Normal
public class BoolToFontWeightConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? FontWeight.Bold : FontWeight.Normal;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// logical AND of all the bound values
public class AndBooleanMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.All(v => v is true);
}

// (password, confirmation, ...) -> true when all are the same non-empty text
public class PasswordMatchToBoolConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count > 0 && values[0] is string first && first.Length > 0 && values.All(v => v as string == first);
}
