/*
 * Lets the user drag the hosting window by pressing the left button on this bar and moving the
 * pointer, and exposes three bindable commands for minimize, maximize and close. A press stores
 * the pointer's offset from the window origin, captures the pointer and subscribes to the window's
 * pointer events. Each move places the window at pointer minus that offset, and release clears the
 * drag state and unsubscribes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Windows.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Animation;
using Avalonia;

namespace BelveNia.Views.Controls;

public partial class TestTitleBar : UserControl
{
    private bool _isDragging = false;
    private Window? _window;
    /// <summary>
    /// Offset in screen pixels from the window's top-left corner to the press point. For example, a
    /// press at screen (300,120) with the window at (100,100) stores (200,20), so a move to
    /// (500,200) puts the window at (300,180).
    /// </summary>
    private PixelPoint _pressOffset;

    public TestTitleBar()
    {
        InitializeComponent();
    }


    public static readonly StyledProperty<ICommand?> MinimizeCommandProperty =
        AvaloniaProperty.Register<TestTitleBar, ICommand?>(nameof(MinimizeCommand))!;

    public static readonly StyledProperty<ICommand?> MaximizeCommandProperty =
        AvaloniaProperty.Register<TestTitleBar, ICommand?>(nameof(MaximizeCommand))!;

    public static readonly StyledProperty<ICommand?> CloseCommandProperty =
        AvaloniaProperty.Register<TestTitleBar, ICommand?>(nameof(CloseCommand))!;

    public ICommand? MinimizeCommand
    {
        get => GetValue(MinimizeCommandProperty);
        set => SetValue(MinimizeCommandProperty, value);
    }

    public ICommand? MaximizeCommand
    {
        get => GetValue(MaximizeCommandProperty);
        set => SetValue(MaximizeCommandProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    private void TitleBar_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _window = (Avalonia.Controls.Window?)this.VisualRoot;
        if (_window == null)
            return;
        var point = e.GetCurrentPoint(this);
        if (point.Properties.IsLeftButtonPressed)
        {
            _isDragging = true;
            _pressOffset = this.PointToScreen(point.Position) - _window.Position;
            // Capturing keeps move and release events coming to this control when the pointer
            // leaves the bar during a fast drag.
            e.Pointer.Capture(this);
              _window.PointerPressed += WindowPointerPressed;
              _window.PointerMoved += WindowPointerMoved;
        }

    }

    private void WindowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (_isDragging)
        {
            var point = e.GetCurrentPoint(_window);
            if (point.Properties.IsLeftButtonPressed)
            {
                e.Pointer.Capture(this);
            }
        }
    }

    private void WindowPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_isDragging)
        {
            if (_window != null)
            {
                // The position is converted to absolute screen coordinates, so it stays correct
                // while the bar moves with the window.
                var screenPos = this.PointToScreen(e.GetPosition(this));

                _window.Position = screenPos - _pressOffset;
            }
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);

        _isDragging = false;
        e.Pointer.Capture(null);
        if (_window != null)
        {
            // Removing the handlers here stops later pointer moves from repositioning the window
            // once the drag ends.
            _window.PointerPressed -= WindowPointerPressed;
            _window.PointerMoved -= WindowPointerMoved;
        }
    }
}
