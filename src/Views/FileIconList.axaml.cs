/*
 * Builds, in code, a vertical list with one row per hard-coded file extension, each row pairing a
 * path icon looked up by that extension with the extension's text, and makes that list the
 * control's whole content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using BelveNia.Helpers;

namespace BelveNia.Views
{
    public partial class FileIconList : UserControl
    {
        public FileIconList()
        {
            InitializeComponent();
            var panel = new StackPanel();
            var extensions = new[] { ".txt", ".jpg", ".mp3", ".mp4", ".pdf", ".zip" , ".cs" , ".exe" , ".xls" , ".ppt" , ".mdb" , ".ost" , ".mhtml" , ".sql" , ".abc" };

            foreach (var ext in extensions)
            {
                var icon = new PathIcon
                {
                    Data = FileIconHelper.GetIconForExtension(ext),
                    Margin = new Thickness(5)
                };
                // Centering keeps the text level with the icon inside the horizontal row.
                var label = new TextBlock
                {
                    Text = ext,
                    VerticalAlignment = VerticalAlignment.Center
                };
                var row = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };
                row.Children.Add(icon);
                row.Children.Add(label);
                panel.Children.Add(row);
            }

            // Assigning Content after InitializeComponent replaces anything the loaded markup
            // placed in the control.
            Content = panel;
        }
    }
}
