/*
 * Returns one of six fixed named colors chosen uniformly at random; random.Next(colors.Count)
 * yields an index from 0 to 5, one per list entry.
 */
using System;
using Avalonia.Media;
using System.Collections.Generic;

namespace BelveNia.Helpers
{
    public class ColorSelector
    {
        private static readonly List<Color> colors = new()
        {
            Colors.Red,
            Colors.Blue,
            Colors.Green,
            Colors.Purple,
            Colors.Orange,
            Colors.Teal
        };

        private static readonly Random random = new();

        public static Color GetRandomColor()
        {
            int index = random.Next(colors.Count);
            return colors[index];
        }
    }

}
