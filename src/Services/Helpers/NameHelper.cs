namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public static class NameHelper
{
    /// <summary>
    /// Splits a full name at its first space: "Anna Maria Smith" gives ("Anna", "Maria Smith"). A missing part is null.
    /// </summary>
    public static (string First, string Last) Split(string name)
    {
        var parts = (name ?? string.Empty).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        return (parts.ElementAtOrDefault(0), parts.ElementAtOrDefault(1));
    }

    /// <summary>
    /// The text, or "-" where a required name is empty.
    /// </summary>
    public static string OrDash(string text)
    {
        return string.IsNullOrWhiteSpace(text) ? "-" : text.Trim();
    }
}
