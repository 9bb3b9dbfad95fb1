/*
 * Code-behind for a contacts view. Its buttons open an about dialog or an offline license dialog
 * modally over the host window, or open a guide page in the default browser. Choosing a folder
 * node in the tree reads that folder's messages from its PST file into the view model's contact
 * list, sorted by full name. Choosing an entry in the list sets the view model's selected contact.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Diagnostics;
using BelveNia.ViewModels;
using BelveNia.Models;
using BelveNia.Views;
using System.Collections.ObjectModel;
using System.Linq;
using Aspose.Email.Storage.Pst;
using System.IO;
using Aspose.Email;
using Aspose.Email.Contacts;
using Aspose.Email.Mapi;


namespace BelveNia.Views;

public partial class ContactView : UserControl
{
    public ContactView()
    {
        InitializeComponent();
    }

    private async void AboutButton_Click(object? sender, RoutedEventArgs e)
    {
        // VisualRoot is a Window only when this control sits inside one; otherwise no dialog
        // opens, because ShowDialog needs an owner window.
        var parentWindow = this.VisualRoot as Window;
        if (parentWindow != null)
        {
            var aboutWindow = new AboutWindow();
            await aboutWindow.ShowDialog(parentWindow);
        }
    }

    private async void OfflineActivationButton_Click(object? sender, RoutedEventArgs e)
    {
        var parentWindow = this.VisualRoot as Window;
        if (parentWindow != null)
        {
            var offlineWindow = new OfflineLicenseWindow();
            await offlineWindow.ShowDialog(parentWindow);
        }
    }

    private void SoftwareGuideButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute set to true hands the address to the operating system, which opens
            // it in the default browser; any failure is caught and ignored.
            var processInfo = new ProcessStartInfo
            {
                FileName = "https://www.vendor.example/pst-to-office-365-migration-tool/how-it-works.php",
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }
        catch (Exception)
        {
            // Error handling silently - don't show technical details to end users
        }
    }

    private async void TreeView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
         if (DataContext is ContactViewModel viewModel)
        {
            // ✅ Clear previous data
            viewModel.Contacts.Clear();
            viewModel.FilteredContacts.Clear();
            // Everything is cleared before the new folder loads, so a node without an entry ID
            // ends with an empty list.
            viewModel.SelectedContact = null; // Reset selected contact

            var selectedNode = ContactsFolderTree.SelectedItem as TreeNode;

            if (selectedNode != null && !string.IsNullOrEmpty(selectedNode.EntryIdString))
            {
                // Open PST files individually to avoid locking
                using (var fileStream = new FileStream(selectedNode.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The file is opened read-only and shared for reading, and it is closed when
                    // this block ends, so every message must be read inside it.
                    using (var pst = PersonalStorage.FromStream(fileStream))
                    {
                        var selectedFolder = pst.GetFolderById(selectedNode.EntryIdString);
                        // Each message in the folder becomes a ContactInfo, and its type is not
                        // checked first.
                        foreach (MapiMessage message in selectedFolder.EnumerateMapiMessages())
                        {
                            
                            // After the loop, Contacts is replaced by a new collection ordered by
                            // FullName, and UpdateContacts then runs even if nothing was loaded.
                            viewModel.Contacts.Add(ContactInfo.FromMapiMessage(message));

                        }


                        // After loading contacts
                        viewModel.Contacts = new ObservableCollection<ContactInfo>(viewModel.Contacts.OrderBy(c => c.FullName));
                    }
                }
            }

            // ✅ Force update after setting SelectedContact
            viewModel.UpdateContacts();
        }

    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.DataContext is ContactViewModel contactList)  // Ensure DataContext is set correctly
        {
            try
            {
                // Get the selected contact
                var selectedMessage = (ContactInfo)ContactListView.SelectedItem;
                // A null selection, such as after the list is cleared, leaves SelectedContact as
                // it was; a failed cast is caught and ignored.
                if (selectedMessage != null)
                {
                    // Update ViewModel with the selected contact
                    contactList.SelectedContact = selectedMessage;

                }
            }
            catch (Exception)
            {

            }
        }
    }
}
