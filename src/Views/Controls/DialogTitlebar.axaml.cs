/*
 * Title bar control for dialog windows that exposes a bindable icon and title. Its pointer and
 * button handlers find the hosting Window through the visual root, then close it or start a
 * system-driven drag move.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;

namespace BelveNia.Views.Controls;

public partial class DialogTitlebar : UserControl
{
    /// <summary>
    /// Styled properties back Icon and Title so XAML can bind or style them, and both default to
    /// null.
    /// </summary>
    public static readonly StyledProperty<Bitmap?> IconProperty =
        AvaloniaProperty.Register<DialogTitlebar, Bitmap?>(nameof(Icon));

    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<DialogTitlebar, string?>(nameof(Title));

    public Bitmap? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public DialogTitlebar()
    {
        InitializeComponent();
    }

    private void OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            _ = Parent as Window;
        }
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        var window = this.VisualRoot as Window;
        window!.Close();
    }

    private void OnTitleBarPointerPressed(object sender, PointerPressedEventArgs e)
    {
        var window = this.VisualRoot as Window;
        // Passing the press event lets the windowing system move the window until the button is
        // released.
        window!.BeginMoveDrag(e);
    }
}
