/*
 * Read-only view of one MessageInfo for a preview: each property reads the message's current value
 * on every access, and MapiMessage can be set only while the object is being created.
 */
using Aspose.Email.Mapi;
using Avalonia.Media;
using BelveNia.Models;
using System.Collections.Generic;

namespace BelveNia.ViewModels;

public class MessagePreviewViewModel : ViewModelBase
{
    public MessageInfo Message { get; }
    public MapiMessage? MapiMessage { get; init; }

    public string Subject => Message.Subject;
    public IBrush SenderColor => Message.RandomColor;
    public string SenderInitials => Message.Initials;
    public string SenderName => Message.SenderName;
    public string SenderEmail => Message.SenderEmail;
    public string Date => Message.Date;
    public string Time => Message.Time;
    public bool HasAttachments => Message.HasAttachment;
    public List<MapiAttachment> Attachments => Message.Attachments;

    public MessagePreviewViewModel(MessageInfo message)
    {
        Message = message;
    }
}
