using Avalonia.Platform;
using System;
using System.IO;
using System.Reflection;

namespace BelveNia.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Resource name is the assembly name with spaces turned into underscores, plus the path
        /// with '/' turned into '.': "My App" and "Assets/logo.png" give "My_App.Assets.logo.png".
        /// Backslashes are not converted. Returns null when no resource has that name.
        /// </summary>
        public static Stream? GetResourceStream(string resourcePath)
        {
            // Get the current assembly
            var assembly = Assembly.GetExecutingAssembly();

            // Construct the full resource name
            string assemblyName = assembly.GetName().Name!;

            // Avalonia EmbeddedResources keep the relative directory structure
            // and replace directory separators with '.'
            string path = assemblyName.Replace(" ","_") + "."+ resourcePath.Replace("/", ".");
                          
            // Attempt to retrieve the resource stream
            return assembly.GetManifestResourceStream(path);
 
        }
        public static Stream GetAssetStream(string uri)
        {
            return AssetLoader.Open(new Uri(uri));
        }
    }
}
