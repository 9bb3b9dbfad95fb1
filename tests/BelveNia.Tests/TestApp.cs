using Avalonia;
using Avalonia.Headless;
using BelveNia.Tests;
using System.IO;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelveNia.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    // The sample OST of the stand-in format, shipped under stubs/sample.
    public static string SampleOst
    {
        get
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "sample", "Sample.ost")))
                dir = dir.Parent;
            return Path.Combine(dir!.FullName, "stubs", "sample", "Sample.ost");
        }
    }
}
