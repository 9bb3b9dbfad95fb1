/*
 * Contact pane. PopulateTree adds the contact folders of a storage file to the tree and selects
 * the first one. FilteredContacts holds the Contacts whose full name contains FilterText, ignoring
 * case, sorted by name. A change of FilterText reruns the filter, and UpdateContacts also selects
 * the first match.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelveNia.ViewModels;

public partial class ContactViewModel : ViewModelBase
{
    readonly IOSTDataService _pstDataService;

    [ObservableProperty]
    private string _filterText;

    [ObservableProperty]
    private TreeNode _selectedNode;

    [ObservableProperty]
    private ContactInfo? _selectedContact;

    public ObservableCollection<TreeNode> Nodes { get; set; } = [];

    public ObservableCollection<ContactInfo> Contacts { get; set; } = [];
    public ObservableCollection<ContactInfo> FilteredContacts { get; } = [];

    public ContactViewModel(IOSTDataService pstDataService)
    {
        _pstDataService = pstDataService;
        // Going through the property raises OnFilterTextChanged, which filters the still-empty
        // list, and the filter starts as an empty text that every name contains.
        FilterText = "";
    }

    public async Task PopulateTree(string OstFilePath)
    {
        if (!string.IsNullOrEmpty(OstFilePath))
        {
            var folderInfoList = await _pstDataService.GetContactFoldersAsync(OstFilePath);
            var rootNode = await OSTHelper.PopulateTreeAsync(OstFilePath, folderInfoList);
            Nodes.Add(rootNode);

            // Clearing first makes the next assignment always count as a change, so a property
            // change is raised even when the first child was already selected.
            SelectedNode = null;
            if (rootNode.Nodes.Count > 0)
                SelectedNode = rootNode.Nodes[0];
        }
    }

    private void ApplyFilter()
    {
        // An empty filter keeps every contact, since any string contains the empty string; the
        // order uses the default string comparer, which follows the current culture.
        var filteredItems = Contacts.Where(p =>
            p.FullName.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
                               .OrderBy(p => p.FullName)
                               .ToList();

        FilteredContacts.Clear();
        foreach (var item in filteredItems)
        {
            FilteredContacts.Add(item);
        }
    }

    public void UpdateContacts()
    {
        ApplyFilter();

        // With no match the previous selection is left as it was.
        if (FilteredContacts.Count > 0)
            SelectedContact = FilteredContacts[0];
    }

    partial void OnFilterTextChanged(string value)
    {
        ApplyFilter();
    }
}
