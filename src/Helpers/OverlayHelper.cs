/*
 * Defines an attached Avalonia property that lets any Control hold another Control as overlay
 * content.
 */
using Avalonia;
using Avalonia.Controls;

namespace BelveNia.Helpers
{
    public class OverlayHelper
    {
        /// <summary>
        /// Registered with OverlayHelper as owner and Control as host type. Its default value is
        /// null.
        /// </summary>
        public static readonly AttachedProperty<Control?> OverlayContentProperty =
            AvaloniaProperty.RegisterAttached<OverlayHelper, Control, Control?>(
                "OverlayContent");

        public static void SetOverlayContent(Control element, Control? value) =>
            element.SetValue(OverlayContentProperty, value);

        public static Control? GetOverlayContent(Control element) =>
            element.GetValue(OverlayContentProperty);
    }
}
