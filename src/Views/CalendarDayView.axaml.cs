/*
 * Code-behind for a calendar day view: pressing an appointment or event element opens the flyout
 * attached to that element in the markup, so both handlers behave the same.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;

namespace BelveNia.Views
{
    public partial class CalendarDayView : UserControl
    {
        public CalendarDayView()
        {
            // Loads the markup, which must happen before any attached flyout can be shown.
            InitializeComponent();
        }

        private void Appointment_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // A sender that is not a Control is ignored, so no flyout opens.
            if (sender is Control ctrl)
                FlyoutBase.ShowAttachedFlyout(ctrl);
        }

        private void Event_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            if (sender is Control ctrl)
                FlyoutBase.ShowAttachedFlyout(ctrl);
        }
    }
}
