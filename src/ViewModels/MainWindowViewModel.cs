/*
 * Holds the list of opened file paths and the five pane view models: mail, calendar and contacts
 * come in through the constructor, while tasks and notes are built here on the same data service.
 */
using BelveNia.Services;

using System.Collections.ObjectModel;

namespace BelveNia.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    public ObservableCollection<string> OstFilePaths { get; } = [];

    public MailViewModel MailView { get; }
    public CalendarViewModel CalendarView { get; }
    public ContactViewModel ContactView { get; }
    public TaskViewModel TaskView { get; }
    public NoteViewModel NoteView { get; }

    public MainWindowViewModel(MailViewModel mailView, CalendarViewModel calendarView, ContactViewModel contactView, IOSTDataService pstDataService)
    {
        MailView = mailView;
        CalendarView = calendarView;
        ContactView = contactView;
        TaskView = new TaskViewModel(pstDataService);
        NoteView = new NoteViewModel(pstDataService);
    }
}
