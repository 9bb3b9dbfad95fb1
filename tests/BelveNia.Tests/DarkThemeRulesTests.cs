using BelveNia.Helpers;
using System;
using Xunit;

namespace BelveNia.Tests;

public class DarkThemeRulesTests
{
    [Fact]
    public void ThemeHelper_wraps_a_fragment_recolours_light_backgrounds_dark_text_and_links_only()
    {
        var html = ThemeHelper.ConvertToDarkTheme(
            "<div style=\"background-color:#FFFFFF;color:#333333\">Hi <a href=\"x\" style=\"color:#1F3864\">l</a> <a href=\"y\">m</a></div>" +
            "<table><tr><td style=\"background-color:#333333\">d</td></tr></table>", "#202020", "#FFFFFF");

        Assert.StartsWith("<html><head>", html);
        Assert.Contains("background-color: #202020 !important;", html);
        Assert.Contains("</style></head><body><div style=\"background-color:#202020;color:#FFFFFF\">", html);
        Assert.Contains("<td style=\"background-color:#333333\">", html);
        Assert.Contains("<a href=\"x\" style=\"color:#1F3864; color: #FFFFFF !important;\">", html);
        Assert.Contains("<a href=\"y\" style=\"color: #FFFFFF !important;\">", html);
        Assert.Throws<ArgumentException>(() => ThemeHelper.ConvertToDarkTheme("", "#202020", "#FFFFFF"));
    }
}
