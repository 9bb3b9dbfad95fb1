/*
 * Persists the last opened file path as a small JSON dictionary in a per-user application data
 * folder named after the running Avalonia application. The constructor fixes the file path, so
 * reads and writes always use the same settings.json.
 */
using Avalonia;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace BelveNia.Services;

public class SettingsService : ISettingsService
{
    readonly string _settingsPath;
    const string SETTINGS_FILE = "settings.json";

    public SettingsService()
    {
        // Uses the application's Name, or a fixed fallback when it is null; Application.Current
        // must already exist, and the Create option asks for the special folder to be created if
        // absent.
        var appSettingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), Application.Current!.Name ?? "NordeLix OST to PST Converter");

        // Ensure the folder exists
        Directory.CreateDirectory(appSettingsFolder);

        // Full path for the settings file
        _settingsPath = Path.Combine(appSettingsFolder, SETTINGS_FILE);
    }
    public async Task<string> GetLastOpenedFilePathAsync()
    {
        if (File.Exists(_settingsPath))
        {
            // A missing file, a JSON null, or an absent "LastOpenedFile" key all yield an empty
            // string; malformed JSON makes the deserializer throw a JsonException.
            var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(_settingsPath));

            return settings?.GetValueOrDefault("LastOpenedFile") ?? string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Rewrites the whole file with a single key, so any other keys stored there earlier are lost;
    /// a null path is written as JSON null.
    /// </summary>
    public async Task SaveLastOpenedFilePathAsync(string? filePath)
    {
        var settings = new Dictionary<string, string>
        {
            { "LastOpenedFile", filePath }
        };

        var json = JsonSerializer.Serialize(settings);
        await File.WriteAllTextAsync(_settingsPath, json);
    }
}
