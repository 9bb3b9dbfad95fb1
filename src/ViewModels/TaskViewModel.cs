/*
 * Backs a task view: a folder tree built from the storage file's task folders, and a task list
 * narrowed by FilterText. PopulateTree asks IOSTDataService for the folders and OSTHelper for a
 * root node, then resets the task list and selection. FilteredTasks mirrors Tasks through
 * ApplyFilter, which reruns whenever FilterText changes.
 */
using Aspose.Email.Storage.Pst;

using CommunityToolkit.Mvvm.ComponentModel;

using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelveNia.ViewModels;

public partial class TaskViewModel : ViewModelBase
{
    readonly IOSTDataService _pstDataService;

    [ObservableProperty]
    private string _filterText;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private TreeNode _selectedNode;

    [ObservableProperty]
    private TaskInfo _selectedTask;

    public ObservableCollection<TreeNode> Nodes { get; set; } = [];

    public ObservableCollection<TaskInfo> Tasks { get; set; } = [];
    public ObservableCollection<TaskInfo> FilteredTasks { get; } = [];


    public TaskViewModel(IOSTDataService pstDataService)
    {
        _pstDataService = pstDataService;
        FilterText = "";
        ApplyFilter();
    }

    public async Task PopulateTree(string OstFilePath)
    {
        if (!string.IsNullOrEmpty(OstFilePath))
        {
            var folderInfoList = await _pstDataService.GetTaskFoldersAsync(OstFilePath);
            var rootNode = await OSTHelper.PopulateTreeAsync(OstFilePath, folderInfoList);
            // Appends rather than replaces, so each call with a non-empty path adds another root
            // to Nodes.
            Nodes.Add(rootNode);

            SelectedNode = null;

            Tasks.Clear();
            FilteredTasks.Clear();
            OnPropertyChanged(nameof(FilteredTasks));

            SelectedTask = null;
            // The first child is selected only when the root has children; SelectedTask then takes
            // the first filtered task if the list is non-empty at that moment.
            if (rootNode.Nodes.Count > 0)
            {
                SelectedNode = rootNode.Nodes[0];

                if (FilteredTasks.Count > 0)
                    SelectedTask = FilteredTasks[0];
            }
        }
    }

    private void ApplyFilter()
    {
        // Case-insensitive substring match on Subject, sorted by Subject; an empty FilterText
        // matches every task.
        var filteredItems = Tasks.Where(p =>
            p.Subject.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
                               .OrderBy(p => p.Subject)
                               .ToList();

        FilteredTasks.Clear();
        foreach (var item in filteredItems)
        {
            FilteredTasks.Add(item);
        }
    }

    /// <summary>
    /// Copies Tasks into FilteredTasks in their current order without clearing it first or applying
    /// FilterText, then selects the first entry.
    /// </summary>
    public void UpdateTasks()
    {
        foreach (var item in Tasks)
            FilteredTasks.Add(item);

        if (FilteredTasks.Count > 0)
            SelectedTask = FilteredTasks[0];
        OnPropertyChanged(nameof(FilteredTasks));
    }
    
    partial void OnFilterTextChanged(string value)
    {
        ApplyFilter();
    }
}
