using Aspose.Email.Storage.Pst;
using Avalonia;
using Avalonia.Headless;
using BelveNia.Helpers;
using BelveNia.Models;
using BelveNia.Services;
using BelveNia.Tests;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelveNia.Tests;

/// <summary>
/// One headless app is shared across the assembly and tests run one at a time, so static state such
/// as App.IsDemo carries between tests.
/// </summary>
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
            // Walks up from the output directory until a folder holds the sample; if none does,
            // dir ends null and the next line throws.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "sample", "Sample.ost")))
                dir = dir.Parent;
            return Path.Combine(dir!.FullName, "stubs", "sample", "Sample.ost");
        }
    }

    // The sample's Inbox folder, as the program finds it under IPM_SUBTREE.
    public static FolderInfo SampleInbox(PersonalStorage pst) =>
        pst.RootFolder.GetSubFolders()[1].GetSubFolder("IPM_SUBTREE")!.GetSubFolder("Inbox")!;

    // The sample's mail tree, as the program fills it, with Inbox (and so its subfolder) checked.
    public static async Task<ObservableCollection<TreeNode>> CheckedInboxAsync()
    {
        var root = await OSTHelper.PopulateTreeAsync(SampleOst, await new OSTDataService().GetEmailFoldersAsync(SampleOst));
        // Single throws unless exactly one top-level node is named Inbox.
        root.Nodes.Single(n => n.Name == "Inbox").IsChecked = true;
        // Wrapped as a one-root collection, the shape the search view model takes.
        return [root];
    }
}
