/*
 * Static resources for the day view: an items-panel template giving a horizontally stretched
 * Canvas, and 24 hour labels from 00:00 to 23:00.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using System.Linq;

namespace BelveNia.Views;

public partial class CalendarDayView : UserControl
{
    public static readonly FuncTemplate<Panel?> DayItemsPanel = new(() => new Canvas
    {
        HorizontalAlignment = HorizontalAlignment.Stretch
    });

    public static readonly string[] Hours = [.. Enumerable.Range(0, 24).Select(h => $"{h:00}:00")];
}
