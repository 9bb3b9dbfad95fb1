using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
namespace BelveNia.Views;

public partial class CalendarWeekView : UserControl
{
    private partial class XamlClosure_9
    {
        public static object Build_1(IServiceProvider param)
        {
            var __parent0 = new UniformGrid();
            __parent0.SetValue(UniformGrid.ColumnsProperty, 7, BindingPriority.Template);
            return __parent0;
        }

        public static object Build_2(IServiceProvider param)
        {
            var __parent0 = new StackPanel
            {
                Spacing = 5,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Children =
                {
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("DayNumber"),
                        Margin = new Thickness(5, 0, 5, 10),
                        FontWeight = FontWeight.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("MonthDay"),
                        FontSize = 16,
                        Margin = new Thickness(5, 0, 5, 10),
                        FontWeight = FontWeight.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("CalendarDays"),
                        ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)Build_3(param)),
                        Styles =
                        {
                            new Style(x => x.OfType<ContentPresenter>())
                            {
                                Setters =
                                {
                                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                                },
                            },
                        },
                    },
                },
            };
            return __parent0;
        }
    }
}
