/*
 * Code-behind for a mail preview window that lets the user open or save an attachment, save the
 * shown message in one of several formats, or print it. Every menu handler first checks
 * App.IsDemo; in demo mode it shows a license notice and returns. Otherwise it takes the item to
 * act on from the clicked MenuItem's CommandParameter. Saving the message also needs the
 * DataContext to be a MessagePreviewViewModel holding a MapiMessage, because the MessageInfo
 * parameter only supplies the subject for the file name. Open and save errors are shown in a
 * message box.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelveNia
{
    public partial class MessagePreviewWindow : Window
    {
        public MessagePreviewWindow()
        {
            // Loads the controls declared in XAML, including MailViewer, which PrintMessage_Click
            // uses, so it must run before any handler touches named controls.
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Lets the user move the window by pressing on the Border, using the press event args
            // to start the system drag.
            this.BeginMoveDrag(e);
        }

        /// <summary>
        /// Declared async void because it is an event handler; nothing awaits it, so every
        /// exception has to be caught inside.
        /// </summary>
        private async void OpenAttachment_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (App.IsDemo)
                {
                    Window? mainWindow = this.VisualRoot as Window;
                    await Views.MessageBox.ShowAsync(mainWindow, "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                // Acts only when the sender is a MenuItem whose CommandParameter is a
                // MapiAttachment; any other sender does nothing.
                if (sender is MenuItem menuItem && menuItem.CommandParameter is MapiAttachment attachment)
                    await FileHelper.SaveAndOpenAttachment(attachment);
            }
            catch (Exception ex)
            {
                // VisualRoot may not be a Window, in which case null is passed as the owner of the
                // error box.
                await Views.MessageBox.ShowAsync(this.VisualRoot as Window, ex.Message, "Error", false, "OK");
            }
        }

        private async void SaveAttachment_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (App.IsDemo)
                {
                    Window mainWindow = this.VisualRoot as Window;
                    await Views.MessageBox.ShowAsync(mainWindow, "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                // If form window is null, stop execution
                Window? mainForm = this.VisualRoot as Window;
                // The save dialog comes from this window's StorageProvider, so without a window
                // there is nothing to show and the handler returns.
                if (mainForm == null) return;
                // Check menu item and parameter type
                if (sender is MenuItem menuItem && menuItem.CommandParameter is MapiAttachment attachment)
                {
                    // Path.GetExtension returns null for a null name, hence the fallback. For
                    // "report.pdf" it gives ".pdf", producing the choice "PDF File" with pattern
                    // "*.pdf"; with no extension the label is " File" and the pattern "*".
                    string extension = System.IO.Path.GetExtension(attachment.FileName) ?? "";
                    // A blank or whitespace file name falls back to "Attachment" as the suggested
                    // name.
                    string suggestedFileName = string.IsNullOrWhiteSpace(attachment.FileName) ? "Attachment" : attachment.FileName;

                    var storageProvider = mainForm.StorageProvider;

                    // Open a save file dialog

                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Save Attachment",
                        SuggestedFileName = suggestedFileName,
                        DefaultExtension = extension,
                        ShowOverwritePrompt = true,
                        FileTypeChoices = new List<FilePickerFileType>
                        {
                            new FilePickerFileType(extension.TrimStart('.').ToUpper() + " File")
                            {
                                // The MIME type is the attachment's MimeTag when set, otherwise
                                // application/octet-stream.
                                Patterns = new[] { "*" + extension },
                                MimeTypes = new[] { !string.IsNullOrEmpty(attachment.MimeTag) ? attachment.MimeTag : "application/octet-stream" }
                            }
                        }
                    });

                    // If user selected a file, save attachment content
                    if (file != null)
                    {
                        // The using declaration disposes the stream when the if block ends, after
                        // Save has written the content.
                        using var stream = await file.OpenWriteAsync();
                        attachment.Save(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                await Views.MessageBox.ShowAsync(this.VisualRoot as Window, ex.Message, "Error", false, "OK");
            }
        }

        private async void SaveMessage_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (App.IsDemo)
                {
                    await Views.MessageBox.ShowAsync((Window)this.VisualRoot, "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                // Check menu item and parameter type
                if (sender is MenuItem menuItem && menuItem.CommandParameter is MessageInfo message)
                {
                    // Get top-level window instance
                    var topLevel = TopLevel.GetTopLevel(this);
                    // Uses TopLevel.GetTopLevel rather than VisualRoot; with no top level or
                    // storage provider no dialog can open, so it returns.
                    if (topLevel?.StorageProvider == null) return;

                    // Prepare suggested file name
                    string? suggestedName = string.IsNullOrEmpty(message.Subject) ? "(no subject)" : message.Subject;
                    // Each run of characters that is invalid in a file name becomes one "_"; on
                    // Windows "Re: a/b" becomes "Re_ a_b". The set of invalid characters depends
                    // on the platform.
                    suggestedName = string.Join("_", suggestedName.Split(System.IO.Path.GetInvalidFileNameChars()));
                    // Keeps at most the first 25 characters of the cleaned subject.
                    if (suggestedName.Length > 25) suggestedName = suggestedName.Substring(0, 25);
                    string extension = ".eml";

                    // Open a save file dialog
                    var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Save Message",
                        SuggestedFileName = suggestedName,
                        DefaultExtension = extension,
                        ShowOverwritePrompt = true,
                        FileTypeChoices = new List<FilePickerFileType>
                        {
                            new FilePickerFileType(extension.TrimStart('.').ToUpper() + " Format")
                            {
                                // EML is the first of six choices and DefaultExtension is ".eml",
                                // so a name typed without an extension is treated as EML.
                                Patterns = new[] { "*" + extension }
                            },
                            new FilePickerFileType("EMLX Format")
                            {
                                Patterns = new[] { "*.emlx" }
                            },
                            new FilePickerFileType("MSG Format")
                            {
                                Patterns = new[] { "*.msg" }
                            },
                            new FilePickerFileType("HTML Format")
                            {
                                Patterns = new[] { "*.html" }
                            },
                            new FilePickerFileType("MHTML Format")
                            {
                                Patterns = new[] { "*.mhtml" }
                            },
                            new FilePickerFileType("Outlook Template Format")
                            {
                                Patterns = new[] { "*.oft" }
                            }
                        }
                    });

                    // If the user selected a file, write to it
                    if (file != null && DataContext is ViewModels.MessagePreviewViewModel { MapiMessage: { } mapimsg })
                    {
                        using var stream = await file.OpenWriteAsync();
                        // The format comes from the extension of the chosen file name, not from
                        // which filter was picked.
                        var extensionSelected = Path.GetExtension(file.Name);
                        // HTML and MHTML are written from this converted MailMessage, while the
                        // other formats are written straight from the MapiMessage.
                        var msg = mapimsg.ToMailMessage(new MailConversionOptions());
                        // The match is case-sensitive, so ".HTML" or ".Msg" falls to the default
                        // branch and is saved as EML.
                        switch (extensionSelected)
                        {
                            case ".html":
                                // Embeds resources as base64 style so the HTML file stands alone,
                                // and writes the header, full sender and recipient addresses (To,
                                // Cc, Bcc) and any calendar event.
                                msg.Save(stream, new HtmlSaveOptions { ResourceRenderingMode = ResourceRenderingMode.AsBase64StringStyle, HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress
                                    | HtmlFormatOptions.WriteCompleteToEmailAddress | HtmlFormatOptions.WriteCompleteCcEmailAddress | HtmlFormatOptions.WriteCompleteBccEmailAddress | HtmlFormatOptions.RenderCalendarEvent });
                                break;
                            case ".emlx":
                                mapimsg.Save(stream, SaveOptions.DefaultEmlx);
                                break;
                            case ".msg":
                                // MSG is written in its Unicode variant.
                                mapimsg.Save(stream, SaveOptions.DefaultMsgUnicode);
                                break;
                            case ".mhtml":
                                // MHTML keeps the original date, includes attachments and full
                                // addresses, and is laid out in the DisplayAsOutlook style.
                                msg.Save(stream, new MhtSaveOptions { MhtFormatOptions = MhtFormatOptions.WriteHeader | MhtFormatOptions.WriteCompleteEmailAddress | MhtFormatOptions.WriteCompleteToEmailAddress
                                    | MhtFormatOptions.WriteCompleteCcEmailAddress | MhtFormatOptions.WriteCompleteBccEmailAddress | MhtFormatOptions.DisplayAsOutlook, PreserveOriginalDate = true, SaveAttachments = true });
                                break;
                            case ".oft":
                                mapimsg.Save(stream, SaveOptions.DefaultOft);
                                break;
                            default:
                                // Covers ".eml" and any extension not listed above.
                                mapimsg.Save(stream, SaveOptions.DefaultEml);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Views.MessageBox.ShowAsync(this.VisualRoot as Window, ex.Message, "Error", false, "OK");
            }
        }

        /// <summary>
        /// Any failure while printing is caught without showing a message.
        /// </summary>
        private async void PrintMessage_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (App.IsDemo)
                {
                    Window? mainWindow = this.VisualRoot as Window;
                    await Views.MessageBox.ShowAsync(mainWindow, "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                // Invoke runs the async lambda on the UI thread and returns its Task, which is
                // awaited so the script call finishes before the handler ends.
                await Dispatcher.UIThread.Invoke(async () =>
                {
                    // Calls window.print() in the page shown by MailViewer.
                    await MailViewer.ExecuteScriptAsync("window.print()");
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
