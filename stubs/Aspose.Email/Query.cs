// Stand-in for Aspose.Email: search conditions over the stand-in storage's messages.
using Aspose.Email.Mapi;
using Aspose.Email.Tools.Search;

namespace Aspose.Email.Tools.Search
{
    /// <summary>A condition on a message.</summary>
    public sealed class MailQuery
    {
        readonly Func<MapiMessage, bool> predicate;
        internal MailQuery(Func<MapiMessage, bool> predicate) => this.predicate = predicate;
        internal bool Matches(MapiMessage message) => predicate(message);
    }
}

namespace Aspose.Email.Storage.Pst
{
    /// <summary>Every condition made from the builder is kept on it; GetQuery() requires all of them.</summary>
    public sealed class PersonalStorageQueryBuilder
    {
        readonly List<MailQuery> conditions = new();

        /// <summary>The display-to line.</summary>
        public PersonalStorageQueryField To => new(this, m => m.DisplayTo);
        /// <summary>Subject, plain body and HTML body.</summary>
        public PersonalStorageQueryField Text => new(this, m => string.Join("\n", m.Subject, m.Body, m.BodyHtml));
        public PersonalStorageQueryField Subject => new(this, m => m.Subject);

        /// <summary>Replaces a and b by one condition that holds when either does.</summary>
        public MailQuery Or(MailQuery a, MailQuery b)
        {
            conditions.Remove(a);
            conditions.Remove(b);
            return Add(m => a.Matches(m) || b.Matches(m));
        }

        public MailQuery HasFlags(MapiMessageFlags flags) => Add(m => (m.Flags & flags) == flags);
        public MailQuery HasNoFlags(MapiMessageFlags flags) => Add(m => (m.Flags & flags) == 0);

        public MailQuery GetQuery()
        {
            var all = conditions.ToArray();
            return new MailQuery(m => all.All(c => c.Matches(m)));
        }

        internal MailQuery Add(Func<MapiMessage, bool> predicate)
        {
            var query = new MailQuery(predicate);
            conditions.Add(query);
            return query;
        }
    }

    /// <summary>A text field of the message that a condition can test.</summary>
    public sealed class PersonalStorageQueryField
    {
        readonly PersonalStorageQueryBuilder builder;
        readonly Func<MapiMessage, string> field;
        internal PersonalStorageQueryField(PersonalStorageQueryBuilder builder, Func<MapiMessage, string> field) { this.builder = builder; this.field = field; }

        public MailQuery Contains(string value, bool ignoreCase) => builder.Add(m =>
            (field(m) ?? "").Contains(value ?? "", ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
    }
}
