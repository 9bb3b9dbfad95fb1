/*
 * Outcome values that dialog windows report through their Result property.
 */
namespace BelveNia.Helpers.Enums;

public enum DialogResult
{
    None,
    Ok,
    Cancel,
    Error
}
