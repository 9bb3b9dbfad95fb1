/*
 * Fills the notes list when a folder is chosen in the tree. It clears the view model's lists and
 * selection, reads the folder's messages from its PST file and turns them into NoteInfo items. It
 * then rebuilds the filtered list.
 */
using Avalonia.Controls;
using BelveNia.Models;
using BelveNia.ViewModels;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.IO;

namespace BelveNia.Views;

public partial class NoteView : UserControl
{
    public NoteView()
    {
        InitializeComponent();
    }

    private void TreeView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is NoteViewModel viewModel)
        {
            viewModel.Notes.Clear();
            viewModel.FilteredNotes.Clear();
            viewModel.SelectedNote = null;

            // A node without an entry ID loads nothing, so the lists stay empty.
            if (NotesFolderTree.SelectedItem is TreeNode selectedNode && !string.IsNullOrEmpty(selectedNode.EntryIdString))
            {
                // The file is opened read-only, and both the stream and the storage stay open
                // until every message is converted.
                using (var fileStream = new FileStream(selectedNode.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var pst = PersonalStorage.FromStream(fileStream))
                {
                    foreach (MapiMessage message in pst.GetFolderById(selectedNode.EntryIdString).EnumerateMapiMessages())
                        viewModel.Notes.Add(NoteInfo.FromMapiMessage(message));
                }
            }

            viewModel.UpdateNotes();
        }
    }
}
