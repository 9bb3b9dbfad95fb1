// Stand-in for Aspose.Email: the Exchange (EWS) client. No server is called: the mailbox is a folder tree on this machine.
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Mapi;

namespace Aspose.Email.Clients
{
    public class OAuthNetworkCredential : NetworkCredential
    {
        public OAuthNetworkCredential(string userName, string accessToken) : base(userName, accessToken) { }
    }
}

namespace Aspose.Email.Clients.Exchange
{
    /// <summary>A mailbox folder; Uri is its path relative to the mailbox folder, with '/' separators.</summary>
    public class ExchangeFolderInfo
    {
        public string? Uri { get; internal set; }
        public string DisplayName { get; internal set; } = "";
    }

    /// <summary>The well-known folders' URIs (paths under the mailbox folder).</summary>
    public sealed class ExchangeMailboxInfo
    {
        internal const string Contacts = "root/Contacts";
        public string RootUri => "root";
        public string InboxUri => "root/Inbox";
        public string DraftsUri => "root/Drafts";
        public string OutboxUri => "root/Outbox";
        public string SentItemsUri => "root/Sent Items";
        public string JunkeMailsUri => "root/Junk Email";
        public string DeletedItemsUri => "root/Deleted Items";
        public string NotesUri => "root/Notes";
        public string TasksUri => "root/Tasks";
        public string JournalUri => "root/Journal";
        public string CalendarUri => "root/Calendar";
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public interface IEWSClient
    {
        int Timeout { get; set; }
        ExchangeMailboxInfo MailboxInfo { get; }
        /// <summary>The folder, or null when it does not exist (the mailbox has an archive when "archivemsgfolderroot" exists).</summary>
        ExchangeFolderInfo? GetFolderInfo(string folderUri);
        bool FolderExists(string parentFolderUri, string folderName, [MaybeNullWhen(false)] out ExchangeFolderInfo folderInfo);
        bool FolderExists(string parentFolderUri, string folderName);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
        List<ExchangeFolderInfo> ListSubFolders(string folderUri);
        /// <summary>Writes the message as an .eml file in the folder; returns the item's URI.</summary>
        string AppendMessage(string folderUri, MailMessage message);
        /// <summary>Writes the contact as a .vcf file in the Contacts folder; returns the item's URI.</summary>
        string CreateContact(MapiContact contact);
    }

    public static class EWSClient
    {
        /// <summary>The folder that holds the stand-in mailbox: $EWS_STANDIN_MAILBOX, else EwsStandInMailbox under local application data.</summary>
        internal const string MailboxVariable = "EWS_STANDIN_MAILBOX";

        /// <summary>A client on the local stand-in mailbox; the URL and the credentials are not used.</summary>
        public static IEWSClient GetEWSClient(string mailboxUri, NetworkCredential credentials)
        {
            var folder = Environment.GetEnvironmentVariable(MailboxVariable);
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EwsStandInMailbox");
            return new LocalMailboxClient(folder);
        }
    }

    internal sealed class LocalMailboxClient : IEWSClient
    {
        readonly string root;

        /// <summary>
        /// The well-known folders are created on disk when the client is built, so a new mailbox
        /// folder starts with them; the real client creates no folders when connecting.
        /// </summary>
        internal LocalMailboxClient(string folder)
        {
            root = Path.GetFullPath(folder);
            var info = MailboxInfo;
            foreach (var uri in new[] { info.InboxUri, info.DraftsUri, info.OutboxUri, info.SentItemsUri, info.JunkeMailsUri,
                info.DeletedItemsUri, info.NotesUri, info.TasksUri, info.JournalUri, info.CalendarUri + "/Birthdays", ExchangeMailboxInfo.Contacts })
                Directory.CreateDirectory(PathOf(uri));
        }

        /// <summary>
        /// Only stored: nothing in this stub reads it, whereas the real client uses it as the time
        /// limit for its requests to the server.
        /// </summary>
        public int Timeout { get; set; } = 100000;
        public ExchangeMailboxInfo MailboxInfo { get; } = new();

        string PathOf(string uri)
        {
            ArgumentNullException.ThrowIfNull(uri);
            var full = Path.GetFullPath(Path.Combine(root, uri.Replace('/', Path.DirectorySeparatorChar)));
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar))
                throw new ArgumentException($"Folder URI outside the mailbox: {uri}");
            return full;
        }

        ExchangeFolderInfo Info(string path) =>
            new() { Uri = Path.GetRelativePath(root, path).Replace(Path.DirectorySeparatorChar, '/'), DisplayName = Path.GetFileName(path) };

        string Existing(string uri) => Directory.Exists(PathOf(uri)) ? PathOf(uri) : throw new DirectoryNotFoundException($"No folder {uri}");

        public ExchangeFolderInfo? GetFolderInfo(string folderUri) =>
            Directory.Exists(PathOf(folderUri)) ? Info(PathOf(folderUri)) : null;

        public bool FolderExists(string parentFolderUri, string folderName, [MaybeNullWhen(false)] out ExchangeFolderInfo folderInfo)
        {
            var path = Path.Combine(Existing(parentFolderUri), StandIn.FileSafe(folderName, 200));
            folderInfo = Directory.Exists(path) ? Info(path) : null;
            return folderInfo != null;
        }

        public bool FolderExists(string parentFolderUri, string folderName) => FolderExists(parentFolderUri, folderName, out _);

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName) =>
            Info(Directory.CreateDirectory(Path.Combine(Existing(parentFolderUri), StandIn.FileSafe(folderName, 200))).FullName);

        public List<ExchangeFolderInfo> ListSubFolders(string folderUri) =>
            Directory.GetDirectories(Existing(folderUri)).Order(StringComparer.Ordinal).Select(Info).ToList();

        public string AppendMessage(string folderUri, MailMessage message) =>
            Write(Existing(folderUri), message.Subject, ".eml", StandIn.MimeBytes(message.Mime));

        public string CreateContact(MapiContact contact)
        {
            var vcf = new MemoryStream();
            contact.Save(vcf, ContactSaveFormat.VCard);
            return Write(Existing(ExchangeMailboxInfo.Contacts), contact.NameInfo?.DisplayName, ".vcf", vcf.ToArray());
        }

        string Write(string folder, string? name, string extension, byte[] data)
        {
            var stem = StandIn.FileSafe(string.IsNullOrWhiteSpace(name) ? "(no subject)" : name, 60);
            var path = Path.Combine(folder, stem + extension);
            for (int n = 2; File.Exists(path); n++) path = Path.Combine(folder, $"{stem} ({n}){extension}");
            File.WriteAllBytes(path, data);
            return Info(path).Uri!;
        }
    }
}
