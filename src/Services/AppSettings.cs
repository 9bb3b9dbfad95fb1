/*
 * Holds persisted application settings, here just the last opened file path.
 */
using System.Text.Json;

namespace BelveNia.Services
{
    public class AppSettings
    {
        public string LastOpenedFile { get; set; }

        public AppSettings() { }
    }
}
