// Stand-in for Aspose.Email: PersonalStorage on its own JSON file format (no PST/OST parsing).
using System.Text.Json;
using Aspose.Email.Mapi;
using Aspose.Email.Tools.Search;

namespace Aspose.Email.Storage.Pst;

public enum FileFormatVersion { Unicode }

public sealed class StorageProcessedEventArgs : EventArgs
{
    internal StorageProcessedEventArgs(string fileName) => FileName = fileName;
    public string FileName { get; }
}

/// <summary>A message's place in a folder, as GetContents lists it.</summary>
public sealed class MessageInfo
{
    internal MessageInfo(string entryId, string subject) { EntryIdString = entryId; Subject = subject; }
    public string EntryIdString { get; }
    public string Subject { get; }
}

public class MessageInfoCollection : List<MessageInfo> { }

// The file: one JSON document. Entry ids are the file's tag (8 hex digits) + a counter (8 hex digits).
internal sealed class StoreFile
{
    public string Format { get; set; } = StoreFormat;
    public int Version { get; set; } = 1;
    public string Tag { get; set; } = "";
    public long NextId { get; set; } = 1;
    public StoreFolder Root { get; set; } = new();
    internal const string StoreFormat = "BelveNia stand-in personal storage";
}

internal sealed class StoreFolder
{
    public string EntryId { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string ContainerClass { get; set; } = "";
    public List<StoreFolder> Folders { get; set; } = new();
    public List<StoreMessage> Messages { get; set; } = new();
    internal IEnumerable<StoreFolder> Tree() => Folders.SelectMany(f => f.Tree()).Prepend(this);
}

internal sealed class StoreMessage
{
    public string EntryId { get; set; } = "";
    public MapiMessage Message { get; set; } = new();
}

public sealed class PersonalStorage : IDisposable
{
    readonly StoreFile file;
    readonly Stream? stream;
    readonly long start;
    readonly string? path;
    bool disposed;

    PersonalStorage(StoreFile file, Stream? stream, string? path)
    {
        this.file = file; this.stream = stream; this.path = path;
        start = stream is { CanSeek: true } ? stream.Position : 0;
    }

    /// <summary>Raised by SplitInto once for each part written.</summary>
    public event EventHandler<StorageProcessedEventArgs>? StorageProcessed;

    public static PersonalStorage FromStream(Stream stream) => new(Read(stream), stream, null);

    public static PersonalStorage FromFile(string path)
    {
        using var s = File.OpenRead(path);
        return new PersonalStorage(Read(s), null, path);
    }

    /// <summary>A new, empty storage written to the stream at once and after every change.</summary>
    public static PersonalStorage Create(Stream stream, FileFormatVersion version)
    {
        var storage = new PersonalStorage(new StoreFile { Tag = Random.Shared.Next().ToString("X8") }, stream, null);
        return storage.Change(() => { storage.file.Root.EntryId = storage.NewId(); return storage; });
    }

    static StoreFile Read(Stream s)
    {
        StoreFile? f;
        try { f = JsonSerializer.Deserialize<StoreFile>(s, StandIn.Json); }
        catch (JsonException e) { throw new InvalidDataException("Not a stand-in storage file (JSON expected).", e); }
        if (f?.Format != StoreFile.StoreFormat) throw new InvalidDataException("Not a stand-in storage file.");
        return f;
    }

    public FolderInfo RootFolder => new(this, file.Root);

    public FolderInfo GetFolderById(string entryIdString) =>
        new(this, file.Root.Tree().FirstOrDefault(f => Same(f.EntryId, entryIdString))
            ?? throw new ArgumentException($"No folder with entry id {entryIdString}."));

    public FolderInfo GetFolderById(byte[] entryId) => GetFolderById(Convert.ToHexString(entryId));

    public MapiMessage ExtractMessage(string entryId) => Copy(Find(entryId));

    public MapiMessage ExtractMessage(MessageInfo messageInfo) => ExtractMessage(messageInfo.EntryIdString);

    /// <summary>The attachments of the message with this entry id.</summary>
    public MapiAttachmentCollection ExtractAttachments(string entryId) => Copy(Find(entryId)).Attachments;

    StoreMessage Find(string entryId) =>
        file.Root.Tree().SelectMany(f => f.Messages).FirstOrDefault(m => Same(m.EntryId, entryId))
        ?? throw new ArgumentException($"No message with entry id {entryId}.");

    static bool Same(string a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>A copy that stays usable after the storage is disposed.</summary>
    internal static MapiMessage Copy(StoreMessage m)
    {
        var copy = StandIn.Clone(m.Message);
        for (int i = 0; i < copy.Attachments.Count; i++) copy.Attachments[i].ItemId = $"{m.EntryId}-{i}";
        return copy;
    }

    internal string NewId() => file.Tag + (file.NextId++).ToString("X8");

    /// <summary>Makes a change and writes the whole file at once.</summary>
    internal T Change<T>(Func<T> change)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        if (path == null && stream is not { CanWrite: true, CanSeek: true })
            throw new InvalidOperationException("The storage was opened from a read-only stream.");
        var result = change();
        Commit();
        return result;
    }

    void Commit()
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(file, StandIn.Json);
        if (path != null) { File.WriteAllBytes(path, bytes); return; }
        stream!.Position = start;
        stream.Write(bytes);
        stream.SetLength(start + bytes.Length);
        stream.Flush();
    }

    /// <summary>Writes parts of at most maxPartBytes each into the folder: every part has the whole folder tree and some of the messages.</summary>
    public void SplitInto(long maxPartBytes, string outputDirectory)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        Directory.CreateDirectory(outputDirectory);
        var name = Path.GetFileNameWithoutExtension(path ?? (stream as FileStream)?.Name ?? "PersonalStorage");
        var messages = file.Root.Tree().SelectMany(f => f.Messages.Select(m => (Folder: f.EntryId, Message: m,
            Size: JsonSerializer.SerializeToUtf8Bytes(m, StandIn.Json).Length + 1L))).ToList();
        long skeleton = JsonSerializer.SerializeToUtf8Bytes(Part([]), StandIn.Json).Length;
        if (messages.Any(m => skeleton + m.Size > maxPartBytes) || skeleton > maxPartBytes)
            throw new ArgumentOutOfRangeException(nameof(maxPartBytes), "A part of this size cannot hold the folder tree and one message.");
        var current = new List<(string Folder, StoreMessage Message)>();
        long size = skeleton;
        int count = 0;
        void Flush()
        {
            var partPath = Path.Combine(outputDirectory, $"{name}_part{++count}.pst");
            File.WriteAllBytes(partPath, JsonSerializer.SerializeToUtf8Bytes(Part(current), StandIn.Json));
            StorageProcessed?.Invoke(this, new StorageProcessedEventArgs(partPath));
            current.Clear();
            size = skeleton;
        }
        foreach (var m in messages)
        {
            if (current.Count > 0 && size + m.Size > maxPartBytes) Flush();
            current.Add((m.Folder, m.Message));
            size += m.Size;
        }
        if (current.Count > 0 || count == 0) Flush();
    }

    StoreFile Part(List<(string Folder, StoreMessage Message)> messages)
    {
        StoreFolder Shape(StoreFolder f) => new()
        {
            EntryId = f.EntryId, DisplayName = f.DisplayName, ContainerClass = f.ContainerClass,
            Folders = f.Folders.Select(Shape).ToList(),
            Messages = messages.Where(m => m.Folder == f.EntryId).Select(m => m.Message).ToList(),
        };
        return new StoreFile { Tag = file.Tag, NextId = file.NextId, Root = Shape(file.Root) };
    }

    /// <summary>Everything has been written already; the stream stays open (it is the caller's).</summary>
    public void Dispose() => disposed = true;
}

public sealed class FolderInfo
{
    readonly PersonalStorage storage;
    readonly StoreFolder folder;
    internal FolderInfo(PersonalStorage storage, StoreFolder folder) { this.storage = storage; this.folder = folder; }

    public string DisplayName => folder.DisplayName;
    /// <summary>Such as IPF.Note or IPF.Appointment; empty (never null) when the folder has none.</summary>
    public string ContainerClass => folder.ContainerClass ?? "";
    public string EntryIdString => folder.EntryId;
    public byte[] EntryId => Convert.FromHexString(folder.EntryId);
    public int ContentCount => folder.Messages.Count;
    public bool HasSubFolders => folder.Folders.Count > 0;

    public List<FolderInfo> GetSubFolders() => EnumerateFolders().ToList();

    /// <summary>The direct subfolder of that name (case ignored), or null.</summary>
    public FolderInfo? GetSubFolder(string name) =>
        EnumerateFolders().FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Direct subfolders only.</summary>
    public IEnumerable<FolderInfo> EnumerateFolders() => folder.Folders.ToArray().Select(f => new FolderInfo(storage, f));

    public IEnumerable<MapiMessage> EnumerateMapiMessages() => folder.Messages.ToArray().Select(PersonalStorage.Copy);

    public MessageInfoCollection GetContents() => Contents(folder.Messages);

    public MessageInfoCollection GetContents(MailQuery query) => Contents(folder.Messages.Where(m => query.Matches(m.Message)));

    public MessageInfoCollection GetContents(int startIndex, int count) => Contents(folder.Messages.Skip(startIndex).Take(count));

    static MessageInfoCollection Contents(IEnumerable<StoreMessage> messages)
    {
        var list = new MessageInfoCollection();
        list.AddRange(messages.Select(m => new MessageInfo(m.EntryId, m.Message.Subject)));
        return list;
    }

    public FolderInfo AddSubFolder(string name) => AddSubFolder(name, "");

    public FolderInfo AddSubFolder(string name, string containerClass)
    {
        if (GetSubFolder(name) != null) throw new InvalidOperationException($"Folder \"{name}\" already exists in \"{DisplayName}\".");
        return storage.Change(() =>
        {
            var f = new StoreFolder { EntryId = storage.NewId(), DisplayName = name, ContainerClass = containerClass ?? "" };
            folder.Folders.Add(f);
            return new FolderInfo(storage, f);
        });
    }

    /// <summary>Stores a copy of the message; returns its new entry id.</summary>
    public string AddMessage(MapiMessage message)
    {
        var copy = StandIn.Clone(message);
        return storage.Change(() =>
        {
            var m = new StoreMessage { EntryId = storage.NewId(), Message = copy };
            folder.Messages.Add(m);
            return m.EntryId;
        });
    }
}
