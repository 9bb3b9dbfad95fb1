using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BelveNia.ViewModels;

namespace BelveNia.Views;

public class SystemColorList : UserControl
{
    public SystemColorList()
    {
        InitializeComponent();
        DataContext = new SystemColorListViewModel();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
