// Stand-in for Aspose.Email: MailMessage (a MimeKit message) and the save options the app uses.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Aspose.Email;

public class MailConversionOptions
{
    /// <summary>Accepted and ignored: the stand-in never writes TNEF.</summary>
    public bool ConvertAsTnef { get; set; }
}

internal enum SaveKind { Msg, Eml, Emlx, Oft, Html, Mht }

public class SaveOptions
{
    internal readonly SaveKind Kind;
    private protected SaveOptions(SaveKind kind) => Kind = kind;
    public static SaveOptions DefaultMsg => new(SaveKind.Msg);
    /// <summary>
    /// This gives the same kind as DefaultMsg, whereas Aspose.Email writes a Unicode MSG for this
    /// option and not for DefaultMsg.
    /// </summary>
    public static SaveOptions DefaultMsgUnicode => new(SaveKind.Msg);
    public static SaveOptions DefaultEml => new(SaveKind.Eml);
    public static SaveOptions DefaultEmlx => new(SaveKind.Emlx);
    public static SaveOptions DefaultOft => new(SaveKind.Oft);
}

[Flags]
public enum HtmlFormatOptions
{
    WriteHeader = 1, WriteCompleteEmailAddress = 2, WriteCompleteToEmailAddress = 4,
    WriteCompleteCcEmailAddress = 8, WriteCompleteBccEmailAddress = 16, RenderCalendarEvent = 32,
}

[Flags]
public enum MhtFormatOptions
{
    WriteHeader = 1, WriteCompleteEmailAddress = 2, WriteCompleteToEmailAddress = 4,
    WriteCompleteCcEmailAddress = 8, WriteCompleteBccEmailAddress = 16, DisplayAsOutlook = 32,
}

/// <summary>How cid: images come out in HTML: LinkedResource keeps the cid: links, the others embed data: URIs.</summary>
public enum ResourceRenderingMode { EmbeddedResource, AsBase64StringStyle, LinkedResource }

public class HtmlSaveOptions : SaveOptions
{
    public HtmlSaveOptions() : base(SaveKind.Html) { }
    public ResourceRenderingMode ResourceRenderingMode { get; set; }
    public HtmlFormatOptions HtmlFormatOptions { get; set; }
}

public class MhtSaveOptions : SaveOptions
{
    public MhtSaveOptions() : base(SaveKind.Mht) { }
    public MhtFormatOptions MhtFormatOptions { get; set; }
    public bool PreserveOriginalDate { get; set; }
    public bool SaveAttachments { get; set; }
}

/// <summary>An inline part with a Content-Id (an image the HTML body shows through cid:).</summary>
public sealed class LinkedResource
{
    internal LinkedResource(MimePart part)
    {
        var ms = new MemoryStream();
        part.Content?.DecodeTo(ms);
        ms.Position = 0;
        ContentStream = ms;
        ContentId = part.ContentId ?? "";
        ContentType = new System.Net.Mime.ContentType(part.ContentType.MimeType);
    }
    public Stream ContentStream { get; }
    public string ContentId { get; }
    public System.Net.Mime.ContentType ContentType { get; }
}

public class MailMessage
{
    internal readonly MimeMessage Mime;
    public MailMessage() : this(new MimeMessage()) { }
    internal MailMessage(MimeMessage mime) => Mime = mime;

    public string Subject => Mime.Subject ?? "";
    public DateTime Date => Mime.Headers.Contains(HeaderId.Date) ? Mime.Date.LocalDateTime : DateTime.MinValue;

    /// <summary>Inline parts with a Content-Id; each call gives fresh streams.</summary>
    public List<LinkedResource> LinkedResources => Inline(Mime).Select(p => new LinkedResource(p)).ToList();

    static IEnumerable<MimePart> Inline(MimeMessage m) => m.BodyParts.OfType<MimePart>()
        .Where(p => !string.IsNullOrEmpty(p.ContentId) && !p.IsAttachment && p is not TextPart { IsHtml: true } && p is not TextPart { IsPlain: true });

    /// <summary>Reads, from the stream's current position, an EML/MHT, an MSG, a vCard or a plain text note.</summary>
    public static MailMessage Load(Stream stream)
    {
        var data = new MemoryStream();
        stream.CopyTo(data);
        if (data.Length == 0) throw new InvalidDataException("No message data in the stream.");
        data.Position = 0;
        var head = data.ToArray().Take(8).ToArray();
        if (head.SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }))
        {
            var eml = new MemoryStream();
            MsgKit.Converter.ConvertMsgToEml(data, eml);
            eml.Position = 0;
            return new MailMessage(MimeMessage.Load(eml));
        }
        var text = Encoding.UTF8.GetString(data.ToArray()).TrimStart('\uFEFF');
        if (text.TrimStart().StartsWith("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase))
        {
            var card = FolkerKinzel.VCards.Vcf.Parse(text).FirstOrDefault();
            var name = card?.DisplayNames?.FirstOrDefault()?.Value ?? "Contact";
            var builder = new BodyBuilder { TextBody = name };
            builder.Attachments.Add(StandIn.FileSafe(name) + ".vcf", Encoding.UTF8.GetBytes(text), new ContentType("text", "vcard"));
            return new MailMessage(new MimeMessage { Subject = name, Body = builder.ToMessageBody() });
        }
        if (Regex.IsMatch(text, @"^[\x21-\x39\x3B-\x7E]+:"))
            return new MailMessage(MimeMessage.Load(data));
        var subject = text.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
        return new MailMessage(new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = text } });
    }

    public void Save(Stream stream, HtmlSaveOptions options)
    {
        var f = options.HtmlFormatOptions;
        // WriteCompleteBccEmailAddress and RenderCalendarEvent are never read here, although
        // Aspose.Email acts on them.
        var html = Page(f.HasFlag(HtmlFormatOptions.WriteHeader), f.HasFlag(HtmlFormatOptions.WriteCompleteEmailAddress),
            f.HasFlag(HtmlFormatOptions.WriteCompleteToEmailAddress), f.HasFlag(HtmlFormatOptions.WriteCompleteCcEmailAddress),
            options.ResourceRenderingMode != ResourceRenderingMode.LinkedResource);
        stream.Write(Encoding.UTF8.GetBytes(html));
    }

    public void Save(Stream stream, MhtSaveOptions options)
    {
        var f = options.MhtFormatOptions;
        // DisplayAsOutlook and WriteCompleteBccEmailAddress are ignored here, unlike in
        // Aspose.Email. Bcc recipients are not copied either.
        var related = new MultipartRelated { Root = new TextPart("html") { Text = Page(f.HasFlag(MhtFormatOptions.WriteHeader),
            f.HasFlag(MhtFormatOptions.WriteCompleteEmailAddress), f.HasFlag(MhtFormatOptions.WriteCompleteToEmailAddress),
            f.HasFlag(MhtFormatOptions.WriteCompleteCcEmailAddress), false) } };
        foreach (var part in Inline(Mime)) related.Add(part);
        var doc = new MimeMessage { Subject = Subject, Date = options.PreserveOriginalDate ? Mime.Date : DateTimeOffset.Now };
        doc.From.AddRange(Mime.From);
        doc.To.AddRange(Mime.To);
        doc.Cc.AddRange(Mime.Cc);
        doc.Body = related;
        if (options.SaveAttachments && Mime.Attachments.Any())
        {
            var mixed = new Multipart("mixed") { related };
            foreach (var a in Mime.Attachments) mixed.Add(a);
            doc.Body = mixed;
        }
        doc.WriteTo(stream);
    }

    /// <summary>The HTML page: header lines (From, Sent, To, Cc, Subject) when asked for, then the body.</summary>
    string Page(bool header, bool fullFrom, bool fullTo, bool fullCc, bool embed)
    {
        var sb = new StringBuilder("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>")
            .Append(WebUtility.HtmlEncode(Subject)).Append("</title>\n</head>\n<body>\n");
        void Line(string title, string text) => sb.Append("<div class=\"headerLine\"><span class=\"headerLineTitle\">")
            .Append(title).Append("</span><span class=\"headerLineText\">").Append(WebUtility.HtmlEncode(text)).Append("</span></div>\n");
        if (header)
        {
            Line("From:", Names(Mime.From, fullFrom));
            Line("Sent:", Date == DateTime.MinValue ? "" : Date.ToString("dddd, MMMM d, yyyy h:mm tt", CultureInfo.InvariantCulture));
            Line("To:", Names(Mime.To, fullTo));
            if (Mime.Cc.Count > 0) Line("Cc:", Names(Mime.Cc, fullCc));
            Line("Subject:", Subject);
            sb.Append("<hr>\n");
        }
        string body;
        if (Mime.HtmlBody is { } html)
        {
            var m = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = m.Success ? m.Groups[1].Value : html;
        }
        else body = "<div style=\"white-space: pre-wrap\">" + WebUtility.HtmlEncode(Mime.TextBody ?? "") + "</div>";
        if (embed)
            foreach (var r in LinkedResources)
            {
                var uri = $"data:{r.ContentType.MediaType};base64,{Convert.ToBase64String(((MemoryStream)r.ContentStream).ToArray())}";
                body = Regex.Replace(body, "cid:" + Regex.Escape(r.ContentId.Trim('<', '>')) + "(?=[\"'])", uri.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
        return sb.Append(body).Append("\n</body>\n</html>\n").ToString();
    }

    static string Names(InternetAddressList list, bool complete) => string.Join("; ", list.Mailboxes.Select(m =>
        !complete || m.Address.Length == 0 ? (string.IsNullOrEmpty(m.Name) ? m.Address : m.Name)
        : string.IsNullOrEmpty(m.Name) ? m.Address : $"{m.Name} <{m.Address}>"));
}
