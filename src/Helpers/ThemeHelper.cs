using Avalonia.Styling;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelveNia.Helpers
{
    /// <summary>
    /// Rewrites email HTML for a dark theme by swapping known light backgrounds and dark text
    /// colours, then forcing the given colours with !important rules.
    /// </summary>
    public static class ThemeHelper
    {
        
        /// <summary>
        /// Only six-digit hex forms are listed. Matching ignores case, so #FFFFFF is caught, but
        /// #fff or rgb(255,255,255) are not.
        /// </summary>
        private static readonly HashSet<string> LightBackgroundColors = new HashSet<string>
        {
            "#ffffff", "#f1f1f1", "#f5f5f5", "#f8f8f8", "#fafafa",
            "#e8e8e8", "#eeeeee", "#e5e5e5", "#f0f0f0", "#f9f9f9"
        };
        static readonly HashSet<string> DarkTextColors = new HashSet<string>
        {
            "#000000", "#333333", "#555555", "#666666", "#777777",
            "#222222", "#444444", "#111111", "#0a0a0a", "#292929"
        };
        /// <summary>
        /// The style block is injected after the colour replacements, so its own colours are never
        /// rewritten by them.
        /// </summary>
        public static string ConvertToDarkTheme(string html, string backgroundColor, string foregroundColor)
        {
            if (string.IsNullOrEmpty(html))
            {
                throw new ArgumentException("HTML content cannot be null or empty.", nameof(html));
            }

            if (string.IsNullOrEmpty(backgroundColor) || string.IsNullOrEmpty(foregroundColor))
            {
                throw new ArgumentException("Background and foreground colors cannot be null or empty.");
            }

            // Ensure that the HTML has <html>, <head>, and <body> tags
            html = WrapHtmlContent(html);

            // Replace light background colors in style attributes
            foreach (var color in LightBackgroundColors)
            {
                // The patterns search the whole text, so colours in <style> blocks and plain text
                // are replaced as well as style attributes.
                html = ReplaceColor(html, color, backgroundColor, isBackground: true);
            }

            // Replace dark text colors in style attributes
            foreach (var color in DarkTextColors)
            {
                html = ReplaceColor(html, color, foregroundColor, isBackground: false);
            }

            // Inject global styles to ensure consistency
            html = InjectGlobalStyle(html, backgroundColor, foregroundColor);

            // Replace hardcoded anchor tag colors
            html = ReplaceAnchorColors(html, foregroundColor);

            return html;
        }

        private static string WrapHtmlContent(string html)
        {
            // Check if <html> and <body> tags are present
            bool hasHtmlTag = Regex.IsMatch(html, @"<html[^>]*>", RegexOptions.IgnoreCase);
            bool hasBodyTag = Regex.IsMatch(html, @"<body[^>]*>", RegexOptions.IgnoreCase);

            // With neither tag present, the whole input becomes the body of a new document.
            if (!hasHtmlTag && !hasBodyTag)
            {
                // Wrap the entire content in <html>, <head>, and <body> tags
                html = "<html><head></head><body>" + html + "</body></html>";
            }
            else if (!hasHtmlTag && hasBodyTag)
            {
                // Add <html> and <head> tags
                html = "<html><head></head>" + html + "</html>";
            }
            else if (hasHtmlTag && !hasBodyTag)
            {
                // Add <body> tags within the <html>
                html = Regex.Replace(html, @"(<html[^>]*>\s*(?:<head>.*?</head>)?\s*)", "$1<body>", RegexOptions.IgnoreCase);
                // The closing tag is appended at the very end of the string.
                html += "</body>";
            }

            return html;
        }

        /// <summary>
        /// Replaces a specific color in the style attributes of HTML tags.
        /// </summary>
        /// <param name="html">The HTML content.</param>
        /// <param name="oldColor">The color to be replaced.</param>
        /// <param name="newColor">The color to replace with.</param>
        /// <param name="isBackground">Indicates whether the color replacement is for background or text.</param>
        /// <returns>The updated HTML content.</returns>
        private static string ReplaceColor(string html, string oldColor, string newColor, bool isBackground)
        {
            // Define a regex pattern specific to background or text colors
            string pattern = isBackground
                ? $@"(background(?:-color)?\s*:\s*)({oldColor})"
                : $@"((?<!-)color\s*:\s*)({oldColor})";

            // The (?<!-) lookbehind stops text replacement from touching background-color,
            // border-color and similar properties.
            return Regex.Replace(html, pattern, m =>
            {
                string prefix = m.Groups[1].Value;
                string suffix = m.Value.EndsWith("!important") ? " !important" : "";
                return prefix + newColor + suffix;
            }, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Injects a global style block into the HTML to ensure consistent background and text colors.
        /// </summary>
        /// <param name="html">The HTML content.</param>
        /// <param name="backgroundColor">The dark background color.</param>
        /// <param name="foregroundColor">The light text color.</param>
        /// <returns>The updated HTML content.</returns>
        private static string InjectGlobalStyle(string html, string backgroundColor, string foregroundColor)
        {
            // Applies to body, div and p only; other elements keep their own colours unless the
            // replacements above changed them.
            string globalStyle = $@"
            <style>
                body, div, p {{
                    background-color: {backgroundColor} !important;
                    color: {foregroundColor} !important;
                }}
            </style>";

            // Check if <head> exists; if not, add it
            if (Regex.IsMatch(html, @"<head[^>]*>", RegexOptions.IgnoreCase))
            {
                // Inject the global style within the existing <head>
                return Regex.Replace(html, @"(<head[^>]*>)", m => m.Groups[1].Value + globalStyle, RegexOptions.IgnoreCase);
            }
            else
            {
                // Insert a <head> section with the global style after <html> tag
                return Regex.Replace(html, @"(<html[^>]*>)", m => m.Groups[1].Value + "<head>" + globalStyle + "</head>", RegexOptions.IgnoreCase);
            }
        }
        /// <summary>
        /// Replaces hardcoded colors in anchor (<a>) tags to ensure visibility.
        /// </summary>
        /// <param name="html">The HTML content.</param>
        /// <param name="foregroundColor">The light text color.</param>
        /// <returns>The updated HTML content.</returns>
        private static string ReplaceAnchorColors(string html, string foregroundColor)
        {
            // Regex to capture <a> tags with existing style attributes
            return Regex.Replace(html, @"<a\s+([^>]*)>", m =>
            {
                string attributes = m.Groups[1].Value;

                // If the <a> tag has a style attribute, update it
                if (attributes.Contains("style"))
                {
                    // Only double-quoted style attributes get the colour. For example,
                    // style="font-weight:bold" becomes style="font-weight:bold; color: #eee
                    // !important;", appended last so it overrides earlier declarations.
                    attributes = Regex.Replace(attributes, @"(style\s*=\s*""[^""]*)""", $"$1; color: {foregroundColor} !important;\"");
                }
                else
                {
                    // If no style attribute, add one with the desired color
                    attributes += $" style=\"color: {foregroundColor} !important;\"";
                }

                // The tag is rebuilt with a single space. A bare <a> with no attributes does not
                // match \s+ and is left alone.
                return $"<a {attributes}>";
            }, RegexOptions.IgnoreCase);
        }
    }
}
