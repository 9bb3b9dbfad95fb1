/*
 * Wraps a raw MapiMessage for search results with a selection checkbox. A mail icon is chosen
 * once, at construction, from the read flag and the attachment count.
 */
using System;
using Avalonia;
using Aspose.Email.Mapi;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using Avalonia.Controls;

namespace BelveNia.Models
{
    public partial class SearchMessageInfo : ViewModels.ViewModelBase
    {
        [ObservableProperty] public bool isChecked;

        public MapiMessage Message { get; set; }
        public StreamGeometry Icon { get; set; }

        public SearchMessageInfo(MapiMessage message)
        {
            Message = message;
            IsChecked = false;
            SetIcon();
        }

        private void SetIcon()
        {
            var isRead = Message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ);
            // Any attachment counts here, inline ones included.
            var hasAttachments = Message.Attachments.Count > 0;

            string iconKey;
            if (isRead && hasAttachments)
                iconKey = "MailReadAttachRegular";
            else if (!isRead && hasAttachments)
                iconKey = "MailUnreadAttachRegular";
            else if (isRead)
                iconKey = "MailReadRegular";
            else
                iconKey = "MailUnreadRegular";

            // Icon stays null when there is no running application, the key is not a resource, or
            // the resource is not a StreamGeometry.
            if (Application.Current?.TryFindResource(iconKey, out var resource) == true &&
                resource is StreamGeometry geometry)
            {
                Icon = geometry;
            }
        }
    }

}
