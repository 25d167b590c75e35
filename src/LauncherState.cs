/*
 * Keeps the chosen game folder and portal override in a per-user settings.json. When that file is
 * absent it reads a second settings file under another folder, and Save always writes to its own
 * path through AtomicFile.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace Garrivex;

public sealed record LauncherState(string? GameFolder = null, string? PortalOverride = null)
{
    private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garrivex", "settings.json");
    private static readonly string PreviousFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalvivia", "settings.json");
    /// <summary>
    /// Web defaults give camelCase, case-insensitive property names, and LauncherBrand deserializes
    /// with these same options.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static LauncherState Load()
    {
        if (File.Exists(FilePath))
            return JsonSerializer.Deserialize<LauncherState>(File.ReadAllText(FilePath), JsonOptions) ?? new();

        if (!File.Exists(PreviousFilePath))
            return new();

        var previous = JsonSerializer.Deserialize<LauncherState>(File.ReadAllText(PreviousFilePath), JsonOptions) ?? new();
        // A PortalOverride equal to that one host, ignoring case, is dropped, and any other
        // override carries over unchanged.
        return string.Equals(previous.PortalOverride, "zalvivia.ru", StringComparison.OrdinalIgnoreCase)
            ? previous with { PortalOverride = null }
            : previous;
    }

    public void Save() => AtomicFile.Write(FilePath, JsonSerializer.Serialize(this, JsonOptions), new UTF8Encoding(false));
}
