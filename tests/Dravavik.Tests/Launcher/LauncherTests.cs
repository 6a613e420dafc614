/*
 * Runs the launcher's Main by reflection inside a temporary working directory that holds a
 * hand-built AppData.zip and a stale AppData file. It then checks that the stale file is gone,
 * that the zip is removed and that the unpacked script ran. The working directory is switched
 * before Main and restored in finally.
 */
using System.IO.Compression;
using Xunit;

namespace Dravavik.Tests.Launcher;

// Changes the working directory, as MiniServicesTests does: the two run one after the other.
[Collection(nameof(Directory.SetCurrentDirectory))]
public class LauncherTests
{
    [Fact]
    public void UnpacksTheArchiveAndStartsThePlayer()
    {
        // Every path below hangs off this fresh directory, so runs do not see each other's files.
        var work = Directory.CreateTempSubdirectory("launcher").FullName;
        var stale = Path.Combine(work, "AppData", "stale.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(stale));
        File.WriteAllText(stale, "old");
        using (var zip = ZipFile.Open(Path.Combine(work, "AppData.zip"), ZipArchiveMode.Create))
        {
            var entry = zip.CreateEntry("AppData/DravavikPlayer.exe");
            // Unix permission bits sit in the high 16 bits of a zip entry's external attributes.
            // Octal 755 is 493, shifted left 16, so the extracted script is executable.
            entry.ExternalAttributes = Convert.ToInt32("755", 8) << 16;
            using var writer = new StreamWriter(entry.Open());
            // The script creates a file named started in its working directory, and the assertion
            // looks for it under AppData.
            writer.Write("#!/bin/sh\ntouch started\n");
        }
        var previous = Directory.GetCurrentDirectory();
        try
        {
            Directory.SetCurrentDirectory(work);
            typeof(Dravavik.Mini.Launcher.Program).GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { Array.Empty<string>() });
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }

        var started = Path.Combine(work, "AppData", "started");
        // Polls up to 50 times at 100 ms, about five seconds, because the player runs as its own
        // process and may finish after Main returns.
        for (var i = 0; i < 50 && !File.Exists(started); i++)
            Thread.Sleep(100);
        Assert.True(File.Exists(started));
        Assert.False(File.Exists(stale));
        Assert.False(File.Exists(Path.Combine(work, "AppData.zip")));
    }
}
