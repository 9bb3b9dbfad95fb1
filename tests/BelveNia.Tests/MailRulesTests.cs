using Aspose.Email.Storage.Pst;
using Avalonia.Headless.XUnit;
using BelveNia.Services;
using BelveNia.ViewModels;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using MessageInfo = BelveNia.Models.MessageInfo;

namespace BelveNia.Tests;

public class MailRulesTests
{
    [Fact]
    public void Initials_take_the_first_letters_of_the_first_two_words()
    {
        Assert.Equal("DR", MessageInfo.GetInitials("dana  reyes"));
        Assert.Equal("AM", MessageInfo.GetInitials("Anna Maria van Dijk"));
        Assert.Equal("P", MessageInfo.GetInitials("Priya"));
        Assert.Equal("", MessageInfo.GetInitials(""));
    }

    [AvaloniaFact]
    public async Task Mail_folders_come_from_IPM_SUBTREE_or_else_the_root_without_system_and_item_folders()
    {
        var service = new OSTDataService();
        var sample = await service.GetEmailFoldersAsync(TestApp.SampleOst);
        Assert.Equal(["Inbox", "Sent Items", "Drafts", "Deleted Items"], sample.Select(f => f.DisplayName));

        // A backup PST: the folders sit under the root, with no IPM_SUBTREE; a user's folder may hold a system folder's word.
        var backup = Store("Inbox", "IPF.Note", "RSS Feeds", "IPF.Note", "Archive", "", "Calendar", "IPF.Appointment", "Files 2025", "IPF.Note");
        Assert.Equal(["Inbox", "Archive", "Files 2025"], (await service.GetEmailFoldersAsync(backup)).Select(f => f.DisplayName));

        // A PST with a single folder under its root, in the mail tree and in the Export window's tree.
        var single = Store("Inbox", "IPF.Note");
        Assert.Equal(["Inbox"], (await service.GetEmailFoldersAsync(single)).Select(f => f.DisplayName));
        var export = new ExportWindowViewModel(new ObservableCollection<string>());
        await export.CreateTreeAsync(single);
        await export.CreateTreeAsync(backup);
        Assert.Equal(["Inbox"], export.Nodes[0].Nodes.Select(n => n.Name));
        Assert.Equal(["Inbox", "Archive", "Calendar", "Files 2025"], export.Nodes[1].Nodes.Select(n => n.Name));
    }

    // A PST in the stand-in's format with these folders (name, container class) under its root.
    static string Store(params string[] folders)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Backup.pst");
        using var stream = File.Create(path);
        using var pst = PersonalStorage.Create(stream, FileFormatVersion.Unicode);
        for (int i = 0; i < folders.Length; i += 2)
            pst.RootFolder.AddSubFolder(folders[i], folders[i + 1]);
        return path;
    }
}
