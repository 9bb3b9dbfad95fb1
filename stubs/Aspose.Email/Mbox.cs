// Stand-in for Aspose.Email: an mboxrd writer (From_ line per message, ">From " quoting).
using System.Globalization;
using System.Text;

namespace Aspose.Email.Storage.Mbox;

public sealed class MboxrdStorageWriter : IDisposable
{
    readonly Stream stream;

    /// <summary>Creates the file, or adds to its end when append is true.</summary>
    public MboxrdStorageWriter(string path, bool append) =>
        stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);

    public void WriteMessage(MailMessage message)
    {
        var sender = message.Mime.From.Mailboxes.FirstOrDefault()?.Address is { Length: > 0 } a ? a : "MAILER-DAEMON";
        var d = (message.Date == DateTime.MinValue ? DateTime.UtcNow : message.Date.ToUniversalTime());
        var fromLine = $"From {sender} {d.ToString("ddd MMM", CultureInfo.InvariantCulture)} {d.Day,2} {d.ToString("HH:mm:ss yyyy", CultureInfo.InvariantCulture)}\n";
        var body = StandIn.MimeBytes(message.Mime, unixNewLines: true);
        var output = new MemoryStream();
        output.Write(Encoding.ASCII.GetBytes(fromLine));
        for (int i = 0; i < body.Length;)
        {
            int end = Array.IndexOf(body, (byte)'\n', i);
            end = end < 0 ? body.Length : end + 1;
            int j = i;
            while (j < end && body[j] == '>') j++;
            if (end - j >= 5 && Encoding.ASCII.GetString(body, j, 5) == "From ") output.WriteByte((byte)'>');
            output.Write(body, i, end - i);
            i = end;
        }
        if (body.Length > 0 && body[^1] != '\n') output.WriteByte((byte)'\n');
        output.WriteByte((byte)'\n');
        lock (stream) { output.WriteTo(stream); stream.Flush(); }
    }

    public void Dispose() => stream.Dispose();
}
