/*
 * Builds a checkable folder tree for each PST path passed in and holds the user's export choices
 * for the export dialog. The constructor sets the defaults, then starts CreateTreeAsync for each
 * file without awaiting it, so root nodes are added to Nodes as each load finishes.
 * CreateTreeAsync opens the file, picks its top-level folder list and skips system folders by
 * name. It then recurses through CreateDirectoryNodeAsync, which maps display names to icon keys
 * and container classes to folder types. IsAnyNodeChecked walks the finished tree to find any
 * checked node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Aspose.Email.Storage.Pst;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelveNia.Models;
using Path = System.IO.Path;

namespace BelveNia.ViewModels
{
    internal partial class ExportWindowViewModel : ViewModelBase
    {
        public ObservableCollection<TreeNode> Nodes { get; set; } = new ObservableCollection<TreeNode>();
        public ObservableCollection<string> PstFiles { get; set; } = new ObservableCollection<string>();
        public List<string> Subjects { get; set; }

        [ObservableProperty]
        private bool isChecked;
        [ObservableProperty]
        private bool isDateFilterChecked;
        [ObservableProperty]
        public string destinationPath;
        [ObservableProperty]
        public string exportFormat;
        [ObservableProperty]
        public string selectedConvention;
        [ObservableProperty]
        private bool isDemo;
        [ObservableProperty]
        private DateTimeOffset? startDate;
        [ObservableProperty]
        private DateTimeOffset? endDate;
        
        public ExportWindowViewModel(ObservableCollection<string> pstFile)
        {
            ExportFormat = "pst";

            // Naming conventions offered to the user; the first one, "Subject", becomes the
            // default selection on the next lines.
            Subjects = new List<string> { "Subject", "Subject+Date(YYYY-MM-DD)", "Subject+Date(DD-MM-YYYY)", "Date(YYYY-MM-DD)+Subject", "From+Subject+Date(DD-MM-YYYY)", "From+Subject+Date(YYYY-MM-DD)", "Date(DD-MM-YYYY)+From+Subject", "Date(YYYY-MM-DD)+From+Subject", "Unique Id" };
            PstFiles = pstFile;
            SelectedConvention = Subjects.FirstOrDefault();

            foreach (var file in PstFiles)
            {
                // The discarded task lets the constructor return at once, and each file's root
                // appears only once its load has finished.
                _ = CreateTreeAsync(file);
            }

        }
        /// <summary>
        /// The toolkit generates DestinationPathFolderCommand. A cancelled dialog returns null or
        /// empty, which leaves DestinationPath unchanged.
        /// </summary>
        [RelayCommand]
        public async void DestinationPathFolder()
        {
            var folderDialog = new OpenFolderDialog();
            string selectedFolder = await folderDialog.ShowAsync(new Window());

            if (!string.IsNullOrEmpty(selectedFolder))
            {
                DestinationPath = selectedFolder;
                return;
            }
        }
        [RelayCommand]
        public void ExportOptionChanged(string exportOption)
        {
            ExportFormat = exportOption;
        }
        public async Task CreateTreeAsync(string PSTFilePath)
        {
            // Top-level folders with these names are left out of the tree. The comparison ignores
            // case and drops "(This computer only)" first. Subfolders with the same names deeper
            // in the tree are not filtered.
            List<string> TFolders = new List<string> {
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
            };

            // The root stands for the whole file: its entry id is empty and its count is 0, and
            // only the file name without extension is shown.
            TreeNode RootNode = new TreeNode(Path.GetFileNameWithoutExtension(PSTFilePath), PSTFilePath, "", 0, "PersonMailRegular", true, false, "");
            RootNode.File = PSTFilePath;

            // FileShare.Read lets other readers open the same file meanwhile. The PST object is
            // disposed before the stream it reads from.
            using (FileStream stream = new FileStream(PSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Task.Run keeps the parsing off the calling thread.
                using (var PST = await Task.Run(() => Aspose.Email.Storage.Pst.PersonalStorage.FromStream(stream)))
                {

                    // Tries the root's second subfolder and its IPM_SUBTREE. If the root has fewer
                    // than two subfolders, or no IPM_SUBTREE exists, the root's own folders are
                    // used instead.
                    var Folders = PST.RootFolder.GetSubFolders().ElementAtOrDefault(1)?.GetSubFolder("IPM_SUBTREE")?.EnumerateFolders() ??
                    PST.RootFolder.EnumerateFolders();

                    foreach (FolderInfo folder in Folders)
                    {
                        // For example, "Sync Issues (This computer only)" trims to "Sync Issues"
                        // and is skipped, while "Inbox" is kept.
                        if (!TFolders.Any(f => folder.DisplayName.Replace("(This computer only)", "").Trim().Equals(f, StringComparison.OrdinalIgnoreCase)))
                        {
                            await CreateDirectoryNodeAsync(folder, RootNode, PSTFilePath);
                        }
                    }
                }
            }

            // The root is added only after its whole subtree is built, so the view never shows a
            // partly built file.
            Nodes.Add(RootNode);
        }

        public async Task CreateDirectoryNodeAsync(FolderInfo parentFolder, TreeNode parentNode, string PSTFilePath)
        {

            // The label drops "(This computer only)" without trimming, so a trailing space can
            // remain. The icon lookup uses the raw name, so such folders get the default icon.
            TreeNode directoryNode = new TreeNode(parentFolder.DisplayName.Replace("(This computer only)", ""), PSTFilePath, parentFolder.EntryIdString, parentFolder.ContentCount,
                GetFolderIcon(parentFolder.DisplayName), true, true, GetFolderType(parentFolder.ContainerClass));

            // Each node is attached to its parent before its children are built, giving a
            // depth-first build in folder order.
            parentNode.Nodes.Add(directoryNode);
            if (parentFolder.HasSubFolders)
            {
                foreach (FolderInfo subFolder in parentFolder.GetSubFolders())
                {
                    await CreateDirectoryNodeAsync(subFolder, directoryNode, PSTFilePath);
                }
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so "inbox" falls through to "FolderRegular".
        /// </summary>
        private string GetFolderIcon(string folderName)
        {
            switch (folderName)
            {
                case "Inbox":
                    return "MailInboxRegular";
                case "Sent":
                    return "SendRegular";
                case "Sent Items":
                    return "SendRegular";
                case "Outbox":
                    return "MailOutboxRegular";
                case "Drafts":
                    return "DraftsRegular";
                case "Deleted Items":
                    return "DeleteRegular";
                case "Junk E-mail":
                    return "FolderJunkRegular";
                case "Contacts":
                    return "ContactsRegular";
                case "Calendar":
                    return "CalendarRegular";
                case "Tasks":
                    return "TaskListRegular";
                case "Notes":
                    return "NoteRegular";
                case "Journals":
                    return "NotebookRegular";
                default:
                    return "FolderRegular";
            }
        }
        public string GetFolderType(string containerClass)
        {
            // Lowercasing makes the match case-insensitive; "IPF.Note" gives "Mail". A null class
            // and suffixed classes such as "IPF.Note.Custom" fall to the default.
            switch (containerClass?.ToLower())
            {
                case "ipf.note":
                    return "Mail";
                case "ipf.contact":
                    return "Contacts";
                case "ipf.appointment":
                    return "Calendar";
                case "ipf.task":
                    return "Tasks";
                case "ipf.stickynote":
                    return "Notes";

                default:
                    return "FolderRegular";
            }
        }
        public bool IsAnyNodeChecked(ObservableCollection<TreeNode> nodes)
        {
            // Recursive and short-circuiting: a node's children are visited only when the node
            // itself is unchecked. An empty collection returns false.
            return nodes.Any(node => node.IsChecked || IsAnyNodeChecked(node.Nodes));
        }
    }
}
