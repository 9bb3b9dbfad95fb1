/*
 * Builds the list of named brushes that a color view binds to. The constructor starts an
 * asynchronous load from ColorHelper and returns before it finishes, so Colors begins empty and
 * grows as entries arrive, raising collection-change notifications. AddColor is a second route
 * that resolves a single theme resource under the current theme variant. ColorInfo is the bound
 * row type pairing a name with a brush.
 */
using Avalonia;
using Avalonia.Media;

using BelveNia.Helpers;

using System.Collections.ObjectModel;

namespace BelveNia.ViewModels;

public class SystemColorListViewModel : ViewModelBase
{
    public ObservableCollection<ColorInfo> Colors { get; set; }

    public SystemColorListViewModel()
    {
        // Colors must exist before AddColors runs, because entries are appended to it after the
        // await.
        Colors = [];
        AddColors();
    }

    void PopulateColors()
    {
        // LightTheme colors
        AddColor("SystemAccentColor (Light)", "SystemAccentColor");
        AddColor("SystemAltHighColor (Light)", "SystemAltHighColor");
        AddColor("SystemAltLowColor (Light)", "SystemAltLowColor");
        AddColor("SystemAltMediumColor (Light)", "SystemAltMediumColor");
        AddColor("SystemAltMediumHighColor (Light)", "SystemAltMediumHighColor");
        AddColor("SystemAltMediumLowColor (Light)", "SystemAltMediumLowColor");
        AddColor("SystemBaseHighColor (Light)", "SystemBaseHighColor");
        AddColor("SystemBaseLowColor (Light)", "SystemBaseLowColor");
        AddColor("SystemBaseMediumColor (Light)", "SystemBaseMediumColor");
        AddColor("SystemBaseMediumHighColor (Light)", "SystemBaseMediumHighColor");
        AddColor("SystemBaseMediumLowColor (Light)", "SystemBaseMediumLowColor");
        AddColor("SystemChromeAltLowColor (Light)", "SystemChromeAltLowColor");
        AddColor("SystemChromeBlackHighColor (Light)", "SystemChromeBlackHighColor");
        AddColor("SystemChromeBlackLowColor (Light)", "SystemChromeBlackLowColor");
        AddColor("SystemChromeBlackMediumLowColor (Light)", "SystemChromeBlackMediumLowColor");
        AddColor("SystemChromeBlackMediumColor (Light)", "SystemChromeBlackMediumColor");
        AddColor("SystemChromeDisabledHighColor (Light)", "SystemChromeDisabledHighColor");
        AddColor("SystemChromeDisabledLowColor (Light)", "SystemChromeDisabledLowColor");
        AddColor("SystemChromeHighColor (Light)", "SystemChromeHighColor");
        AddColor("SystemChromeLowColor (Light)", "SystemChromeLowColor");
        AddColor("SystemChromeMediumColor (Light)", "SystemChromeMediumColor");
        AddColor("SystemChromeMediumLowColor (Light)", "SystemChromeMediumLowColor");
        AddColor("SystemChromeWhiteColor (Light)", "SystemChromeWhiteColor");
        AddColor("SystemListLowColor (Light)", "SystemListLowColor");
        AddColor("SystemListMediumColor (Light)", "SystemListMediumColor");
        AddColor("SystemErrorTextColor (Light)", "SystemErrorTextColor");
        AddColor("SystemBackgroundColor (Light)", "SystemBackgroundColor");
        AddColor("SystemForegroundColor (Light)", "SystemForegroundColor");
        AddColor("SystemHighlightColor (Light)", "SystemHighlightColor");
        AddColor("SystemTextColor (Light)", "SystemTextColor");
    }

    /// <summary>
    /// Looks the key up in the application styles for the active theme variant: a hit holding a
    /// Color becomes an opaque SolidColorBrush, a hit holding null becomes Transparent, and a miss
    /// adds nothing. Any other non-null resource type makes the Color cast throw.
    /// </summary>
    void AddColor(string name, string resourceKey)
    {
        if (Application.Current!.Styles.TryGetResource(resourceKey, Application.Current!.ActualThemeVariant, out var colorObj))
        {
            if (colorObj != null)
            {
                var solidBrush = new SolidColorBrush((Color)colorObj, 1);
                Colors.Add(new ColorInfo { Name = resourceKey, Color = solidBrush });
            }
            else
            {
                Colors.Add(new ColorInfo { Name = resourceKey, Color = Brushes.Transparent });
            }
        }
    }

    /// <summary>
    /// As async void it cannot be awaited, and an exception raised after the await does not reach
    /// the constructor. Each key/value pair from ColorHelper becomes one ColorInfo, added in the
    /// helper's enumeration order.
    /// </summary>
    async void AddColors()
    {
        var keys = await ColorHelper.GetSystemColorsAsync();

        foreach (var key in keys)
        {
            Colors.Add(new ColorInfo { Name = key.Key, Color = key.Value });
        }
    }
}

/// <summary>
/// Row bound per color: a name and the brush for it.
/// </summary>
public class ColorInfo
{
    public string Name { get; set; }
    public IBrush Color { get; set; }
}
