/*
 * Builds a contact record from a MapiMessage by turning it into a MapiContact item, taking the
 * display name (empty when NameInfo is null) and the e-mail, phone and company as they come.
 */
using Aspose.Email.Mapi;

namespace BelveNia.Models
{
    public class ContactInfo
    {
        public required string FullName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }

        public static ContactInfo FromMapiMessage(MapiMessage mapiMessage)
        {
            // The explicit cast throws InvalidCastException when the message's item is not a
            // contact.
            var contact = (MapiContact)mapiMessage.ToMapiMessageItem();
            var contactInfo = new ContactInfo
            {
                FullName = contact.NameInfo?.DisplayName ?? "",
                Email = contact.EmailAddress,
                Phone = contact.PhoneNumber,
                Company = contact.CompanyName
            };
            return contactInfo;
        }
    }
}
