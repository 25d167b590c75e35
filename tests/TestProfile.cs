/*
 * Points LocalApplicationData at a new temporary folder before any test runs, so LauncherState's
 * paths never reach the real profile. On Linux that folder follows XDG_DATA_HOME, and .NET returns
 * an empty path for one that does not exist yet, so it is created first.
 */
using System.Runtime.CompilerServices;

namespace Garrivex.Tests;

static class TestProfile
{
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
        => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
}
