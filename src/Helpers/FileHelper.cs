/*
 * Opens files and links with the system's default handler, and first saves a MAPI attachment into
 * its own temporary folder.
 */
using Aspose.Email.Mapi;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace BelveNia.Helpers;

public static class FileHelper
{
    /// <summary>
    /// The OS picks the handler; any failure is swallowed, and the returned task is already
    /// complete.
    /// </summary>
    public static Task OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
        }
        return Task.CompletedTask;
    }

    public static async Task SaveAndOpenAttachment(MapiAttachment attachment)
    {
        // A new GUID folder on each call keeps attachments with the same name apart.
        var folder = Path.Combine(Path.GetTempPath(), "NordeLix OST to PST Converter", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // GetFileName drops any directory part of the stored name; an empty result becomes
        // "Attachment".
        var filePath = Path.Combine(folder, Path.GetFileName(attachment.FileName) is { Length: > 0 } name ? name : "Attachment");

        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            attachment.Save(stream);
        }

        await OpenUrl(filePath);
    }
}
