/*
 * Loads the control's markup, then gives each instance its own new view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BelveNia.ViewModels;

namespace BelveNia.Views;

public partial class SystemColorList : UserControl
{
    public SystemColorList()
    {
        InitializeComponent();
        // Setting it here replaces any data context inherited from a parent.
        DataContext = new SystemColorListViewModel();
    }
}
