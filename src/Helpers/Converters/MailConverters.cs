/*
 * Value converters for the mail view, none of which converts back. A MessageInfo becomes the HTML
 * to display, recoloured through ThemeHelper when the application's actual theme is dark. An
 * address becomes a brush from one shared EmailColorMapper, a file name's extension becomes an
 * icon through FileIconHelper, and a MapiAttachment becomes a readable size.
 */
using Aspose.Email.Mapi;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using BelveNia.Models;
using System;
using System.Globalization;
using System.IO;

namespace BelveNia.Helpers.Converters;

// MessageInfo -> the HTML of its body, recoloured when the app shows the dark theme
public class MailBodyThemeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null value or anything other than a MessageInfo gives the empty string, which is
        // returned without the dark-theme pass.
        var body = (value as MessageInfo)?.DisplayBody ?? "";
        if (body.Length > 0 && Application.Current?.ActualThemeVariant == ThemeVariant.Dark)
            return ThemeHelper.ConvertToDarkTheme(body, "#202020", "#FFFFFF");
        return body;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// e-mail address -> its brush (the same address always gets the same colour)
public class EmailToColorConverter : IValueConverter
{
    /// <summary>
    /// Static, so every instance of this converter shares one cache and an address keeps its brush
    /// across all bindings; a null value uses the empty string as its key.
    /// </summary>
    static readonly EmailColorMapper Mapper = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Mapper.GetColorForEmail(value as string ?? "");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// file name -> icon geometry of its extension
public class FileNameToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        FileIconHelper.GetIconForExtension(Path.GetExtension(value as string ?? ""));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// MapiAttachment -> its size, e.g. "12.3 KB"
public class MapiAttachmentToSizeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not MapiAttachment attachment)
            return "";
        // The size is taken from the length of the saved attachment, so each conversion serializes
        // the whole attachment into memory.
        using var stream = new MemoryStream();
        attachment.Save(stream);
        double size = stream.Length;
        string[] units = { "bytes", "KB", "MB", "GB" };
        int unit = 0;
        // Divides by 1024 until below it, stopping at GB; 12,600 bytes gives 12.3 KB, 1,536 gives
        // 1.5 KB, and 900 stays "900 bytes" with no decimals.
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return unit == 0 ? $"{size:0} {units[0]}" : $"{size:0.#} {units[unit]}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
