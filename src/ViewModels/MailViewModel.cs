/*
 * Mail pane. PopulateTree adds the mail folder tree of a storage file. LoadMoreCommand reads the
 * selected folder's messages in pages of PageSize and appends them to Messages, and to
 * FilteredMessages when they pass the current filter. The filter combines a text search on subject
 * and sender with read, unread and has-attachment switches, and any change to one of them rebuilds
 * FilteredMessages from Messages. LoadIndex marks where the next page starts.
 */
using Aspose.Email.Mapi;

using AvaloniaWebView;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using PersonalStorage = Aspose.Email.Storage.Pst.PersonalStorage;

namespace BelveNia.ViewModels;

public partial class MailViewModel : ViewModelBase
{
    public const int PageSize = 20;

    public readonly ISettingsService _settingsService;
    readonly IOSTDataService _pstDataService;
    readonly EmailColorMapper _colorMapper = new();

    [ObservableProperty]
    private bool _isDemo = true;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasMessages;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoadMoreCommandCommand))]
    private TreeNode? _selectedNode;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoadMoreCommandCommand))]
    private int _loadIndex;

    [ObservableProperty]
    private MessageInfo? _selectedMessage;

    [ObservableProperty]
    private string _filterText = "";

    [ObservableProperty]
    private bool _isReadChecked;

    [ObservableProperty]
    private bool _isUnreadChecked;

    [ObservableProperty]
    private bool _isHasAttachmentsChecked;

    public ObservableCollection<TreeNode> Nodes { get; set; } = [];

    public ObservableCollection<MessageInfo> Messages { get; } = [];
    public ObservableCollection<MessageInfo> FilteredMessages { get; } = [];

    public ObservableCollection<MapiAttachment> Attachments { get; } = [];

    public WebView MailViewer { get; set; }

    public MailViewModel(ISettingsService settingsService, IOSTDataService pstDataService)
    {
        _settingsService = settingsService;
        _pstDataService = pstDataService;
    }

    public async Task PopulateTree(string OstFilePath)
    {
        if (!string.IsNullOrEmpty(OstFilePath))
        {
            var folderInfoList = await _pstDataService.GetEmailFoldersAsync(OstFilePath);
            var rootNode = await OSTHelper.PopulateTreeAsync(OstFilePath, folderInfoList);
            Nodes.Add(rootNode);
        }
    }

    /// <summary>
    /// More can be loaded while LoadIndex is below the selected folder's Count; changes of
    /// SelectedNode or LoadIndex re-evaluate this.
    /// </summary>
    private bool CanLoadMoreCommand() => SelectedNode != null && LoadIndex < SelectedNode.Count;

    [RelayCommand(CanExecute = nameof(CanLoadMoreCommand))]
    public async Task LoadMoreCommand()
    {
        var node = SelectedNode;
        if (node == null || string.IsNullOrEmpty(node.EntryIdString))
            return;

        // Copied before the await so the page is read from the index current at the start; with
        // LoadIndex 40 and a full page, items 40 to 59 are read and LoadIndex becomes 60, while a
        // last page of 7 leaves it at 47.
        int startIndex = LoadIndex;
        // Each page opens the file anew on a worker thread with shared read access, and disposes
        // stream and storage when done; ToList forces every ExtractMessage to run before that
        // disposal.
        var page = await Task.Run(() =>
        {
            using var ostStream = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var ost = PersonalStorage.FromStream(ostStream);
            var folder = ost.GetFolderById(node.EntryIdString);
            return folder.GetContents(startIndex, PageSize)
                         .Select(info => (EntryId: info.EntryIdString, Message: ost.ExtractMessage(info.EntryIdString)))
                         .ToList();
        });

        foreach (var item in page)
        {
            // Conversion runs after the await on the caller's context, and every message uses this
            // view model's colour mapper, so a sender keeps one colour across pages.
            var messageInfo = await MessageInfo.FromMapiMessageAsync(item.Message, item.EntryId, _colorMapper);
            Messages.Add(messageInfo);
            if (IsMatch(messageInfo))
                FilteredMessages.Add(messageInfo);
        }

        LoadIndex = startIndex + page.Count;
    }

    private bool IsMatch(MessageInfo message)
    {
        // All parts must hold: text search on subject or sender, ignoring case (empty text passes
        // all), then each checked switch; with "inv" and IsUnreadChecked, an unread "Invoice"
        // passes and a read one fails.
        return (string.IsNullOrEmpty(FilterText)
                || message.Subject.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || message.SenderDisplay.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
            && (!IsReadChecked || message.IsRead)
            && (!IsUnreadChecked || !message.IsRead)
            && (!IsHasAttachmentsChecked || message.HasAttachment);
    }

    private void ApplyFilter()
    {
        // The selection is saved before Clear and set again only when it still matches the filter.
        var selected = SelectedMessage;
        FilteredMessages.Clear();
        foreach (var item in Messages.Where(IsMatch))
        {
            FilteredMessages.Add(item);
        }
        if (selected != null && FilteredMessages.Contains(selected))
            SelectedMessage = selected;
    }

    partial void OnFilterTextChanged(string value) => ApplyFilter();

    partial void OnIsReadCheckedChanged(bool value)
    {
        // Read and unread exclude each other; when the other switch was on, clearing it runs its
        // handler, so the list is rebuilt twice.
        if (value)
            IsUnreadChecked = false;
        ApplyFilter();
    }

    partial void OnIsUnreadCheckedChanged(bool value)
    {
        if (value)
            IsReadChecked = false;
        ApplyFilter();
    }

    partial void OnIsHasAttachmentsCheckedChanged(bool value) => ApplyFilter();
}
