using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace BelveNia.Views;

public partial class CalendarDayView : UserControl
{
    private static readonly FuncTemplate<Panel?> DayItemsPanel = new(() => new Canvas
    {
        HorizontalAlignment = HorizontalAlignment.Stretch
    });
}
