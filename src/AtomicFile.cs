/*
 * Writes text to a uniquely named temporary file beside the target, then swaps it in with
 * File.Replace, or moves it when the target does not exist yet.
 */
using System.IO;
using System.Text;

namespace Garrivex;

internal static class AtomicFile
{
    internal static void Write(string path, string content, Encoding encoding, string? backup = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            File.WriteAllText(temporaryPath, content, encoding);
            if (File.Exists(path))
                File.Replace(temporaryPath, path, backup);
            else
                File.Move(temporaryPath, path);
        }
        finally
        {
            // Removes the temporary file when writing or replacing failed.
            if (File.Exists(temporaryPath))
                File.Delete(temporaryPath);
        }
    }
}
