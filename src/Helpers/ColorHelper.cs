/*
 * Picks random brushes that suit the current light or dark theme, and collects the FluentTheme's
 * brush resources. The bright and dark pickers draw random RGB values and retry until perceived
 * luminance falls in their range. GetRandomColor chooses between them from
 * Application.Current.ActualThemeVariant. GetSystemColorsAsync needs a FluentTheme among the
 * application styles and throws InvalidOperationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace BelveNia.Helpers
{
    public class ColorHelper
    {
        public static SolidColorBrush GetRandomBrightColor()
        {
            byte r, g, b;
            double brightness;

            // Draws fresh channels and redraws until the luminance is at least 0.5.
            do
            {
                r = (byte)random.Next(256);
                g = (byte)random.Next(256);
                b = (byte)random.Next(256);

                // Rec. 601 luma weights scaled to 0–1. Pure green (0,255,0) gives 0.587 and
                // passes. Pure blue (0,0,255) gives 0.114 and is redrawn.
                brightness = (0.299 * r + 0.587 * g + 0.114 * b) / 255;
            }
            while (brightness < 0.5);

            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        public static SolidColorBrush GetRandomDarkColor()
        {
            byte r, g, b;
            double brightness;

            // Accepts luminance up to 0.8, so results between 0.5 and 0.8 can come from either
            // picker; pure blue at 0.114 passes here.
            do
            {
                r = (byte)random.Next(256);
                g = (byte)random.Next(256);
                b = (byte)random.Next(256);

                brightness = (0.299 * r + 0.587 * g + 0.114 * b) / 255;
            }
            while (brightness > 0.8);

            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        private static readonly Random random = new Random();
        public static SolidColorBrush GetRandomColor()
        {
            SolidColorBrush randomBrush = GetRandomDarkColor();
            // The Light theme gets a bright color; any other resolved variant keeps the dark pick
            // made above.
            if(Application.Current.ActualThemeVariant == ThemeVariant.Light)
            {
                randomBrush = GetRandomBrightColor();
            }
            return randomBrush;
        }

        public static async Task<Dictionary<string, SolidColorBrush>> GetSystemColorsAsync()
        {
            var systemBrushDictionary = new Dictionary<string, SolidColorBrush>();

            FluentTheme fluentTheme = null;

            // Takes the first FluentTheme found; any later ones are ignored.
            foreach (var style in Application.Current.Styles)
            {
                if (style is FluentTheme ft)
                {
                    fluentTheme = ft;
                    break;
                }
            }

            if (fluentTheme == null)
            {
                throw new InvalidOperationException("FluentTheme is not found in the application styles.");
            }

            var themeDictionaries = fluentTheme.Resources.ThemeDictionaries;

            // Walks every theme dictionary but resolves each key against the current variant. A
            // key found in several dictionaries is overwritten, so the last match enumerated wins.
            // Only string keys whose resolved value is a SolidColorBrush are kept.
            foreach (var themeDictionary in themeDictionaries.Values)
            {
                if (themeDictionary is IResourceDictionary resourceDictionary)
                {
                    foreach (var resource in resourceDictionary)
                    {
                        if (resource.Key is string key &&
                            resourceDictionary.TryGetResource(key, Application.Current.ActualThemeVariant, out var resourceValue) &&
                            resourceValue is SolidColorBrush brush)
                        {
                            systemBrushDictionary[key] = brush;
                        }
                    }
                }
            }

            return systemBrushDictionary;
        }


       
    }
}
