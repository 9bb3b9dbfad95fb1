/*
 * Reads Outlook storage files through Aspose.Email's PersonalStorage to build a folder tree, group
 * calendar items by day, and fetch single messages and their attachments. Each reading method
 * opens its own read-only FileStream, loads the storage on a thread-pool task, and disposes both
 * when it returns, so no storage object is shared between calls. PopulateTreeAsync builds the root
 * node and hands each folder to CreateDirectoryNodeAsync, which recurses into subfolders.
 * AdjustOverlappingAppointments lays appointments out side by side for a day view.
 * ConvertToDarkTheme rewrites message HTML with regex passes so it shows in the given colours.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using BelveNia.Helpers;
using BelveNia.Models;

namespace BelveNia.Helpers
{
    public static class OSTHelper
    {
        /// <summary>
        /// Builds a root node for the file with one child subtree per given folder, added in the
        /// order the folders are enumerated.
        /// </summary>
        public static async Task<TreeNode> PopulateTreeAsync(string OSTFilePath, IEnumerable<FolderInfo> folders)
        {
            // The root gets the file name without extension, an empty entry ID and a count of
            // zero, so a file at C:\mail\work.ost gives a root labelled work.
            TreeNode RootNode = new(Path.GetFileNameWithoutExtension(OSTFilePath), OSTFilePath, "", 0, "PersonMailRegular", true, false)
            {
                File = OSTFilePath
            };

            // FileShare.Read lets other readers open the same file at the same time; the stream
            // stays open until the whole tree is built, because the using declaration disposes it
            // only when the method ends.
            using var ostStream = new FileStream(OSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            using PersonalStorage OST = await Task.Run(() => PersonalStorage.FromStream(ostStream));

            foreach (FolderInfo folderInfo in folders)
            {
                // Only the entry ID of each passed folder is used: it is looked up again in this
                // newly opened storage, so the subfolders are read from it.
                FolderInfo folder = OST.GetFolderById(folderInfo.EntryIdString);
                RootNode.Nodes.Add(await CreateDirectoryNodeAsync(folder, OSTFilePath));
            }
            return RootNode;
        }

        /// <summary>
        /// Builds the node for one folder and then for all its subfolders, depth first. Exceptions
        /// are swallowed. If one is thrown before the real node is built, an empty default TreeNode
        /// is returned. If it is thrown while the subfolders are listed, the node keeps the
        /// children already added.
        /// </summary>
        public static async Task<TreeNode> CreateDirectoryNodeAsync(FolderInfo folderInfo, string ostFilePath)
        {
            TreeNode directoryNode = new();
            try
            {
                string iconPath = "FolderRegular";
                // The suffix is removed before the match and also from the label, so "Calendar
                // (This computer only)" shows as Calendar with the calendar icon.
                string folderName = folderInfo.DisplayName.Replace(" (This computer only)", "");
                // Names are matched exactly and case-sensitively; any other name falls back to the
                // plain folder icon.
                switch (folderName)
                {
                    case "Inbox":
                        iconPath = "MailInboxRegular";
                        break;
                    case "Sent":
                        iconPath = "SendRegular";
                        break;
                    case "Sent Items":
                        iconPath = "SendRegular";
                        break;
                    case "Outbox":
                        iconPath = "MailOutboxRegular";
                        break;
                    case "Drafts":
                        iconPath = "DraftsRegular";
                        break;
                    case "Deleted Items":
                        iconPath = "DeleteRegular";
                        break;
                    case "Junk E-mail":
                        iconPath = "FolderJunkRegular";
                        break;
                    case "Contacts":
                        iconPath = "ContactsRegular";
                        break;
                    case "Calendar":
                        iconPath = "CalendarRegular";
                        break;
                    case "Tasks":
                        iconPath = "TaskListRegular";
                        break;
                    case "Notes":
                        iconPath = "NoteRegular";
                        break;
                    case "Journals":
                        iconPath = "NotebookRegular";
                        break;
                    default:
                        iconPath = "FolderRegular";
                        break;
                }

                // The entry ID and content count are kept on the node so that later fetches can
                // find this folder by ID in a newly opened storage.
                directoryNode = new TreeNode(folderName, ostFilePath, folderInfo.EntryIdString, folderInfo.ContentCount, iconPath, true, true);

                // Process subfolders
                if (folderInfo.HasSubFolders)
                {
                    foreach (FolderInfo subFolderInfo in folderInfo.GetSubFolders())
                    {
                        // Children are added in the order GetSubFolders returns them.
                        directoryNode.Nodes.Add(await CreateDirectoryNodeAsync(subFolderInfo, ostFilePath));                        
                    }
                }
            }
            catch (Exception)
            {
            }
            return directoryNode;
        }

        /// <summary>
        /// Sets Width and XOffset, as fractions of the column, on the caller's own AppointmentInfo
        /// objects and returns them in a new collection. The work is synchronous and is wrapped in
        /// a completed task. An empty input returns an empty collection.
        /// </summary>
        public static Task<ObservableCollection<AppointmentInfo>> AdjustOverlappingAppointments(ObservableCollection<AppointmentInfo> Appointments)
        {
            // The appointments themselves are the sort keys, so the order comes from
            // AppointmentInfo's own comparison. The sweep below groups correctly only if that
            // order is by start date.
            List<AppointmentInfo> CalendarItems = [.. Appointments.OrderBy(a => (AppointmentInfo)a)];

            int totalAppointments = CalendarItems.Count;
            int i = 0;

            while (i < totalAppointments)
            {
                // overlapEnd is the exclusive end index of the run being examined.
                int overlapEnd = i + 1;

                // Appointments that do not overlap the next one take the full width
                while (overlapEnd < totalAppointments && CalendarItems[i].EndDate <= CalendarItems[overlapEnd].StartDate)
                {
                    CalendarItems[i].Width = 1.0;
                    i = overlapEnd;
                    overlapEnd++;
                }

                int overlapStart = i;
                // groupEnd holds the latest end seen so far. A long appointment therefore keeps
                // pulling in later ones that start before it finishes, even when those do not
                // overlap each other.
                DateTime groupEnd = CalendarItems[i].EndDate;

                // Find overlapping group: each next appointment that starts before the group's latest end
                while (overlapEnd < totalAppointments && groupEnd > CalendarItems[overlapEnd].StartDate)
                {
                    i = overlapEnd;
                    if (CalendarItems[i].EndDate > groupEnd)
                        groupEnd = CalendarItems[i].EndDate;
                    overlapEnd++;
                }

                // Adjust widths for overlapping appointments
                if (overlapEnd <= totalAppointments && overlapEnd > overlapStart)
                {
                    // With A 9:00–10:00, B 9:30–11:00, C 10:30–12:00 and D 13:00–14:00, the first
                    // group is A, B and C, so each gets width 1/3 with offsets 0, 1/3 and 2/3. D
                    // forms a group of one with width 1 and offset 0. The condition above always
                    // holds, because overlapEnd is at least overlapStart + 1.
                    int overlappingGroupSize = overlapEnd - overlapStart;
                    double widthFraction = 1.0 / overlappingGroupSize;
                    double xOffset = 0.0;

                    for (int j = overlapStart; j < overlapEnd; j++)
                    {
                        CalendarItems[j].Width = widthFraction;
                        CalendarItems[j].XOffset = xOffset;
                        xOffset += widthFraction;
                    }
                }

                i = overlapEnd; // Move to the next unprocessed appointment
            }

            return Task.FromResult(new ObservableCollection<AppointmentInfo>(CalendarItems));
        }

        /// <summary>
        /// Treats the intervals as half-open, so one appointment that ends at 10:00 and another
        /// that starts at 10:00 do not overlap. The layout method applies the same rule inline and
        /// does not call this method.
        /// </summary>
        public static bool IsOverlapping(AppointmentInfo a1, AppointmentInfo a2)
        {
            return a1.StartDate < a2.EndDate && a1.EndDate > a2.StartDate;
        }

        /// <summary>
        /// Returns every message in the folder, grouped by the day of its start date. Each item is
        /// cast to MapiCalendar, so any item that is not a calendar item makes the cast throw and
        /// fails the whole call.
        /// </summary>
        public static async Task<Dictionary<string, List<MapiCalendar>>> FetchCalendarItemsForDateAsync(string ostFilePath, string entryIdString)
        {
            Dictionary<string, List<MapiCalendar>> calendarItems = [];

            using var pstStream = new FileStream(ostFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            using PersonalStorage ost = await Task.Run(() => PersonalStorage.FromStream(pstStream));
            FolderInfo folder = ost.GetFolderById(entryIdString);

            foreach (var msg in folder.EnumerateMapiMessages())
            {
                var calendarItem = (MapiCalendar)msg.ToMapiMessageItem();
                // The day has no leading zero, and the month and year have two digits each. Items
                // on the same day share one key whatever their time, and callers must build their
                // lookup keys in this same format.
                string formattedDate = calendarItem.StartDate.ToString("d-MM-yy"); // Group by just the date part, no time
                if (!calendarItems.ContainsKey(formattedDate))
                {
                    calendarItems[formattedDate] = [];
                }

                calendarItems[formattedDate].Add(calendarItem);
            }
            return calendarItems;
        }

        /// <summary>
        /// Forces the given colours onto message HTML through a series of regex rewrites of the
        /// text, not a parsed document. The order matters: step 2 creates style attributes that
        /// step 3 then rewrites, and the later steps add styles on top of the earlier ones.
        /// </summary>
        public static string ConvertToDarkTheme(string html, string backgroundColor, string foregroundColor, string borderColor)
        {
            if (string.IsNullOrEmpty(html))
            {
                // This check runs before the colour check, so empty HTML never throws, even when
                // the colours are empty.
                return $"<html><body style=\"background-color: {backgroundColor};\"></body></html>"; // Default empty HTML structure with the given background
            }

            if (string.IsNullOrEmpty(backgroundColor) || string.IsNullOrEmpty(foregroundColor) || string.IsNullOrEmpty(borderColor))
                throw new ArgumentException("Background, foreground, and border colors cannot be null or empty.");

            // Ensure it's valid HTML (wrap if needed)
            bool hasHtmlTag = Regex.IsMatch(html, @"(?i)<html[^>]*>", RegexOptions.Compiled);
            bool hasBodyTag = Regex.IsMatch(html, @"(?i)<body[^>]*>", RegexOptions.Compiled);

            // A fragment such as <p>Hi</p> becomes <html><body><p>Hi</p></body></html>. No <head>
            // is added, so step 4 inserts nothing for wrapped fragments.
            if (!hasHtmlTag || !hasBodyTag)
            {
                html = $"<html><body>{html}</body></html>";
            }

            // 1. Replace background, text, and border colors in inline styles (handling lowercase, uppercase, and spaces)
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)background(?:-color)?:\s*[^;""']*(?:!important)?[^;""']*(?:;?)", $"$1background-color:{backgroundColor}!important;", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)color:\s*[^;""']*(?:!important)?[^;""']*(?:;?)", $"$1color:{foregroundColor}!important;", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)border(?:-color)?:\s*[^;""']*(?:!important)?[^;""']*(?:;?)", $"$1border-color:{borderColor}!important;", RegexOptions.Compiled);

            // 2. Handle legacy attributes (bgcolor, color) and replace them with inline styles
            html = Regex.Replace(html, @"(?i)(<[^>]+)(bgcolor=[""'][^""']*[""'])", $"$1style=\"background-color:{backgroundColor}!important;\"", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+)(color=[""'][^""']*[""'])", $"$1style=\"color:{foregroundColor}!important;\"", RegexOptions.Compiled);

            // 3. Handle child elements inside the body, replacing internal color values (inline styles)
            html = Regex.Replace(html, @"(?i)(<[^>]+)(style=[""'][^""']*[""'])", match =>
            {
                string prefix = match.Groups[1].Value;
                string styleContent = match.Groups[2].Value;

                // Split the style content by ';' and process each part
                string[] styleParts = styleContent.Substring(7, styleContent.Length - 8).Split(';'); // Removing "style=\"" and final "\""

                List<string> modifiedParts = new List<string>();

                foreach (var part in styleParts)
                {
                    // For each part, split by ':' to check if it's a background-color, color, or border-color property
                    string[] keyValue = part.Split(':');
                    // A declaration is rewritten only if it splits into exactly two parts at ':'.
                    // A value that itself contains a colon, such as a url(...), and the empty part
                    // left by a trailing ';' are kept unchanged.
                    if (keyValue.Length == 2)
                    {
                        string key = keyValue[0].Trim().ToLower();
                        string value = keyValue[1].Trim();

                        if (key == "background-color" || key == "background")
                        {
                            modifiedParts.Add($"background-color:{backgroundColor}!important"); // Replace background color with important
                        }
                        else if (key == "color")
                        {
                            modifiedParts.Add($"color:{foregroundColor}!important"); // Replace color with important
                        }
                        else if (key == "border-color" || key == "border")
                        {
                            modifiedParts.Add($"border-color:{borderColor}!important"); // Replace border color with important
                        }
                        else
                        {
                            modifiedParts.Add(part); // Keep other style properties unchanged
                        }
                    }
                    else
                    {
                        modifiedParts.Add(part); // If malformed, keep the part as it is
                    }
                }

                // Reassemble the style content with modified properties
                return prefix + $"style=\"" + string.Join(";", modifiedParts) + "\"";

            }, RegexOptions.Compiled);

            // 4. Add CSS styles to apply the colors globally throughout the email
            html = Regex.Replace(html, @"(?i)<head[^>]*>", match =>
                $"{match.Value}<style>body, table, td, tr, p, div, span, a, h1, h2, h3, h4, h5, h6 {{ background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important; }}</style>", RegexOptions.Compiled);

            // 5. Apply background and text color directly via inline style for <html> and <body>
            html = Regex.Replace(html, @"(?i)(<html[^>]*)", $"$1 style=\"background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important;\"", RegexOptions.Compiled);
            // The style is appended inside the opening tag, after any attributes the tag already
            // has.
            html = Regex.Replace(html, @"(?i)(<body[^>]*)", $"$1 style=\"background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important;\"", RegexOptions.Compiled);

            // 6. Apply colors to all elements within the body to ensure their background and text color are changed
            string inlineStyle = $"style=\"background-color:{backgroundColor}!important;color:{foregroundColor}!important;border-color:{borderColor}!important;\"";
            html = Regex.Replace(html, @"(?i)(<table[^>]*)>", $"$1 {inlineStyle}>", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<td[^>]*)>", $"$1 {inlineStyle}>", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<tr[^>]*)>", $"$1 {inlineStyle}>", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<h[1-6][^>]*)>", $"$1 style=\"color:{foregroundColor}!important;border-color:{borderColor}!important;\">", RegexOptions.Compiled);

            return html;
        }

        /// <summary>
        /// Keeps only attachments that have a long file name, are not inline, and whose name does
        /// not contain ".msg" (a case-sensitive check). The result is a new list, not the storage's
        /// own collection.
        /// </summary>
        public static async Task<IEnumerable<MapiAttachment>> FetchAttachmentsAsync(string OSTFilePath, string entryId)
        {
            using var pstStream = new FileStream(OSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            List<MapiAttachment> attachmentList = [];
            using PersonalStorage ost = await Task.Run(() => PersonalStorage.FromStream(pstStream));
            MapiAttachmentCollection attachments = ost.ExtractAttachments(entryId);
            if (attachments.Count > 0)
            {
                foreach (var item in attachments)
                {
                    if (!string.IsNullOrEmpty(item.LongFileName) && !item.LongFileName.Contains(".msg") && !item.IsInline)
                    {
                        attachmentList.Add(item);
                    }
                }
            }
            return attachmentList;
        }

        /// <summary>
        /// Opens and parses the storage again for this one lookup by entry ID, so fetching many
        /// messages this way repeats that work each time.
        /// </summary>
        public static async Task<MapiMessage> FetchMessageAsync(string OSTFilePath, string entryId)
        {
            MapiMessage? message = null;
            using var pstStream = new FileStream(OSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PersonalStorage ost = await Task.Run(() => PersonalStorage.FromStream(pstStream));
            message = ost.ExtractMessage(entryId);
            return message;
        }
    }
}
