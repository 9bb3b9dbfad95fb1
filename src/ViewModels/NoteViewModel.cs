using CommunityToolkit.Mvvm.ComponentModel;

using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelveNia.ViewModels;

public partial class NoteViewModel : ViewModelBase
{
    readonly IOSTDataService _pstDataService;

    [ObservableProperty]
    private string _filterText;

    [ObservableProperty]
    private TreeNode _selectedNode;

    [ObservableProperty]
    private NoteInfo _selectedNote;

    public ObservableCollection<TreeNode> Nodes { get; set; } = [];

    public ObservableCollection<NoteInfo> Notes { get; set; } = [];
    public ObservableCollection<NoteInfo> FilteredNotes { get; } = [];

    public NoteViewModel(IOSTDataService pstDataService)
    {
        _pstDataService = pstDataService;
        // Assigning through the property runs OnFilterTextChanged on the empty Notes and keeps
        // FilterText non-null for Contains.
        FilterText = "";
    }

    public async Task PopulateTree(string OstFilePath)
    {
        if (!string.IsNullOrEmpty(OstFilePath))
        {
            var folderInfoList = await _pstDataService.GetNoteFoldersAsync(OstFilePath);
            var rootNode = await OSTHelper.PopulateTreeAsync(OstFilePath, folderInfoList);
            Nodes.Add(rootNode);

            // Reset before choosing the first child folder, so a root with no children ends with
            // nothing selected.
            SelectedNode = null;
            if (rootNode.Nodes.Count > 0)
                SelectedNode = rootNode.Nodes[0];
        }
    }

    private void ApplyFilter()
    {
        // An empty FilterText matches every note. Results are ordered by Subject.
        var filteredItems = Notes.Where(p =>
            p.Subject.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
                               .OrderBy(p => p.Subject)
                               .ToList();

        FilteredNotes.Clear();
        foreach (var item in filteredItems)
        {
            FilteredNotes.Add(item);
        }
    }

    public void UpdateNotes()
    {
        ApplyFilter();

        // A note is chosen only when at least one passes the filter; otherwise SelectedNote keeps
        // its previous value.
        if (FilteredNotes.Count > 0)
            SelectedNote = FilteredNotes[0];
    }

    partial void OnFilterTextChanged(string value)
    {
        ApplyFilter();
    }
}
