/*
 * Locates an installed game client, writes the chosen server host into its WTF/Config.wtf and
 * starts it. Detect feeds candidate folders to Find: the launcher's folder, its parent, a folder
 * in Program Files (x86), then folders on each fixed drive. Launch refuses a running copy at the
 * same path, then calls ConfigurePortal, which saves through AtomicFile with a backup.
 */
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Garrivex;

public sealed partial record ClientInstallation(string Folder, string Executable)
{
    /// <summary>
    /// Only ASCII letters, digits, hyphens and dots pass, with no trailing dot, and the result must
    /// be a DNS name or IPv4, so a value containing ':' or '/' fails.
    /// </summary>
    public static bool IsValidHost(string? host)
        => !string.IsNullOrWhiteSpace(host) &&
            !host.EndsWith('.') &&
            !host.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '-' && c != '.') &&
            Uri.CheckHostName(host) is UriHostNameType.Dns or UriHostNameType.IPv4;

    /// <summary>
    /// These are tried in order, so the first build whose executable exists wins.
    /// </summary>
    private static readonly (string Folder, string Executable)[] Candidates =
    [
        ("_forever_", "Wow.exe"),
        ("_classic_beta_", "WowB.exe"),
    ];

    /// <summary>
    /// Matches a whole line, in any case, made of optional spaces or tabs, SET and the word portal,
    /// and stops before the line break so the existing endings survive replacement.
    /// </summary>
    [GeneratedRegex(@"(?im)^[ \t]*SET[ \t]+portal\b[^\r\n]*")]
    private static partial Regex PortalLine();

    public static ClientInstallation? Find(string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return null;

        var selected = Path.GetFullPath(folder);

        foreach (var (buildFolder, executable) in Candidates)
        {
            // When the selected folder already is the build folder, the executable is looked for
            // directly inside it, while Folder still records the selected path.
            var root = Path.GetFileName(Path.TrimEndingDirectorySeparator(selected)).Equals(buildFolder, StringComparison.OrdinalIgnoreCase)
                ? selected
                : Path.Combine(selected, buildFolder);
            var exe = Path.Combine(root, executable);
            if (File.Exists(exe))
                return new(selected, exe);
        }

        return null;
    }

    public static ClientInstallation? Detect()
    {
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        var current = Find(AppContext.BaseDirectory) ?? Find(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory))) ?? Find(Path.Combine(programFiles, "World of Warcraft"));
        if (current != null)
            return current;

        foreach (var drive in DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed))
        {
            var installation = Find(Path.Combine(drive.RootDirectory.FullName, "Games", "World of Warcraft")) ??
                Find(Path.Combine(drive.RootDirectory.FullName, "World of Warcraft"));
            if (installation != null)
                return installation;
        }

        return null;
    }

    public void ConfigurePortal(string host)
    {
        if (!IsValidHost(host))
            throw new ArgumentException("Укажите домен или IPv4 без схемы и порта.", nameof(host));

        var path = Path.Combine(Path.GetDirectoryName(Executable)!, "WTF", "Config.wtf");
        var content = "";
        Encoding encoding = new UTF8Encoding(false);
        if (File.Exists(path))
        {
            // A byte order mark, if present, picks the encoding. Otherwise Latin1 maps each byte
            // to one char, and the file is written back the same way.
            using var reader = new StreamReader(path, Encoding.Latin1, true);
            content = reader.ReadToEnd();
            encoding = reader.CurrentEncoding;
        }

        var line = $"SET portal \"{host}\"";
        // A file with LF-only breaks stays LF, while an empty, single-line or CRLF file gets CRLF.
        var eol = content.Contains('\n') && !content.Contains("\r\n") ? "\n" : "\r\n";
        // Every matching line is replaced. Otherwise the line is appended, with a break added
        // first only when the content lacks a trailing one.
        var updated = PortalLine().IsMatch(content)
            ? PortalLine().Replace(content, line)
            : content + (content.Length == 0 || content.EndsWith('\n') ? "" : eol) + line + eol;
        // Unchanged content is not rewritten, and an existing file is backed up beside itself as
        // .garrivex.bak.
        if (updated != content)
            AtomicFile.Write(path, updated, encoding, File.Exists(path) ? path + ".garrivex.bak" : null);
    }

    public void Launch(string portal)
    {
        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Executable)))
        {
            using (process)
            {
                // Only an exact path match blocks launch, so a same-named executable from another
                // folder does not.
                if (process.MainModule?.FileName.Equals(Executable, StringComparison.OrdinalIgnoreCase) == true)
                    throw new InvalidOperationException("Этот клиент уже открыт.");
            }
        }

        ConfigurePortal(portal);
        using var game = Process.Start(new ProcessStartInfo(Executable)
        {
            WorkingDirectory = Path.GetDirectoryName(Executable)!,
            UseShellExecute = false,
        });
        if (game == null)
            throw new InvalidOperationException("Windows не запустила игровой клиент.");
    }
}
