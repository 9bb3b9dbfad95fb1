/*
 * Gives each address a brush from ColorHelper.GetRandomColor on first request and caches it,
 * ignoring case, so later calls return that same brush; null counts as the empty string.
 */
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace BelveNia.Helpers
{
    public class EmailColorMapper
    {
        private readonly Dictionary<string, SolidColorBrush> _colors = new(StringComparer.OrdinalIgnoreCase);

        public SolidColorBrush GetColorForEmail(string email)
        {
            email ??= "";
            if (!_colors.TryGetValue(email, out var brush))
            {
                brush = ColorHelper.GetRandomColor();
                _colors[email] = brush;
            }
            return brush;
        }
    }
}
