/*
 * Reads the folders of one kind (mail, calendar, contacts, tasks or notes) from the storage file
 * at the given path, each method returning that kind's folders asynchronously.
 */
using Aspose.Email.Storage.Pst;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelveNia.Services;

public interface IOSTDataService
{
    Task<IEnumerable<FolderInfo>> GetEmailFoldersAsync(string pstFilePath);
    Task<IEnumerable<FolderInfo>> GetCalendarFoldersAsync(string pstFilePath);
    Task<IEnumerable<FolderInfo>> GetContactFoldersAsync(string pstFilePath);
    Task<IEnumerable<FolderInfo>> GetTaskFoldersAsync(string pstFilePath);
    Task<IEnumerable<FolderInfo>> GetNoteFoldersAsync(string pstFilePath);
}
