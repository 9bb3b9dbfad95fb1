/*
 * Reads an Outlook storage file and returns the folders of one item kind: mail, calendar,
 * contacts, tasks or notes. Each public method opens its own read-only stream, loads it with
 * Aspose's PersonalStorage, picks a starting folder, and keeps the folders whose container class
 * or display name fits that kind. No state is shared between calls except the fixed exclusion list
 * built by the constructor, which only the mail method consults. The methods contain no await, so
 * all reading happens before the returned task completes.
 */
using Aspose.Email.Storage.Pst;

using BelveNia.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BelveNia.Services;

public class OSTDataService : IOSTDataService
{
    /// <summary>
    /// Folder names that GetEmailFoldersAsync drops, compared case-insensitively; filled once in
    /// the constructor.
    /// </summary>
    List<string> TFolders;

    public async Task<IEnumerable<FolderInfo>> GetEmailFoldersAsync(string pstFilePath)
    {
        var emailFolders = new List<FolderInfo>();
        // FileShare.Read lets other readers keep the file open while it is scanned; the stream and
        // the storage are disposed when the method leaves these blocks.
        using (var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (var pst = PersonalStorage.FromStream(fileStream))
            {
                var isBackupPst = pst.RootFolder.GetSubFolders().ElementAtOrDefault(1);

                FolderInfo selectedFolder;

                // Start under the IPM_SUBTREE child of the root's second subfolder when that chain
                // resolves; ?? falls back to the storage root whenever it yields null, e.g. when
                // the root has fewer than two subfolders.
                selectedFolder = isBackupPst?.GetSubFolder("IPM_SUBTREE") ?? pst.RootFolder;
                foreach (var folder in selectedFolder.EnumerateFolders())
                {
                    // Strips the "(This computer only)" text and trims before matching, so "Sync
                    // Issues (This computer only)" equals "Sync Issues" and is skipped.
                    if (TFolders.Any(f => folder.DisplayName.Replace("(This computer only)", "").Trim().Equals(f, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    // Mail folders are those with class IPF.Note or IPF.Imap, or with an empty
                    // class string; a null class matches none of these.
                    if (folder.ContainerClass == "IPF.Note" || folder.ContainerClass == "IPF.Imap" || folder.ContainerClass == "")
                    {
                        // The name test is a case-sensitive substring check, so a folder named "My
                        // Notes" is dropped while "my notes" is kept.
                        if (!folder.DisplayName.Contains("Contacts") && !folder.DisplayName.Contains("Calendar") && !folder.DisplayName.Contains("Tasks") && !folder.DisplayName.Contains("Notes") && !folder.DisplayName.Contains("Journal"))
                            emailFolders.Add(folder);
                    }
                }
            }
        }

        return emailFolders;
    }

    public async Task<IEnumerable<FolderInfo>> GetCalendarFoldersAsync(string pstFilePath)
    {
        var emailFolders = new List<FolderInfo>();
        using (var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (var pst = PersonalStorage.FromStream(fileStream))
            {
                var isBackupPst = pst.RootFolder.GetSubFolders().ElementAtOrDefault(1);
                FolderInfo selectedFolder;
                selectedFolder = isBackupPst?.GetSubFolder("IPM_SUBTREE") ?? pst.RootFolder;

                foreach (var folder in selectedFolder.EnumerateFolders())
                {
                    // Either test suffices: any IPF.Appointment folder, or any folder whose name
                    // contains "Calendar" with that exact casing, whatever its class.
                    if (folder.ContainerClass == "IPF.Appointment" || folder.DisplayName.Contains("Calendar"))
                        emailFolders.Add(folder);
                }
            }
        }
        return emailFolders;
    }

    public async Task<IEnumerable<FolderInfo>> GetContactFoldersAsync(string pstFilePath)
    {
        var emailFolders = new List<FolderInfo>();
        using (var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (var pst = PersonalStorage.FromStream(fileStream))
            {
                var isBackupPst = pst.RootFolder.GetSubFolders().ElementAtOrDefault(1);

                FolderInfo selectedFolder;

                selectedFolder = isBackupPst?.GetSubFolder("IPM_SUBTREE") ?? pst.RootFolder;
                foreach (var folder in selectedFolder.EnumerateFolders())
                {
                    // Same rule as calendars: IPF.Contact class or a case-sensitive "Contacts"
                    // substring in the name.
                    if (folder.ContainerClass == "IPF.Contact" || folder.DisplayName.Contains("Contacts"))
                        emailFolders.Add(folder);
                }
            }
        }
        return emailFolders;
    }

    public async Task<IEnumerable<FolderInfo>> GetTaskFoldersAsync(string pstFilePath)
    {
        var emailFolders = new List<FolderInfo>();
        using (var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (var pst = PersonalStorage.FromStream(fileStream))
            {
                var isBackupPst = pst.RootFolder.GetSubFolders().ElementAtOrDefault(1);
                FolderInfo selectedFolder;
                selectedFolder = isBackupPst?.GetSubFolder("IPM_SUBTREE") ?? pst.RootFolder;

                foreach (var folder in selectedFolder.EnumerateFolders())
                {
                    // IPF.Task class or "Tasks" in the name; unlike the mail method, no exclusion
                    // list is applied here.
                    if (folder.ContainerClass == "IPF.Task" || folder.DisplayName.Contains("Tasks"))
                        emailFolders.Add(folder);
                }
            }
        }
        return emailFolders;
    }

    public async Task<IEnumerable<FolderInfo>> GetNoteFoldersAsync(string pstFilePath)
    {
        var emailFolders = new List<FolderInfo>();
        using (var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (var pst = PersonalStorage.FromStream(fileStream))
            {
                var isBackupPst = pst.RootFolder.GetSubFolders().ElementAtOrDefault(1);

                FolderInfo selectedFolder;

                selectedFolder = isBackupPst?.GetSubFolder("IPM_SUBTREE") ?? pst.RootFolder;

                foreach (var folder in selectedFolder.EnumerateFolders())
                {
                    // IPF.StickyNote class or "Notes" in the name, so an IPF.Note folder named
                    // "Notes" lands here, the same folder the mail method drops.
                    if (folder.ContainerClass == "IPF.StickyNote" || folder.DisplayName.Contains("Notes"))
                        emailFolders.Add(folder);
                }
            }
        }
        return emailFolders;
    }
    public OSTDataService()
    {
        // Entries are bare names; GetEmailFoldersAsync removes the local-only suffix from folder
        // names before comparing against them.
        TFolders =
    [
        "Local Failures",
        "Quick Step Settings",
        "RSS Feeds",
        "Sync Issues",
        "Yammer Root",
        "Conflicts",
        "Server Failures",
        "Clutter",
        "Conversation Action Settings",
        "Files",
        "PersonMetadata"
    ];
    }
}
