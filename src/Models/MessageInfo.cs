/*
 * Row model for one mail message in list and reading views, built from an Aspose MapiMessage. The
 * three factories fill the same fields and differ only in the entry id they store and where the
 * avatar color comes from. That color is either ColorHelper's theme-based random pick or the
 * supplied EmailColorMapper, which is given the sender address. Computed properties derive
 * initials, a one-line preview, the body to render, and formatted date and time from those fields.
 */
using Aspose.Email.Mapi;
using BelveNia.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using BelveNia.ViewModels;
using System.Text;

namespace BelveNia.Models
{
    public partial class MessageInfo : ViewModelBase
    {
        /// <summary>
        /// The toolkit generates an IsChecked property from this field that raises change
        /// notifications for selection bindings.
        /// </summary>
        [ObservableProperty] public bool isChecked;

        public required string SenderName { get; set; }
        public required string SenderEmail { get; set; }
        public string SenderDisplay => SenderName + " <" + SenderEmail + ">";
        public required string DisplayTo { get; set; }
        public required string Subject { get; set; }
        public required string EntryId { get; set; }
        public required string Body { get; set; }
        public required string BodyHtml { get; set; }
        public required bool HasAttachment { get; set; }
        public required bool IsRead { get; set; }
        public SolidColorBrush RandomColor { get; set; }
        public DateTime DateTime { get; set; }

        public string Initials => GetInitials(SenderName);
        /// <summary>
        /// Drops line breaks without inserting spaces, so "a\r\nb" becomes "ab". The factories
        /// replace a null Body with "", so they never hand it null.
        /// </summary>
        public string TrimmedBody => Body.Replace("\r\n", "").Replace("\n", "");
        /// <summary>
        /// Prefers the HTML body, then the plain body, then an empty string.
        /// </summary>
        public string DisplayBody => string.IsNullOrEmpty(BodyHtml) ? (string.IsNullOrEmpty(this.Body) ? "" : this.Body) : BodyHtml;

        /// <summary>
        /// Both formats use the current culture. Date gives the day without a leading zero, an
        /// abbreviated month and a four-digit year; Time gives a 12-hour clock with an AM/PM
        /// designator.
        /// </summary>
        public string Date => DateTime.ToString("d MMM yyyy");
        public string Time => DateTime.ToString("h:mm tt");

        public List<MapiAttachment> Attachments { get; set; } = new List<MapiAttachment>(); 
        public StreamGeometry Icon { get; set; }
        /// <summary>
        /// Splits on single spaces, skips empty pieces left by repeated spaces, upper-cases each
        /// piece's first character and keeps at most two. For example, "alpha beta gamma" gives
        /// "ABG", returned as "AB"; null or "" gives "".
        /// </summary>
        public static string GetInitials(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return string.Empty;

            var initials = new StringBuilder();
            var names = fullName.Split(' ');

            foreach (var name in names)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    initials.Append(char.ToUpperInvariant(name[0]));
                }
            }

            var result = initials.ToString();

            return result.Length > 2 ? result.Substring(0, 2) : result;
        }

        public static MessageInfo FromMapiMessage(MapiMessage mapiMessage, string entryId)
        {
            // HasAttachment counts only non-inline attachments, while Attachments keeps every
            // attachment, inline ones included. IsRead reflects the MSGFLAG_READ bit of the
            // message flags.
            var messageInfo = new MessageInfo
            {
                SenderName = mapiMessage.SenderName,
                SenderEmail = mapiMessage.SenderEmailAddress,
                DisplayTo = mapiMessage.DisplayTo,
                Subject = string.IsNullOrEmpty(mapiMessage.Subject) ? "(no subject)" : mapiMessage.Subject,
                EntryId = entryId,
                Body = mapiMessage.Body ?? "",
                BodyHtml = mapiMessage.BodyHtml,        
                DateTime = mapiMessage.DeliveryTime,
                RandomColor = ColorHelper.GetRandomColor(),
                HasAttachment = mapiMessage.Attachments.Any(a => !a.IsInline),
                Attachments = mapiMessage.Attachments?.ToList() ?? new List<MapiAttachment>(),
                IsRead = mapiMessage.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ)
            };
            return messageInfo;
        }

        /// <summary>
        /// Same mapping for messages without a store entry id, which get an empty EntryId.
        /// </summary>
        public static MessageInfo FromMapiMessage(MapiMessage mapiMessage)
        {
            var messageInfo = new MessageInfo
            {
                SenderName = mapiMessage.SenderName,
                SenderEmail = mapiMessage.SenderEmailAddress,
                DisplayTo = mapiMessage.DisplayTo,
                Subject = string.IsNullOrEmpty(mapiMessage.Subject) ? "(no subject)" : mapiMessage.Subject,
                EntryId = "",
                Body = mapiMessage.Body ?? "",
                BodyHtml = mapiMessage.BodyHtml,
                DateTime = mapiMessage.DeliveryTime,
                RandomColor = ColorHelper.GetRandomColor(),
                HasAttachment = mapiMessage.Attachments.Any(a => !a.IsInline),
                Attachments = mapiMessage.Attachments?.ToList() ?? new List<MapiAttachment>(),
                IsRead = mapiMessage.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ)
            };
            return messageInfo;
        }

        /// <summary>
        /// The color comes from colorMapper for the sender's address instead of a fresh random
        /// pick. Nothing is awaited, so the returned task is already complete.
        /// </summary>
        public static async Task<MessageInfo> FromMapiMessageAsync(MapiMessage mapiMessage, string entryId, EmailColorMapper colorMapper)
        {
            var messageInfo = new MessageInfo
            {
                SenderName = mapiMessage.SenderName,
                SenderEmail = mapiMessage.SenderEmailAddress,
                DisplayTo = mapiMessage.DisplayTo,
                Subject = string.IsNullOrEmpty(mapiMessage.Subject) ? "(no subject)" : mapiMessage.Subject,
                EntryId = entryId,
                Body = mapiMessage.Body ?? "",
                BodyHtml = mapiMessage.BodyHtml,
                DateTime = mapiMessage.DeliveryTime,
                RandomColor = colorMapper.GetColorForEmail(mapiMessage.SenderEmailAddress),
                HasAttachment = mapiMessage.Attachments.Any(a => !a.IsInline),
                Attachments = mapiMessage.Attachments?.ToList() ?? new List<MapiAttachment>(),
                IsRead = mapiMessage.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ)
            };
            return messageInfo;
        }
        
    }
}
