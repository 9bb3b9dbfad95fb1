using Aspose.Email.Mapi;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using BelveNia.Models;
using BelveNia.Services;
using BelveNia.ViewModels;
using BelveNia.Views;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelveNia.Tests;

public class ContactsTasksNotesTests
{
    [AvaloniaFact]
    public async Task Opening_the_sample_lists_contacts_tasks_and_notes()
    {
        var service = new OSTDataService();
        var contacts = new ContactViewModel(service);
        var tasks = new TaskViewModel(service);
        var notes = new NoteViewModel(service);
        var window = new Window
        {
            Content = new StackPanel
            {
                Children =
                {
                    new ContactView { DataContext = contacts },
                    new TaskView { DataContext = tasks },
                    new NoteView { DataContext = notes }
                }
            }
        };
        window.Show();

        // PopulateTree selects the first folder; the views load its items.
        await contacts.PopulateTree(TestApp.SampleOst);
        await tasks.PopulateTree(TestApp.SampleOst);
        await notes.PopulateTree(TestApp.SampleOst);

        var names = contacts.FilteredContacts.Select(c => c.FullName).ToList();
        Assert.Equal(3, names.Count);
        Assert.Equal(names.OrderBy(n => n), names);
        Assert.Equal(names[0], contacts.SelectedContact?.FullName);
        contacts.FilterText = names[1];
        Assert.Single(contacts.FilteredContacts);
        contacts.Contacts.Add(ContactInfo.FromMapiMessage(new MapiContact { NameInfo = { DisplayName = null! } })); // a contact with no name
        contacts.FilterText = "";
        Assert.Equal(4, contacts.FilteredContacts.Count);

        Assert.Equal(3, tasks.FilteredTasks.Count);
        Assert.Single(tasks.FilteredTasks, t => t.IsCompleted);

        Assert.Equal(2, notes.FilteredNotes.Count);
        Assert.All(notes.FilteredNotes, n => Assert.False(string.IsNullOrEmpty(n.Body)));
    }
}
