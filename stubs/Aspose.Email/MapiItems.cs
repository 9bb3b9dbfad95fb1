// Stand-in for Aspose.Email: the item types (appointment, contact, task, note, journal) and their save formats.
using System.Text;
using FolkerKinzel.VCards;
using FolkerKinzel.VCards.Enums;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using MimeKit;
using Aspose.Email.Calendar;

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat { Ics, Msg }
}

namespace Aspose.Email.Contacts
{
    /// <summary>Placeholder: the app imports this namespace but uses nothing from it.</summary>
    public static class ContactsNamespacePlaceholder { }
}

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat { VCard, Vcard21 }
    public enum NoteSaveFormat { TextFormat }
    public enum MapiTaskStatus { NotStarted, InProgress, Complete, WaitingOnOthers, Deferred }
    public enum MapiTaskState { NotAssigned, OwnTask, Assigned, Accepted, Declined }

    public class MapiCalendar : MapiMessage
    {
        public MapiCalendar() => MessageClass = "IPM.Appointment";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; } = "";
        public bool IsAllDay { get; set; }

        public void Save(string path, AppointmentSaveFormat format)
        {
            using var file = File.Create(path);
            Save(file, format);
        }

        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            if (format == AppointmentSaveFormat.Ics) { stream.Write(Encoding.UTF8.GetBytes(ToIcs())); return; }
            var a = new MsgKit.Appointment(new MsgKit.Sender(SenderEmailAddress, SenderName), Subject, false)
            {
                Location = Location, AllDay = IsAllDay, MeetingStart = StartDate, MeetingEnd = EndDate,
                BodyText = Body, SentOn = StartDate,
            };
            a.Save(stream);
        }

        internal string ToIcs()
        {
            var e = new CalendarEvent { Summary = Subject, Description = Body.Length > 0 ? Body : null, Location = Location.Length > 0 ? Location : null };
            if (IsAllDay)
            {
                e.DtStart = new CalDateTime(DateOnly.FromDateTime(StartDate));
                e.DtEnd = new CalDateTime(DateOnly.FromDateTime(EndDate > StartDate.Date.AddDays(1) ? EndDate : StartDate.Date.AddDays(1)));
            }
            else
            {
                static CalDateTime At(DateTime t) => new(t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t, true);
                e.DtStart = At(StartDate);
                e.DtEnd = At(EndDate);
            }
            var calendar = new Ical.Net.Calendar();
            calendar.Events.Add(e);
            return new CalendarSerializer().SerializeToString(calendar)!;
        }

        private protected override void AddItemPart(BodyBuilder builder) =>
            builder.Attachments.Add("appointment.ics", Encoding.UTF8.GetBytes(ToIcs()), new ContentType("text", "calendar"));
    }

    public class MapiContactName
    {
        public string DisplayName { get; set; } = "";
        public string GivenName { get; set; } = "";
        public string Surname { get; set; } = "";
    }

    public class MapiContact : MapiMessage
    {
        public MapiContact() => MessageClass = "IPM.Contact";
        public MapiContactName NameInfo { get; set; } = new();
        public string EmailAddress { get; set; } = "";
        public string PhoneNumber { get; set; } = "";
        public string CompanyName { get; set; } = "";

        public void Save(string path, ContactSaveFormat format)
        {
            using var file = File.Create(path);
            Save(file, format);
        }

        public void Save(Stream stream, ContactSaveFormat format) =>
            stream.Write(Encoding.UTF8.GetBytes(ToVcf(format == ContactSaveFormat.Vcard21 ? VCdVersion.V2_1 : VCdVersion.V3_0)));

        internal string ToVcf(VCdVersion version)
        {
            var b = VCardBuilder.Create();
            var n = NameInfo ?? new();
            b.NameViews.Add(NameBuilder.Create().AddSurname(n.Surname ?? "").AddGiven(n.GivenName ?? "").Build());
            var display = n.DisplayName is { Length: > 0 } d ? d : $"{n.GivenName} {n.Surname}".Trim();
            if (display.Length > 0) b.DisplayNames.Add(display);
            if (EmailAddress.Length > 0) b.EMails.Add(EmailAddress);
            if (PhoneNumber.Length > 0) b.Phones.Add(PhoneNumber);
            if (CompanyName.Length > 0) b.Organizations.Add(CompanyName);
            return Vcf.AsString([b.VCard], version);
        }

        private protected override void AddItemPart(BodyBuilder builder) =>
            builder.Attachments.Add(StandIn.FileSafe(NameInfo?.DisplayName) + ".vcf",
                Encoding.UTF8.GetBytes(ToVcf(VCdVersion.V3_0)), new ContentType("text", "vcard"));
    }

    public class MapiTask : MapiMessage
    {
        public MapiTask() => MessageClass = "IPM.Task";
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public MapiTaskState State { get; set; }
        public MapiTaskStatus Status { get; set; }
    }

    public class MapiNote : MapiMessage
    {
        public MapiNote() => MessageClass = "IPM.StickyNote";
        public DateTime CreationDate { get; set; }

        /// <summary>TextFormat: the note's body as UTF-8 text.</summary>
        public void Save(Stream stream, NoteSaveFormat format) => stream.Write(Encoding.UTF8.GetBytes(Body));
    }

    public class MapiJournal : MapiMessage
    {
        public MapiJournal() => MessageClass = "IPM.Activity";

        /// <summary>Writes the entry as an MSG file.</summary>
        public void Save(Stream stream) => WriteMsg(stream);
    }
}
