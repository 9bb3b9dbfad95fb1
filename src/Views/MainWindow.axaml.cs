/*
 * Main window that checks activation on construction and copies the demo and personal-licence
 * state into App's static flags.
 */
using Avalonia.Controls;
using BelveNia.Helpers;
using LicenseServer;

namespace BelveNia.Views;

public partial class MainWindow : Window
{
    public LicenseClient tlli;
    public bool IsDemo { get; set; } = true;

    private bool _exit;
    /// <summary>
    /// Setting true closes the window; setting false only stores the value.
    /// </summary>
    public bool Exit
    {
        get => _exit;
        set
        {
            _exit = value;
            if (value)
                Close();
        }
    }

    public MainWindow()
    {
        InitializeComponent();

        tlli = new LicenseClient(TLLIntegrationHelper.InitChunk);
        IsDemo = !tlli.IsActivated;
        App.IsDemo = IsDemo;
        App.IsPersonalLicense = tlli.IsPersonalLicense;
    }
}
