/*
 * Converts an HTML string to PDF by piping it through an external wkhtmltopdf process. The
 * constructor fixes the program path once and searches PATH when none is given. The stream
 * overload does the work; the file overload buffers the PDF in memory and writes the file only
 * after the process succeeds. Network loads are blocked unless the caller asks for external
 * images.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelveNia.Helpers;

/// <summary>
/// Renders HTML to PDF with the wkhtmltopdf program (the one given, else the one found on the PATH).
/// </summary>
public sealed class WkhtmltopdfPdfRenderer
{
    public string WkhtmltopdfPath { get; }

    public WkhtmltopdfPdfRenderer(string? wkhtmltopdfPath)
    {
        // A blank path triggers the PATH search, which returns "" when nothing is found; that only
        // fails when rendering starts.
        WkhtmltopdfPath = string.IsNullOrWhiteSpace(wkhtmltopdfPath) ? FindOnPath() : wkhtmltopdfPath;
    }

    public Task RenderHtmlToPdfAsync(string html, string outputPdfPath, CancellationToken cancellationToken)
        => RenderHtmlToPdfAsync(html, outputPdfPath, false, cancellationToken);

    public async Task RenderHtmlToPdfAsync(string html, string outputPath, bool renderExternalImages, CancellationToken cancellationToken)
    {
        using var pdf = new MemoryStream();
        await RenderHtmlToPdfAsync(html, pdf, outputPath, renderExternalImages, cancellationToken);
        // This line is reached only if rendering did not throw, so a failed or cancelled run
        // leaves no output file.
        await File.WriteAllBytesAsync(outputPath, pdf.ToArray(), cancellationToken);
    }

    public async Task RenderHtmlToPdfAsync(string html, Stream output, string? outputLabel, bool renderExternalImages, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(WkhtmltopdfPath) || !File.Exists(WkhtmltopdfPath))
            throw new FileNotFoundException("wkhtmltopdf was not found. Install it (for example: apt install wkhtmltopdf) or put it on the PATH.", "wkhtmltopdf");

        var psi = new ProcessStartInfo(WkhtmltopdfPath)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Load errors are ignored, so a missing resource does not abort the page; UTF-8 matches
        // the bytes written to stdin below.
        foreach (var arg in new[] { "--quiet", "--encoding", "utf-8", "--load-error-handling", "ignore", "--load-media-error-handling", "ignore" })
            psi.ArgumentList.Add(arg);
        if (!renderExternalImages)
        {
            // No network loads: every http(s) request goes to a proxy that does not exist (data: images still render).
            psi.ArgumentList.Add("--proxy");
            psi.ArgumentList.Add("http://127.0.0.1:9");
        }
        // The two dashes make wkhtmltopdf read HTML from stdin and write the PDF to stdout.
        psi.ArgumentList.Add("-");
        psi.ArgumentList.Add("-");

        using var process = Process.Start(psi)!;
        // Cancellation kills the whole process tree; errors from a process that has already exited
        // are ignored.
        using var kill = cancellationToken.Register(() => { try { process.Kill(true); } catch { } });
        // Reading of stdout and stderr starts before stdin is written, so the child cannot block
        // on a full pipe while this method is still writing.
        var copyOut = process.StandardOutput.BaseStream.CopyToAsync(output, cancellationToken);
        var readErr = process.StandardError.ReadToEndAsync(cancellationToken);
        // Disposing stdin closes the pipe and marks the end of input; without it the process would
        // keep waiting and copyOut would never finish.
        await using (var stdin = process.StandardInput.BaseStream)
            await stdin.WriteAsync(Encoding.UTF8.GetBytes(html ?? string.Empty), cancellationToken);
        await copyOut;
        string error = await readErr;
        await process.WaitForExitAsync(cancellationToken);
        // This check comes before the exit code, so a killed run surfaces as cancellation rather
        // than as a wkhtmltopdf failure.
        cancellationToken.ThrowIfCancellationRequested();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"wkhtmltopdf failed ({process.ExitCode}) for {outputLabel}: {error.Trim()}");
    }

    private static string FindOnPath()
    {
        string exe = OperatingSystem.IsWindows() ? "wkhtmltopdf.exe" : "wkhtmltopdf";
        foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            string full = Path.Combine(dir, exe);
            if (File.Exists(full))
                return full;
        }
        return string.Empty;
    }
}
