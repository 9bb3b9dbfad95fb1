/*
 * Fills the task list when a folder is chosen in the tree. It clears the view model's lists and
 * selection, reads the folder's messages from its PST file and turns them into TaskInfo items. It
 * then rebuilds the filtered list.
 */
using Avalonia.Controls;
using BelveNia.Models;
using BelveNia.ViewModels;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.IO;

namespace BelveNia.Views;

public partial class TaskView : UserControl
{
    public TaskView()
    {
        InitializeComponent();
    }

    private void TreeView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is TaskViewModel viewModel)
        {
            viewModel.Tasks.Clear();
            viewModel.FilteredTasks.Clear();
            viewModel.SelectedTask = null;

            // A node without an entry ID loads nothing, so the lists stay empty.
            if (TasksFolderTree.SelectedItem is TreeNode selectedNode && !string.IsNullOrEmpty(selectedNode.EntryIdString))
            {
                // The file is opened read-only, and both the stream and the storage stay open
                // until every message is converted.
                using (var fileStream = new FileStream(selectedNode.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var pst = PersonalStorage.FromStream(fileStream))
                {
                    foreach (MapiMessage message in pst.GetFolderById(selectedNode.EntryIdString).EnumerateMapiMessages())
                        viewModel.Tasks.Add(TaskInfo.FromMapiMessage(message));
                }
            }

            viewModel.UpdateTasks();
        }
    }
}
