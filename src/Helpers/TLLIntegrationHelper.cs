/*
 * Exposes one shared byte array, built once by UTF-8 encoding a fixed string.
 */
using System.Text;

namespace BelveNia.Helpers;

public static class TLLIntegrationHelper
{
    public static byte[] InitChunk = Encoding.UTF8.GetBytes("INIT_CHUNK_PLACEHOLDER");
}
