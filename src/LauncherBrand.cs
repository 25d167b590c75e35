/*
 * Loads branding from launcher.json beside the executable and validates it, reusing
 * LauncherState's web-style JSON options and ClientInstallation's host rule, so a bad file stops
 * loading with InvalidDataException.
 */
using System.IO;
using System.Text.Json;

namespace Garrivex;

public sealed record LauncherBrand(string Product, string Realm, Uri Website, string PortalHost, int LoginPort, string Artwork)
{
    public static string FilePath { get; } = Path.Combine(AppContext.BaseDirectory, "launcher.json");

    public static LauncherBrand Load()
    {
        var brand = JsonSerializer.Deserialize<LauncherBrand>(File.ReadAllText(FilePath), LauncherState.JsonOptions);
        // Any of these throws: a null result, blank text, a relative or non-https Website, a port
        // outside 1–65535 such as 0, or a host carrying a scheme or port.
        if (brand == null ||
            string.IsNullOrWhiteSpace(brand.Product) ||
            string.IsNullOrWhiteSpace(brand.Realm) ||
            brand.Website?.IsAbsoluteUri != true ||
            brand.Website.Scheme != "https" ||
            brand.LoginPort is < 1 or > 65535 ||
            !ClientInstallation.IsValidHost(brand.PortalHost) ||
            string.IsNullOrWhiteSpace(brand.Artwork))
            throw new InvalidDataException("Проверьте название, адрес сайта, игровой хост и порт в launcher.json.");

        return brand;
    }
}
