using Avalonia.Controls;
using Avalonia.Input;

namespace BelveNia.Views
{
    public partial class CalendarWeekView : UserControl
    {
        public CalendarWeekView()
        {
            // Builds the control tree from the paired XAML; this must run before any named child
            // is used.
            InitializeComponent();
        }

        /// <summary>
        /// Opens the flyout attached to whichever control raised the press, so one handler can
        /// serve many items.
        /// </summary>
        private void Event_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Ignores a sender that is not a Control, because ShowAttachedFlyout takes a Control.
            if (sender is Control control)
            {
                Avalonia.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(control);
            }
        }

        /// <summary>
        /// Behaves the same as Event_PointerPressed.
        /// </summary>
        private void Appointment_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (sender is Control control)
            {
                Avalonia.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(control);
            }
        }
    }
}
