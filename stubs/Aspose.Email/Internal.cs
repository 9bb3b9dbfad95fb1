// Stand-in for Aspose.Email: shared helpers (JSON options, address parsing, MIME output, RTF).
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using MimeKit;

namespace Aspose.Email;

internal static class StandIn
{
    internal static readonly JsonSerializerOptions Json = new()
    {
        Converters = { new JsonStringEnumConverter() },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        AllowOutOfOrderMetadataProperties = true, // a hand-edited file may put "Kind" anywhere
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { OmitEmpty } },
    };

    static void OmitEmpty(JsonTypeInfo type)
    {
        foreach (var p in type.Properties.Where(p => p.PropertyType == typeof(string)))
            p.ShouldSerialize = (_, value) => !string.IsNullOrEmpty((string?)value);
        foreach (var p in type.Properties.Where(p => p.PropertyType == typeof(Mapi.MapiAttachmentCollection)))
            p.ShouldSerialize = (_, value) => value is Mapi.MapiAttachmentCollection { Count: > 0 };
    }

    internal static T Clone<T>(T value) where T : class =>
        JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(value, Json), Json)!;

    /// <summary>"Name &lt;addr&gt;; addr2; Name3" → mailboxes (a part without an address keeps its name only).</summary>
    internal static IEnumerable<MailboxAddress> Mailboxes(string? display)
    {
        foreach (var part in (display ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            yield return MailboxAddress.TryParse(part, out var mailbox) && mailbox.Address.Contains('@')
                ? mailbox : new MailboxAddress(part, "");
    }

    internal static byte[] MimeBytes(MimeMessage message, bool unixNewLines = false)
    {
        using var ms = new MemoryStream();
        var format = FormatOptions.Default.Clone();
        format.NewLineFormat = unixNewLines ? NewLineFormat.Unix : NewLineFormat.Dos;
        message.WriteTo(format, ms);
        return ms.ToArray();
    }

    internal static DateTimeOffset Offset(DateTime time) =>
        time == DateTime.MinValue ? DateTimeOffset.Now : new DateTimeOffset(time);

    internal static string FileSafe(string? name, int max = 80)
    {
        var bad = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToHashSet();
        var s = new string((name ?? "").Select(c => bad.Contains(c) ? '_' : c).ToArray()).Trim().Trim('.');
        return s.Length == 0 ? "_" : s.Length > max ? s[..max] : s;
    }

    /// <summary>A minimal RTF document holding the plain text.</summary>
    internal static string RtfFromText(string? text)
    {
        var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}\f0\fs22 ");
        foreach (var c in (text ?? "").Replace("\r\n", "\n"))
            sb.Append(c switch
            {
                '\\' or '{' or '}' => "\\" + c,
                '\n' => "\\par\n",
                _ when c > 127 => $"\\u{(short)c}?",
                _ => c.ToString(),
            });
        return sb.Append('}').ToString();
    }
}
