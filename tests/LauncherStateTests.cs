/*
 * Tests that LauncherState saves and loads settings under LocalApplicationData, which TestProfile
 * points at a temporary folder. It also tests that, when no own settings exist, Load reads the
 * previous launcher's file, keeping its folder and host but dropping that launcher's old default
 * host.
 */
namespace Garrivex.Tests;

public class LauncherStateTests
{
    static string SettingsFile(string launcher)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), launcher, "settings.json");

    [Fact]
    public void SaveThenLoad_GivesTheSameState()
    {
        var state = new LauncherState("/games/client", "login.example.org");
        try
        {
            state.Save();
            Assert.Equal(state, LauncherState.Load());
        }
        finally
        {
            // Deleting the file matters because the next test needs no Garrivex settings, so that
            // Load falls back to the previous launcher's file.
            File.Delete(SettingsFile("Garrivex"));
        }
    }

    [Fact]
    public void Load_WithoutSettings_ReadsThePreviousLauncher_AndDropsOnlyItsOldDefaultHost()
    {
        var previous = SettingsFile("Zalvivia");
        Directory.CreateDirectory(Path.GetDirectoryName(previous)!);
        try
        {
            File.WriteAllText(previous, """{ "gameFolder": "/games/client", "portalOverride": "ZALVIVIA.ru" }""");
            // The previous default host is discarded, leaving only the folder.
            Assert.Equal(new LauncherState("/games/client"), LauncherState.Load());

            File.WriteAllText(previous, """{ "portalOverride": "login.example.org" }""");
            // Any other host is carried over, and the missing folder becomes null.
            Assert.Equal(new LauncherState(null, "login.example.org"), LauncherState.Load());
        }
        finally
        {
            File.Delete(previous);
        }
    }
}
