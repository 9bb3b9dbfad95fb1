/*
 * Tests two private steps of PdfHelper through reflection. Call looks up a non-public static
 * method by name and casts its result to string, so renaming it or changing its parameters breaks
 * these tests at run time, not at build. One test feeds the CID replacement a MailMessage
 * converted from a sample message; the other checks how WrapHtml embeds the print stylesheet.
 */
using Aspose.Email;
using Aspose.Email.Storage.Pst;
using BelveNia.Helpers;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BelveNia.Tests;

public class PdfRulesTests
{
    // PdfHelper keeps these steps private; its public path hides them behind the HTML conversion.
    static string Call(string method, params object[] args) =>
        (string)typeof(PdfHelper).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args)!;

    [Fact]
    public void Cid_images_become_data_uris_and_unknown_cids_stay()
    {
        using var pst = PersonalStorage.FromFile(TestApp.SampleOst);
        // The second root subfolder holds IPM_SUBTREE in the sample, as TestApp.SampleInbox also
        // assumes.
        var photo = pst.RootFolder.GetSubFolders()[1].GetSubFolder("IPM_SUBTREE")!.GetSubFolder("Inbox")!
            .EnumerateMapiMessages().First(m => m.Subject == "Team photo from the offsite");

        var html = Call("ReplaceCidImages", "<img src=\"cid:PHOTO1@belvenia.example\"><img src='cid:other@x.example'>",
            photo.ToMailMessage(new MailConversionOptions()));

        // A cid that matches an attachment becomes a base64 PNG data URI inside the original
        // double quotes.
        Assert.StartsWith("<img src=\"data:image/png;base64,iVBORw0KGgo", html);
        // A cid with no matching attachment is left as written, single quotes included.
        Assert.EndsWith("<img src='cid:other@x.example'>", html);
    }

    [Fact]
    public void Html_is_wrapped_once_with_the_print_css()
    {
        var fragment = Call("WrapHtml", "\uFEFF  <p>Hello</p>");
        // A leading byte-order mark and whitespace are dropped, and the fragment is wrapped in a
        // full document with a style block holding @page.
        Assert.Matches(@"^\s*<!DOCTYPE html>\s*<html>\s*<head>\s*<meta charset='utf-8'>\s*<style>[^<]*@page[^<]*</style>\s*</head>\s*<body>\s*<p>Hello</p>\s*</body>\s*</html>$", fragment);

        var page = Call("WrapHtml", "<html><head><title>t</title></head><body><p>Hello</p></body></html>");
        // A complete page is not wrapped again; only the style block is inserted just before
        // </head>.
        Assert.Matches(@"^<html><head><title>t</title><style>[^<]*@page[^<]*</style></head><body><p>Hello</p></body></html>$", page);

        // Whitespace-only input gives an empty string, not an empty document.
        Assert.Equal("", Call("WrapHtml", "   "));
    }
}
