/*
 * Loads and stores the last opened file path asynchronously; saving accepts null.
 */
using System.Threading.Tasks;

namespace BelveNia.Services;

public interface ISettingsService
{
    Task<string> GetLastOpenedFilePathAsync();
    Task SaveLastOpenedFilePathAsync(string? filePath);
}
