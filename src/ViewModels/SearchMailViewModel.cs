/*
 * Searches mail folders in the storage files of a folder tree, filters the messages, and collects
 * the matches for display. SearchCommand opens each root node's file and recursively walks its
 * checked folders with ProcessNodeAsync. For each folder it runs a library query built by
 * CreateCombinedQuery, then filters the results further in memory by date, attachment and sender.
 * Matches are added to FilteredMessages on the UI thread. A shared CancellationTokenSource lets
 * StopCommand end a running search.
 */
using Avalonia.Threading;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Tools.Search;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelveNia.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace BelveNia.ViewModels;

public partial class SearchMailViewModel : ViewModelBase
{

    public ObservableCollection<MapiMessage> Messages { get; set; } = new();


    /// <summary>
    /// Set true while SearchCommand runs and reset in its finally block, including after
    /// cancellation or failure.
    /// </summary>
    [ObservableProperty]
    public bool isLoading = false;
    [ObservableProperty]
    public bool isChecked = false;
    [ObservableProperty]
    public bool isAllChecked = true;
    [ObservableProperty]
    public bool isReadChecked = false;
    [ObservableProperty]
    public bool isUnreadChecked = false;
    [ObservableProperty]
    public bool isHasAttachmentChecked = false;

    /// <summary>
    /// A semicolon-separated list of sender fragments. It is matched in memory against the sender
    /// name or address, not through the library query.
    /// </summary>
    [ObservableProperty]
    public string from;
    /// <summary>
    /// A semicolon-separated list of recipient fragments, combined with OR in CreateCombinedQuery.
    /// </summary>
    [ObservableProperty]
    public string to;
    [ObservableProperty]
    public string subject;
    [ObservableProperty]
    public string hasWords;
    [ObservableProperty]
    public bool hasAttachment;

    [ObservableProperty]
    private bool selectAll;

    


    [ObservableProperty]
    private string itemsCount = "";
    [ObservableProperty]
    private bool isCountVisible = false;


    /// <summary>
    /// Dates only filter results when both StartDate and EndDate are set. Only their date parts are
    /// compared.
    /// </summary>
    [ObservableProperty]
    public DateTimeOffset? startDate;

    [ObservableProperty]
    public DateTimeOffset? endDate;


    /// <summary>
    /// Created anew by each SearchCommand run and cancelled by StopCommand.
    /// </summary>
    private CancellationTokenSource cts;


    /// <summary>
    /// Each root node supplies a storage file path, and its descendant nodes are folders inside
    /// that file.
    /// </summary>
    public ObservableCollection<TreeNode> Nodes { get; }


    public ObservableCollection<SearchMessageInfo> FilteredMessages { get; set; } = [];


    public SearchMailViewModel(ObservableCollection<TreeNode> nodes)
    {
        Nodes = nodes;
    }

    /// <summary>
    /// Only affects results already in the list. Results added later keep their own checked state.
    /// </summary>
    partial void OnSelectAllChanged(bool value)
    {
        foreach (var item in FilteredMessages)
        {
            item.IsChecked = value;
        }
    }


    [RelayCommand]
    public async Task SearchCommand()
    {
        try
        {
            // A fresh source for each run means that an earlier Stop does not cancel the new
            // search.
            cts = new CancellationTokenSource();
            IsLoading = true;
            SelectAll = false;
            FilteredMessages.Clear();

            foreach (var node in Nodes)
            {
                // One stream and storage object per root file. Both are disposed when this
                // iteration of the loop ends.
                using var stream = new FileStream(node.File, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var OST = PersonalStorage.FromStream(stream);

                // The root node itself is never searched as a folder. Only its descendants are.
                foreach (var childNode in node.Nodes)
                {
                    await ProcessNodeAsync(OST, childNode, cts.Token); // Start recursive node processing
                }

            }
        }
        catch (OperationCanceledException)
        {

        }
        finally
        {
            // Runs after cancellation too, so the count reports the partial results gathered so
            // far.
            IsLoading = false;
            IsCountVisible = true;
            ItemsCount = $"{FilteredMessages.Count} Messages Found.";
        }
    }


    /// <summary>
    /// do search for messages and display them in FilteredMessages
    /// </summary>
    async Task ProcessNodeAsync(PersonalStorage ost, TreeNode node, CancellationToken token)
    {
        // An unchecked folder is skipped, but its children are still visited by the loop below.
        if (node.IsChecked)
        {
            try
            {

                var folder = ost.GetFolderById(node.EntryIdString);
                // The query is rebuilt for every folder from the current filter properties.
                var combinedQuery = CreateCombinedQuery();
                var messageInfoCollection = combinedQuery != null ? folder.GetContents(combinedQuery) : folder.GetContents();
                foreach (Aspose.Email.Storage.Pst.MessageInfo messageInfo in messageInfoCollection)
                {
                    // Checked once per message, so Stop takes effect between messages.
                    token.ThrowIfCancellationRequested();
                    var msg = ost.ExtractMessage(messageInfo);

                    // If only StartDate is set, the range check passes for every message.
                    bool datesInRange = !StartDate.HasValue || !EndDate.HasValue ||
                    (msg.DeliveryTime.Date >= StartDate.Value.Date && msg.DeliveryTime.Date <= EndDate.Value.Date);


                    // The query already filters on the attachment flag. This check additionally
                    // requires at least one non-inline attachment.
                    bool attachmentCond = !IsHasAttachmentChecked || msg.Attachments.Any(a => !a.IsInline);
                    // For example, "x@a; y ;" is trimmed to "x@a; y" and split into ["x@a", "y"].
                    var senders = !string.IsNullOrEmpty(From)
                    ? From.Trim(';', ' ').Split(';', StringSplitOptions.TrimEntries)
                    : [];
                    bool emailFilter = senders.Length == 0
                    ? true
                    : senders.Any(a => (msg.SenderName ?? "").Contains(a, StringComparison.OrdinalIgnoreCase)) ||
                      senders.Any(a => (msg.SenderEmailAddress ?? "").Contains(a, StringComparison.OrdinalIgnoreCase));

                    if (datesInRange && attachmentCond && emailFilter)
                    {
                        // Awaited, so messages are added in the order they were found.
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            FilteredMessages.Add(new SearchMessageInfo(msg));
                        }, DispatcherPriority.Background);
                        
                    }
                }

            }
            catch (OperationCanceledException)
            {
                // Rethrown so that SearchCommand's cancellation handler ends the whole search.
                throw;
            }
            catch (Exception ex)
            {
                // The error is wrapped with the folder name. SearchCommand catches only
                // cancellation, so this exception propagates out of the command.
                throw new Exception("Could not search the folder " + node.Name + ": " + ex.Message, ex);
            }
        }
        foreach (var childNode in node.Nodes)
        {
            await ProcessNodeAsync(ost, childNode, token);
        }
    }

    [RelayCommand]
    public void ClearFilterCommand()
    {

        From = String.Empty;
        To = String.Empty;
        Subject = String.Empty;
        HasWords = String.Empty;
        StartDate = null;
        EndDate = null;
        // Also clears the results, although ItemsCount keeps its last text and is only hidden.
        FilteredMessages.Clear();
        IsHasAttachmentChecked = false;
        IsAllChecked = true;
        IsReadChecked = false;
        IsUnreadChecked = false;
        SelectAll = false;
        IsCountVisible = false;
    }

    [RelayCommand]
    public void StopCommand()
    {
        cts.Cancel();
    }



    /// <summary>
    /// Checks if a node or any of its children are checked.
    /// </summary>
    public bool IsNodeChecked(TreeNode node)
    {
        // True when this node or any descendant at any depth is checked.
        return node.IsChecked || node.Nodes.Any(IsNodeChecked);
    }

    /// <summary>
    /// Checks if any node in the collection is checked (directly or in children).
    /// </summary>
    public bool IsAnyNodeChecked(ObservableCollection<TreeNode> nodes)
    {
        return nodes.Any(node => node.IsChecked || IsAnyNodeChecked(node.Nodes));
    }

    public MailQuery CreateCombinedQuery()
    {

        var receivers = !string.IsNullOrEmpty(To)
            ? To.Trim(';', ' ').Split(';', StringSplitOptions.TrimEntries) 
            : [];
        // Keywords are split on commas only. Semicolons and spaces are trimmed from the ends of
        // the text, so "a, b;" becomes ["a", "b"].
        var keywords = !string.IsNullOrEmpty(HasWords) 
            ? HasWords.Trim(',', ' ', ';').Split(',', StringSplitOptions.TrimEntries) 
            : [];

        var pstBuilder = new PersonalStorageQueryBuilder();

        // Records whether any filter was added, so that an empty builder is never turned into a
        // query.
        bool haveCondition = false;

        if (receivers != null && receivers.Length > 0)
        {
            haveCondition = true;
            MailQuery withText = pstBuilder.To.Contains(receivers[0], true);

            for (int i = 1; i < receivers.Length; i++)
            {
                MailQuery newWithText = pstBuilder.To.Contains(receivers[i], true);
                withText = pstBuilder.Or(withText, newWithText);
            }

        }

       
        if (keywords != null && keywords.Length > 0)
        {
            haveCondition = true;
            MailQuery withText = pstBuilder.Text.Contains(keywords[0], true);

            for (int i = 1; i < keywords.Length; i++)
            {
                MailQuery newWithText = pstBuilder.Text.Contains(keywords[i], true);
                withText = pstBuilder.Or(withText, newWithText);
            }

        }

        if (!string.IsNullOrWhiteSpace(Subject))
        {
            haveCondition = true;
            pstBuilder.Subject.Contains(Subject, true);
        }

        if (IsHasAttachmentChecked)
        {
            haveCondition = true;
            pstBuilder.HasFlags(MapiMessageFlags.MSGFLAG_HASATTACH);
        }

        if (IsReadChecked)
        {
            haveCondition = true;
            pstBuilder.HasFlags(MapiMessageFlags.MSGFLAG_READ);
        }

        if (IsUnreadChecked)
        {
            haveCondition = true;
            pstBuilder.HasNoFlags(MapiMessageFlags.MSGFLAG_READ);
        }

        if(!haveCondition)
        {
            // A null query makes ProcessNodeAsync call GetContents() with no filter, which lists
            // the whole folder.
            return null;
        }


        var query = pstBuilder.GetQuery();
        return query;
    }


}
