/*
 * Holds the inputs and the observable progress state for one export run. One constructor takes a
 * tree of folder nodes from PST files with an optional date range; the other takes a list of MAPI
 * messages that are already loaded. Both constructors fall back to "pst" when no format is given.
 * The class runs no export itself: callers fill the remaining settings and update the progress
 * fields, and the toolkit's change notifications pass those updates on to the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using CommunityToolkit.Mvvm.ComponentModel;
using BelveNia.Models;

namespace BelveNia.ViewModels
{
    public partial class ExportProgressViewModel : ViewModelBase
    {
        public ObservableCollection<TreeNode> Nodes;

        /// <summary>
        /// The toolkit generates a CurrentFolderName property from this field, and that property
        /// raises change notifications.
        /// </summary>
        [ObservableProperty]
        public string currentFolderName;
        [ObservableProperty]
        private string exportCompleted;
        /// <summary>
        /// Read together with ProgressMaximum as a ratio; with 40 of 200 items done, a bound bar
        /// shows 20%.
        /// </summary>
        [ObservableProperty]
        private long progressValue;
        [ObservableProperty]
        private long progressMaximum;
        [ObservableProperty]
        private bool isRunning;
        [ObservableProperty]
        private bool isCancelled;
        public string ExportFormat { get; set; }
        public string NamingConvention { get; set; }
        public bool IsSeparatePst { get; set; }
        /// <summary>
        /// Neither constructor sets the split and size settings, so they stay false, 0 or null
        /// unless a caller assigns them.
        /// </summary>
        public bool IsSplitPSTChecked { get; set; }
        public long FileSize { get; set; }
        public string SizeUnit { get; set; }
        public string DestinationPath { get; set; }
        public bool IsDateFilterChecked { get; set; }
        public bool IsPrimaryChecked { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public string ArchiveName { get; set; }
        /// <summary>
        /// Starts as an empty list, so the tree-based constructor leaves Messages empty rather than
        /// null.
        /// </summary>
        public List<MapiMessage> Messages = new List<MapiMessage>();
        public IEWSClient Client { get; set; }
        public string Username { get; set; }
        public string Server { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        public ExportProgressViewModel(ObservableCollection<TreeNode> nodes, string exportOptions, string destinationPath,
                   bool isDateFilterChecked, DateTimeOffset? startDate, DateTimeOffset? endDate, string namingConvention)
        {
            Nodes = nodes;
            // A null or "" option becomes "pst"; any other value, such as "eml", is kept as given.
            ExportFormat = string.IsNullOrEmpty(exportOptions) ? "pst" : exportOptions;
            DestinationPath = destinationPath;
            IsDateFilterChecked = isDateFilterChecked;
            StartDate = startDate;
            EndDate = endDate;
            NamingConvention = namingConvention;
        }

        /// <summary>
        /// This constructor leaves Nodes null, IsDateFilterChecked false and both dates null, so no
        /// date filter applies to the message list.
        /// </summary>
        public ExportProgressViewModel(List<MapiMessage> messages, string exportFormat, string destinationPath, string namingConvention)
        {
            Messages = messages;
            ExportFormat = string.IsNullOrEmpty(exportFormat) ? "pst" : exportFormat;
            DestinationPath = destinationPath;
            NamingConvention = namingConvention;
        }
    }
}
