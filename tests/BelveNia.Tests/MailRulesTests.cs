using Aspose.Email.Storage.Pst;
using BelveNia.Services;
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

    [Fact]
    public async Task Mail_folders_come_from_IPM_SUBTREE_or_else_the_root_without_system_and_item_folders()
    {
        var service = new OSTDataService();
        var sample = await service.GetEmailFoldersAsync(TestApp.SampleOst);
        Assert.Equal(["Inbox", "Sent Items", "Drafts", "Deleted Items"], sample.Select(f => f.DisplayName));

        // A backup PST: the folders sit under the root, with no IPM_SUBTREE.
        var backup = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Backup.pst");
        using (var stream = File.Create(backup))
        using (var pst = PersonalStorage.Create(stream, FileFormatVersion.Unicode))
        {
            pst.RootFolder.AddSubFolder("Inbox", "IPF.Note");
            pst.RootFolder.AddSubFolder("RSS Feeds", "IPF.Note");
            pst.RootFolder.AddSubFolder("Archive", "");
            pst.RootFolder.AddSubFolder("Calendar", "IPF.Appointment");
        }
        Assert.Equal(["Inbox", "Archive"], (await service.GetEmailFoldersAsync(backup)).Select(f => f.DisplayName));
    }
}
