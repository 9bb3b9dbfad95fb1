/*
 * Code-behind for an export dialog that re-centres itself on its parent's screen and runs an
 * export in stages. The export handler checks the view model's choices and the licence, shows the
 * demo notice, and collects extra options from follow-up dialogs depending on the format. It then
 * hands everything to a progress window and reports how that window ended. Cancelling any dialog
 * along the way returns without exporting. Other handlers drag the window by its title bar and
 * change the main button's caption when the live server option is toggled.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BelveNia.Helpers.Enums;
using BelveNia.ViewModels;
using BelveNia.Views;

namespace BelveNia;

public partial class ExportWindow : Window
{
    /// <summary>
    /// Parameterless constructor; it sets up no positioning handlers.
    /// </summary>
    public ExportWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes the window and keeps it centred on the parent window's screen
    /// </summary>
    public ExportWindow(Window parentWindow)
    {
        InitializeComponent();
        // The window is re-centred both when it first opens and on every size change, so it stays
        // centred after its content resizes.
        Opened += (_, _) => AdjustWindowSize(parentWindow);
        SizeChanged += (_, _) => AdjustWindowSize(parentWindow);
    }

    private void AdjustWindowSize(Window parentWindow)
    {
        // Posted at Background priority so the code runs after pending layout work, when Bounds
        // holds the window's measured size.
        Dispatcher.UIThread.Post(() =>
        {
            // The window is centred on the working area of the screen that holds the parent, not
            // on the parent window itself; if no screen is found, the position is left unchanged.
            var parentScreen = Screens.ScreenFromVisual(parentWindow);

            if (parentScreen != null)
            {

                double scaling = RenderScaling;
                // Bounds are in device-independent units and Position is in physical pixels, so
                // the size is scaled first: an 800-wide window at scaling 1.25 covers 1000 pixels.
                double windowWidth = Bounds.Width * scaling;
                double windowHeight = Bounds.Height * scaling;

                double parentCenterX = parentScreen.WorkingArea.X + parentScreen.WorkingArea.Width / 2.0;
                double parentCenterY = parentScreen.WorkingArea.Y + parentScreen.WorkingArea.Height / 2.0;

                // With a working area at X 0 and 1920 wide, the centre is 960, so a
                // 1000-pixel-wide window gets a horizontal coordinate of 460.
                double top = parentCenterX - windowWidth / 2;
                double left = parentCenterY - windowHeight / 2;

                Position = new PixelPoint((int)top, (int)left);
            }
        }, DispatcherPriority.Background);
    }

    /// <summary>
    /// Export button
    /// </summary>
    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is ExportWindowViewModel viewModel)
        {
            // Checks run in order and each failed check shows one message and stops. LiveServer
            // export is refused first for a personal licence.
            if (viewModel.ExportFormat == "LiveServer" && App.IsPersonalLicense)
            {
                await MessageBox.ShowAsync(this, "Business/Enterprize license is required to use this feature.", "Message", false, "OK");
                return;
            }

            if (!viewModel.IsAnyNodeChecked(viewModel.Nodes))
            {
                await MessageBox.ShowAsync(this, "Please select at least one folder to export from the folder tree.", "Message", false, "OK");
                return;
            }

            // The live server target needs no destination folder, so the path is only required for
            // file-based formats.
            if (viewModel.ExportFormat != "LiveServer" && string.IsNullOrEmpty(viewModel.DestinationPath))
            {
                await MessageBox.ShowAsync(this, "Please select a destination path.", "Message", false, "OK");
                return;
            }

            if (viewModel.IsDateFilterChecked)
            {
                if (viewModel.StartDate == null || viewModel.EndDate == null)
                {
                    await MessageBox.ShowAsync(this, "Please select both start and end dates to apply date filter.", "Message", false, "OK");
                    return;
                }
                // Equal start and end dates are accepted; only a start date after the end date is
                // rejected.
                if (viewModel.StartDate.Value > viewModel.EndDate.Value)
                {
                    await MessageBox.ShowAsync(this, "Please select a valid date range to filter messages by date.", "Message", false, "OK");
                    return;
                }
            }

            if (App.IsDemo)
            {
                var demoWindow = new DemoNotificationWindow();
                await demoWindow.ShowDialog(this);
                // Choosing to activate opens the activation dialog and ends the export. Otherwise
                // the export continues only if the demo notice returned Ok.
                if (demoWindow.ActivateNowRequested)
                {
                    await new ActivateWindow().ShowDialog(this);
                    return;
                }
                else if (demoWindow.Result != DialogResult.Ok)
                    return;
            }

            // Built before the format dialogs so that they can fill in their extra settings on
            // this same object.
            var progressViewModel = new ExportProgressViewModel(viewModel.Nodes, viewModel.ExportFormat, viewModel.DestinationPath, viewModel.IsDateFilterChecked, viewModel.StartDate, viewModel.EndDate, viewModel.SelectedConvention);
#nullable disable
            if (viewModel.ExportFormat == "pst")
            {
                // The size of the file behind the first node is passed to the PST options dialog.
                FileInfo fileInfo = new FileInfo(viewModel.Nodes[0].File);
                ExportPSTWindow exportPSTWindow = new ExportPSTWindow(fileInfo.Length);
                await exportPSTWindow.ShowDialog(this);
                if (exportPSTWindow.Result == DialogResult.Ok)
                {
                    progressViewModel.IsSeparatePst = exportPSTWindow.IsSeparatePST;
                    progressViewModel.IsSplitPSTChecked = exportPSTWindow.IsSplitPSTChecked;
                    progressViewModel.FileSize = exportPSTWindow.FileSize;
                    progressViewModel.SizeUnit = exportPSTWindow.SelectedSizeUnit;
                }
                else
                    return;
            }
            if (viewModel.ExportFormat == "LiveServer")
            {
                var window = new ExchangeServerWindow();
                await window.ShowDialog(this);
                if (window.Result == DialogResult.Ok)
                {
                    progressViewModel.ArchiveName = window.ArchiveName;
                    progressViewModel.IsPrimaryChecked = window.IsPrimaryChecked;
                }
                else 
                    return;

                // Server login runs only after the archive settings were accepted, and its
                // credentials are copied into the progress model.
                var loginWindow = new ExchangeLoginWindow();
                await loginWindow.ShowDialog(this);
                if (loginWindow.Result == DialogResult.Ok)
                {
                    progressViewModel.Client = loginWindow.Client;
                    progressViewModel.Server = loginWindow.Server;
                    progressViewModel.Email = loginWindow.Email;
                    progressViewModel.Password = loginWindow.Password;
                }
                else
                    return;
            }
#nullable enable

            var progressWindow = new ProgressWindow
            {
                DataContext = progressViewModel
            };

            await progressWindow.ShowDialog(this);
            // The progress window's result picks the message: Ok reports success, Error reports a
            // user cancel, and any other result shows the progress window's Error text.
            if (progressWindow.Result == DialogResult.Ok)
            {
                await MessageBox.ShowAsync(this, "Your data has been exported successfully at the specified location inside the folder named 'NordeLix'.", "Success", false, "OK");
            }
            else if (progressWindow.Result == DialogResult.Error)
            {
                await MessageBox.ShowAsync(this, "Process cancelled by user.", "Message", false, "OK");
            }
            else
            {
                await MessageBox.ShowAsync(this, progressWindow.Error, "Error", false, "OK");
            }
        }
    }

    /// <summary>
    /// Handles mouse press on the title bar to drag the window
    /// </summary>
    private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Starts a system window move from the pressed pointer, since the title bar is a plain
        // Border.
        BeginMoveDrag(e);
    }

    /// <summary>
    /// Close button
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// handles live server radio button check
    /// </summary>
    private void LiveServerRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        // For live server the main button leads to further dialogs, so its caption reads Next
        // instead of Export.
        ExportText.Text = "Next";
    }

    /// <summary>
    /// handles live server radio button unchecked
    /// </summary>
    private void LiveServerRadioButton_Unchecked(object sender, RoutedEventArgs e)
    {
        ExportText.Text = "Export";
    }

}
