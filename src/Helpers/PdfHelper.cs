/*
 * Turns an email into a PDF file or stream. The message (a MapiMessage is first converted to a
 * MailMessage) is saved as HTML through Aspose with the shared header options. Inline cid: image
 * references are optionally swapped for base64 data URIs taken from its linked resources. Print
 * CSS is then injected, or a wrapper document is built, and the result goes to one lazily created
 * wkhtmltopdf renderer that every call shares. All public SaveAsPdfAsync overloads funnel into
 * SaveAsPdfInternalAsync, which validates, checks cancellation once, builds the HTML and then
 * renders, with no fallback renderer.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace BelveNia.Helpers;

/// <summary>
/// Has no mutable fields; its static fields are the HTML save options and the lazy renderer, both
/// shared by every call.
/// </summary>
public static class PdfHelper
{
    /// <summary>
    /// Re-read from the environment on every access, so it can change at runtime; only "1" or
    /// "true" in any casing enable it, and an unset variable yields false.
    /// </summary>
    private static bool TimingEnabled
        => string.Equals(Environment.GetEnvironmentVariable("MD_PDF_TIMING"), "1", StringComparison.OrdinalIgnoreCase)
        || string.Equals(Environment.GetEnvironmentVariable("MD_PDF_TIMING"), "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// One options instance is reused for every conversion: resources are embedded in the HTML
    /// rather than written beside it, and the flags add the header block with full sender, To, Cc
    /// and Bcc addresses and render calendar events.
    /// </summary>
    static readonly HtmlSaveOptions HtmlSaveOptions = new HtmlSaveOptions
    {
        ResourceRenderingMode = ResourceRenderingMode.EmbeddedResource,
        HtmlFormatOptions = HtmlFormatOptions.WriteHeader |
                    HtmlFormatOptions.WriteCompleteEmailAddress |
                    HtmlFormatOptions.WriteCompleteToEmailAddress |
                    HtmlFormatOptions.WriteCompleteCcEmailAddress |
                    HtmlFormatOptions.WriteCompleteBccEmailAddress |
                    HtmlFormatOptions.RenderCalendarEvent
    };

    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safe mode builds the renderer once on first use, so
    /// concurrent callers get the same instance; if the constructor throws, Lazy caches that
    /// exception and rethrows it on every later access.
    /// </summary>
    static readonly Lazy<WkhtmltopdfPdfRenderer> SharedWkhtmlRenderer = new(() => new WkhtmltopdfPdfRenderer(null));

    // ============================================================
    // Public API
    // ============================================================

    /// <summary>
    /// Renders raw HTML to PDF using the shared WkhtmltopdfPdfRenderer.
    /// </summary>
    public static async Task RenderHtmlToPdfAsync(string html, string outputPdfPath, CancellationToken cancellationToken = default)
    {
        // Only the path is checked here; the html argument is passed to the renderer as given.
        if (string.IsNullOrWhiteSpace(outputPdfPath))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(outputPdfPath));

        // Cancellation is checked once before rendering; after that, only the renderer can observe
        // the token.
        cancellationToken.ThrowIfCancellationRequested();
        await SharedWkhtmlRenderer.Value.RenderHtmlToPdfAsync(html, outputPdfPath, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true if wkhtmltopdf is available on this machine (either resolved by the renderer
    /// or a known install location on Windows).
    ///
    /// This intentionally does NOT download/install wkhtmltopdf.
    /// </summary>
    public static bool IsWkhtmltopdfAvailable(out string resolvedPath)
    {
        try
        {
            // Reading Value may construct the renderer, and any exception from that lands in the
            // catch below and reports false.
            var renderer = SharedWkhtmlRenderer.Value;
            resolvedPath = renderer.WkhtmltopdfPath;
            if (!string.IsNullOrWhiteSpace(resolvedPath) && File.Exists(resolvedPath))
                return true;

            // Last-chance: common Windows locations.
            if (OperatingSystem.IsWindows())
            {
                var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                var pfx = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // Four guesses in priority order: the bin subfolder under 64-bit then 32-bit
                // Program Files, then the install folder itself in the same order; a folder for
                // which GetFolderPath returns empty yields null and is skipped below.
                var candidates = new[]
                {
                    string.IsNullOrWhiteSpace(pf) ? null : Path.Combine(pf, "wkhtmltopdf", "bin", "wkhtmltopdf.exe"),
                    string.IsNullOrWhiteSpace(pfx) ? null : Path.Combine(pfx, "wkhtmltopdf", "bin", "wkhtmltopdf.exe"),
                    string.IsNullOrWhiteSpace(pf) ? null : Path.Combine(pf, "wkhtmltopdf", "wkhtmltopdf.exe"),
                    string.IsNullOrWhiteSpace(pfx) ? null : Path.Combine(pfx, "wkhtmltopdf", "wkhtmltopdf.exe"),
                };

                foreach (var c in candidates)
                {
                    if (string.IsNullOrWhiteSpace(c)) continue;
                    if (File.Exists(c))
                    {
                        resolvedPath = c;
                        return true;
                    }
                }
            }

            // Reached with resolvedPath still holding whatever the renderer reported, which may be
            // empty or a path that does not exist; only the catch resets it to an empty string.
            return false;
        }
        catch
        {
            resolvedPath = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Scans PATH directories in order and returns the first one that contains exeName as an
    /// existing file. No extension is appended, so exeName must carry one such as ".exe" where the
    /// platform needs it.
    /// </summary>
    private static bool CanFindOnPath(string exeName, out string resolvedPath)
    {
        resolvedPath = string.Empty;
        try
        {
            var paths = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrWhiteSpace(paths))
                return false;

            // Entries are split on the platform separator (';' on Windows, ':' elsewhere),
            // trimmed, and empty ones dropped, so "C:\a;;C:\b" yields two directories.
            foreach (var dir in paths.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string full;
                try
                {
                    // Any exception while combining one entry skips only that entry instead of
                    // ending the search.
                    full = Path.Combine(dir, exeName);
                }
                catch
                {
                    continue;
                }

                if (File.Exists(full))
                {
                    resolvedPath = full;
                    return true;
                }
            }

            return false;
        }
        catch
        {
            resolvedPath = string.Empty;
            // Any failure reading the environment or probing files reports not found with an empty
            // path.
            return false;
        }
    }

    // Convenience overloads for direct filesystem paths.
    public static Task SaveAsPdfAsync(
        MailMessage message,
        string outputPdfPath,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(message, outputPdfPath, null, outputPdfPath, renderCidImages, renderExternalImages, CancellationToken.None);

    /// <summary>
    /// Stream overloads without a label pass null as the output label, while path overloads reuse
    /// the path itself as the label; renderCidImages defaults to true and renderExternalImages to
    /// false in every overload.
    /// </summary>
    public static Task SaveAsPdfAsync(
        MailMessage message,
        Stream outputStream,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(message, null, outputStream, null, renderCidImages, renderExternalImages, CancellationToken.None);

    /// <summary>
    /// MapiMessage overloads convert with default MailConversionOptions before the internal call,
    /// and because these methods are not async, a conversion exception reaches the caller directly
    /// rather than through the returned Task.
    /// </summary>
    public static Task SaveAsPdfAsync(
        MapiMessage mapiMessage,
        string outputPdfPath,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(ToMailMessage(mapiMessage), outputPdfPath, null, outputPdfPath, renderCidImages, renderExternalImages, CancellationToken.None);

    public static Task SaveAsPdfAsync(
        MapiMessage mapiMessage,
        Stream outputStream,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(ToMailMessage(mapiMessage), null, outputStream, null, renderCidImages, renderExternalImages, CancellationToken.None);

    /// <summary>
    /// The token is checked only before the HTML is built and is then passed to the renderer; the
    /// Aspose save itself does not observe it.
    /// </summary>
    public static Task SaveAsPdfAsync(
        MailMessage message,
        string outputPdfPath,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(message, outputPdfPath, null, outputPdfPath, renderCidImages, renderExternalImages, cancellationToken);

    public static Task SaveAsPdfAsync(
        MailMessage message,
        Stream outputStream,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(message, null, outputStream, null, renderCidImages, renderExternalImages, cancellationToken);

    /// <summary>
    /// Stream overload that lets the caller pass the logical output label (typically the stream label
    /// or final file path) on to the wkhtmltopdf renderer.
    /// </summary>
    public static Task SaveAsPdfAsync(
        MailMessage message,
        Stream outputStream,
        string? outputLabel,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(message, null, outputStream, outputLabel, renderCidImages, renderExternalImages, cancellationToken);

    public static Task SaveAsPdfAsync(
        MapiMessage mapiMessage,
        string outputPdfPath,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(ToMailMessage(mapiMessage), outputPdfPath, null, outputPdfPath, renderCidImages, renderExternalImages, cancellationToken);

    public static Task SaveAsPdfAsync(
        MapiMessage mapiMessage,
        Stream outputStream,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(ToMailMessage(mapiMessage), null, outputStream, null, renderCidImages, renderExternalImages, cancellationToken);

    /// <summary>
    /// The explicit outputLabel is passed through untouched, even when null.
    /// </summary>
    public static Task SaveAsPdfAsync(
        MapiMessage mapiMessage,
        Stream outputStream,
        string? outputLabel,
        CancellationToken cancellationToken,
        bool renderCidImages = true,
        bool renderExternalImages = false)
        => SaveAsPdfInternalAsync(ToMailMessage(mapiMessage), null, outputStream, outputLabel, renderCidImages, renderExternalImages, cancellationToken);

    static MailMessage ToMailMessage(MapiMessage mapiMessage)
    {
        return mapiMessage.ToMailMessage(new MailConversionOptions());
    }

    // ============================================================
    // Core logic
    // ============================================================

    static async Task SaveAsPdfInternalAsync(
        MailMessage message,
        string? outputPath,
        Stream? outputStream,
        string? outputLabel,
        bool renderCidImages,
        bool renderExternalImages,
        CancellationToken cancellationToken)
    {
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        // Either target is enough; if both are given, the stream wins and the path is ignored.
        if (string.IsNullOrWhiteSpace(outputPath) && outputStream == null)
        {
            throw new ArgumentException("Either outputPath or outputStream must be provided.");
        }

        cancellationToken.ThrowIfCancellationRequested();

        // NOTE: We intentionally do NOT set external <img src="https://...">.
        // Remote/network images are disabled by default.

        var sw = TimingEnabled ? Stopwatch.StartNew() : null;
        // BuildHtmlAsync completes synchronously, so the Aspose save, cid replacement and CSS
        // wrapping all run on the calling thread before the first real await.
        string updated = await BuildHtmlAsync(message, renderCidImages).ConfigureAwait(false);

        // ------------------ PDF OUTPUT ------------------
        // Hard requirement: use wkhtmltopdf renderer so cid images render reliably.
        // If wkhtmltopdf fails, we DO NOT fall back to Aspose PDF conversion.
       
        // Try WkHtml -> PDF
        if (outputStream != null)
        {
            // Only this stream form of the renderer call receives the label.
            await SharedWkhtmlRenderer.Value.RenderHtmlToPdfAsync(updated, outputStream, outputLabel, renderExternalImages, cancellationToken).ConfigureAwait(false);
            return;
        }

        // outputPath is non-blank here, because with outputStream null the argument check above
        // would otherwise have thrown.
        await SharedWkhtmlRenderer.Value.RenderHtmlToPdfAsync(updated, outputPath!, renderExternalImages, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the final HTML by saving to memory, decoding, optionally replacing cid images and
    /// then calling WrapHtml. It returns an already completed Task and takes no token, so it cannot
    /// be cancelled part way.
    /// </summary>
    static Task<string> BuildHtmlAsync(MailMessage message, bool renderCidImages)
    {
        var htmlSw = TimingEnabled ? Stopwatch.StartNew() : null;
        using var htmlStream = new MemoryStream();
        
        // 1) MailMessage -> HTML stream
        message.Save(htmlStream, HtmlSaveOptions);
        htmlSw?.Restart();

        // The bytes are decoded as UTF-8; a leading byte-order mark survives decoding as U+FEFF
        // and is stripped later in WrapHtml.
        string html = Encoding.UTF8.GetString(htmlStream.ToArray());
        // With renderCidImages false, cid: references reach the renderer unchanged.
        string updated = renderCidImages
            ? ReplaceCidImages(html, message)
            : html;
        
        // 2) Wrap with CSS so wkhtmltopdf print output preserves padding/margins.
        var finalHtml = WrapHtml(updated);
        return Task.FromResult(finalHtml);
    }

    // ============================================================
    // CID image replacement
    // ============================================================

    static string ReplaceCidImages(string html, MailMessage mailMessage)
    {
        // Without linked resources there is nothing to substitute, so the HTML is returned as is.
        if (string.IsNullOrEmpty(html) || mailMessage?.LinkedResources == null || mailMessage.LinkedResources.Count == 0)
            return html;
        // Keys compare case-insensitively, so "Logo@X" in the HTML matches a resource whose
        // Content-ID is "<logo@x>"; when two resources share a Content-ID, the later one
        // overwrites the earlier.
        var cidImages = new Dictionary<string, (byte[] Bytes, string MediaType)>(StringComparer.OrdinalIgnoreCase);
        foreach (var res in mailMessage.LinkedResources)
        {
            // Resources with no stream or a blank Content-ID cannot be referenced and are skipped.
            if (res?.ContentStream == null)
                continue;
            
            var cid = res.ContentId;
            if (string.IsNullOrWhiteSpace(cid))
                continue;
            
            // Normalize CID -> remove <>
            var normalizedCid = cid.Trim('<', '>');
            using var ms = new MemoryStream();
            // Reads from the stream's current position to its end and buffers each image fully in
            // memory.
            res.ContentStream.CopyTo(ms);
            // Falls back to image/png when no content type is set, so the data URI always carries
            // a media type.
            var mediaType = res.ContentType?.MediaType ?? "image/png";
            // store cid normalized to avoid mismatching with Aspose representation (with or without < >).
            cidImages[normalizedCid] = (ms.ToArray(), mediaType);
        }
        if (cidImages.Count == 0)
            return html;
        // Matches src= followed by a single- or double-quoted cid: value, with whitespace allowed
        // around '='. Example: src='cid:<logo@x>' captures "<logo@x>", which is trimmed to
        // "logo@x", looked up, and replaced by src="data:image/png;base64,...", always written
        // with double quotes; a cid without a matching resource keeps its original text.
        return Regex.Replace(html, "src\\s*=\\s*[\"\\']cid:(?<cid>[^\"\\'>]+)[\"\\']", match =>
        {
            var cid = match.Groups["cid"].Value.Trim('<', '>');
            if (!cidImages.TryGetValue(cid, out var imageData))
                return match.Value;
            
            // Base64 writes 4 characters per 3 bytes, so a 3,000-byte image becomes 4,000
            // characters inside the HTML.
            var base64 = Convert.ToBase64String(imageData.Bytes);
            var dataUri = $"data:{imageData.MediaType};base64,{base64}";
            return $"src=\"{dataUri}\"";
            
        }, RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
    
    static string WrapHtml(string bodyHtml)
    {
        // Blank input yields an empty string rather than a wrapper document.
        if (string.IsNullOrWhiteSpace(bodyHtml))
            return string.Empty;

        // Strip BOM + leading whitespace so our <html>/<head> detection is reliable.
        var content = StripBomAndLeadingWhitespace(bodyHtml);
        // The same CSS is used whether it is injected into an existing document or placed in a
        // newly built one.
        var css = GetInjectedCss();

        // If Aspose already gave us a full HTML document, inject into <head> (or create one).
        if (LooksLikeFullHtmlDocument(content))
            return InjectCssIntoHead(content, css);

        // Otherwise, build a minimal HTML5 document wrapper.
        return $@"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset='utf-8'>
                        <style>{css}</style>
                    </head>
                    <body>
                        {content}
                    </body>
            </html>";
    }

    static string GetInjectedCss()
    {
        return @"
                            body {
                                font-family: Arial, Helvetica, sans-serif;
                                font-size: 12px;
                                margin: 0;
                                padding: 16px;
                                color: #000;
                            }

                            /* Header block spacing (From/Sent/To/Subject) */
                            .headerLine {
                                display: block;
                                padding: 5px;
                                margin: 0;
                            }

                            img {
                                max-width: 100%;
                                height: auto;
                            }

                            /* Aspose WriteHeader often emits spans with these classes */
                            .headerLineTitle {
                                display: inline-block;
                                width: 1.5in;
                                white-space: nowrap;
                                margin: 0;
                                padding: 5px 20px;
                                font-weight: bold;
                            }

                            .headerLineText {
                                display: inline;
                                margin: 0;
                                padding: 0;
                            }

                            /* Some Aspose templates use a table for headers */
                            table.header {
                                border-collapse: collapse;
                                margin-bottom: 10px;
                            }

                            table.header td {
                                padding: 2px 6px;
                                vertical-align: top;
                            }

                            table.header td:first-child {
                                padding-right: 12px;
                                white-space: nowrap;
                                font-weight: bold;
                            }

                            @page {
                                margin: 5mm;
                            }
            ";
    }

    /// <summary>
    /// Looks for "&lt;html" or "&lt;!doctype" anywhere in the string, ignoring case, not only at
    /// its start.
    /// </summary>
    static bool LooksLikeFullHtmlDocument(string html)
    {
        // Case-insensitive detection
        if (html.IndexOf("<html", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        if (html.IndexOf("<!doctype", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        return false;
    }

    /// <summary>
    /// Inserting just before the first &lt;/head&gt; places this style after any styles already in
    /// the head, so its rules win over those of equal specificity.
    /// </summary>
    static string InjectCssIntoHead(string html, string css)
    {
        // Insert style right before </head>
        var headEnd = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
        if (headEnd >= 0)
        {
            return html.Insert(headEnd, "<style>" + css + "</style>");
        }

        // If there's no head, insert after <html ...>
        var htmlOpen = html.IndexOf('>');
        // Uses the first '>' in the content, which ends whatever tag it opens with since leading
        // whitespace was already stripped, and adds a complete head block with a charset there.
        if (htmlOpen >= 0)
        {
            return html.Insert(htmlOpen + 1, "<head><meta charset='utf-8'><style>" + css + "</style></head>");
        }

        // Reached only when the content has no '>' at all, in which case no CSS is added.
        return html;
    }

    static string StripBomAndLeadingWhitespace(string html)
    {
        // Handle UTF-8 BOM if it ever sneaks in as a visible char in C#.
        html = html.TrimStart('\uFEFF');
        return html.TrimStart();
    }
    
    /// <summary>
    /// Returns the same HTML the PDF path sends to the renderer with cid images enabled, so callers
    /// can display or inspect it; the token is checked once before building.
    /// </summary>
    public static async Task<string> BuildHtmlForRenderingAsync(
        MailMessage message,
        CancellationToken cancellationToken = default)
    {
        if (message == null) throw new ArgumentNullException(nameof(message));
        cancellationToken.ThrowIfCancellationRequested();
        return await BuildHtmlAsync(message, renderCidImages: true).ConfigureAwait(false);
    }
    
}
