/*
 * Tests for finding a client installation under a chosen folder, writing the portal host into its
 * WTF/Config.wtf, checking host strings, and starting the client. Each test builds its own
 * temporary folders through the Client and WithConfig helpers, so no test depends on another's
 * files. The launch test uses a shell script as the executable, which is why the platform warning
 * is switched off for the whole file.
 */
#pragma warning disable CA1416 // Launch is tested with a shell script, which needs Linux.

namespace Garrivex.Tests;

public class ClientInstallationTests
{
    /// <summary>
    /// Creates the build folder and writes the executable file with the given content, which is
    /// empty by default, then returns the executable's full path.
    /// </summary>
    static string Client(string root, string buildFolder, string executable, string content = "")
    {
        var exe = Path.Combine(root, buildFolder, executable);
        Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
        File.WriteAllText(exe, content);
        return exe;
    }

    /// <summary>
    /// Puts the config path in the WTF folder next to the executable, which is where the tests
    /// expect ConfigurePortal and Launch to write.
    /// </summary>
    static string Config(ClientInstallation client) => Path.Combine(Path.GetDirectoryName(client.Executable)!, "WTF", "Config.wtf");

    /// <summary>
    /// A null content leaves the config file and its folder absent. The executable path is only
    /// used for its folder and is never written.
    /// </summary>
    static ClientInstallation WithConfig(string? content)
    {
        var client = new ClientInstallation("", Path.Combine(Directory.CreateTempSubdirectory().FullName, "Wow.exe"));
        if (content != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Config(client))!);
            File.WriteAllText(Config(client), content);
        }
        return client;
    }

    [Fact]
    public void Find_TakesTheFirstCandidateWhoseExecutableExists()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var beta = Client(root, "_classic_beta_", "WowB.exe");
        // With only the beta build present, Find picks it. Once _forever_ also exists, Find
        // switches to it, so _forever_ is checked before _classic_beta_.
        Assert.Equal(new ClientInstallation(root, beta), ClientInstallation.Find(root));

        var forever = Client(root, "_forever_", "Wow.exe");
        Assert.Equal(new ClientInstallation(root, forever), ClientInstallation.Find(root));
    }

    [Fact]
    public void Find_InTheBuildFolderItself_KeepsTheSelectedFolder()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var exe = Client(root, "_forever_", "Wow.exe");
        var selected = Path.Combine(root, "_forever_");
        // When the build folder itself is selected, Find keeps it as the root and does not climb
        // to its parent.
        Assert.Equal(new ClientInstallation(selected, exe), ClientInstallation.Find(selected));
    }

    [Fact]
    public void Find_WithoutClient_ReturnsNull()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Assert.Null(ClientInstallation.Find(root));
        Assert.Null(ClientInstallation.Find(Path.Combine(root, "missing")));
        // A folder with no executable, a missing folder and a blank path all give null, not an
        // exception.
        Assert.Null(ClientInstallation.Find(" "));
    }

    [Fact]
    public void ConfigurePortal_ReplacesEveryPortalLine_KeepsEndings_AndBacksUp()
    {
        // The input mixes a lowercase key, leading tab and space, and an uppercase key. The
        // expected output rewrites both portal lines to the same SET portal form, leaves the other
        // line alone and keeps CRLF. The backup must hold the untouched original.
        const string original = "SET locale \"ruRU\"\r\nSET portal \"old.example.org\"\r\n\t set PORTAL \"eu\"\r\n";
        var client = WithConfig(original);
        client.ConfigurePortal("login.example.org");
        Assert.Equal("SET locale \"ruRU\"\r\nSET portal \"login.example.org\"\r\nSET portal \"login.example.org\"\r\n", File.ReadAllText(Config(client)));
        Assert.Equal(original, File.ReadAllText(Config(client) + ".garrivex.bak"));
    }

    [Fact]
    public void ConfigurePortal_AppendsToAnLfFileWithoutPortal()
    {
        // The file uses LF and has no final newline. The result ends the last line, then appends
        // the portal line with LF, so the file's own line ending is followed.
        var client = WithConfig("SET locale \"ruRU\"\nSET realmList \"x\"");
        client.ConfigurePortal("login.example.org");
        Assert.Equal("SET locale \"ruRU\"\nSET realmList \"x\"\nSET portal \"login.example.org\"\n", File.ReadAllText(Config(client)));
    }

    [Fact]
    public void ConfigurePortal_CreatesAMissingFile_AndDoesNotRewriteAnUnchangedOne()
    {
        var client = WithConfig(null);
        client.ConfigurePortal("127.0.0.1");
        // A missing file and folder are created with a single CRLF line, so CRLF is the default
        // ending.
        Assert.Equal("SET portal \"127.0.0.1\"\r\n", File.ReadAllText(Config(client)));

        client.ConfigurePortal("127.0.0.1");
        // Neither call leaves a backup. The first had no file to copy, and the second found the
        // content already matching.
        Assert.False(File.Exists(Config(client) + ".garrivex.bak"));
    }

    [Fact]
    public void ConfigurePortal_RefusesAHostWithSchemeOrPort()
    {
        var client = WithConfig(null);
        Assert.Throws<ArgumentException>(() => client.ConfigurePortal("https://login.example.org:3724"));
        // The host is rejected before any file is created.
        Assert.False(File.Exists(Config(client)));
    }

    [Fact]
    public void Launch_WritesTheHostAndStartsTheClientInItsFolder()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // The script writes its working directory to a temporary name and then renames it, so
        // started only appears once its content is complete.
        var exe = Client(root, "_forever_", "Wow.exe", "#!/bin/sh\npwd > started.tmp && mv started.tmp started\n");
        // File.WriteAllText does not set the execute bit, and the script cannot run without it.
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var client = ClientInstallation.Find(root)!;

        client.Launch("login.example.org");

        var started = Path.Combine(root, "_forever_", "started");
        // Polls for up to ten seconds in case the process runs after Launch returns.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(started), TimeSpan.FromSeconds(10)));
        // TrimEnd drops the newline from pwd. Equality proves the client ran with its own folder
        // as the working directory.
        Assert.Equal(Path.GetDirectoryName(exe), File.ReadAllText(started).TrimEnd());
        Assert.Equal("SET portal \"login.example.org\"\r\n", File.ReadAllText(Config(client)));
    }

    /// <summary>
    /// A scheme, a port, a trailing dot or slash, and whitespace are each rejected, while an IPv4
    /// literal passes.
    /// </summary>
    [Theory]
    [InlineData("login.example.org", true)]
    [InlineData("127.0.0.1", true)]
    [InlineData(" ", false)]
    [InlineData("https://login.example.org", false)]
    [InlineData("login.example.org:3724", false)]
    [InlineData("login.example.org.", false)]
    [InlineData("login.example.org/", false)]
    public void IsValidHost_PassesOnlyADnsNameOrIpv4(string host, bool valid)
        => Assert.Equal(valid, ClientInstallation.IsValidHost(host));
}
