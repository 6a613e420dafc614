/*
 * Unpacks a pending AppData.zip into the working directory, replacing any existing AppData folder,
 * then starts the player from inside that folder with a GStreamer plugin path set for this
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Dravavik.Mini.Launcher
{
    public class Program
    {
        static void Main(string[] args)
        {
            string workDir = Directory.GetCurrentDirectory();
            string dataDir = Path.Combine(workDir, "AppData");
            string exePath = Path.Combine(dataDir, "DravavikPlayer.exe");
            string zipPath = Path.Combine(workDir, "AppData.zip");

            try
            {
                if (File.Exists(zipPath))
                {
                    // The old folder is removed first because ExtractToDirectory throws on files
                    // that already exist; deleting the zip afterwards makes later launches skip
                    // extraction.
                    if (Directory.Exists(dataDir))
                        Directory.Delete(dataDir, true);

                    ZipFile.ExtractToDirectory(zipPath, workDir);
                    File.Delete(zipPath);
                }

                if (File.Exists(exePath))
                {
                    string gstPluginPath = Path.Combine(dataDir, @"lib\gstreamer-1.0");
                    Environment.SetEnvironmentVariable(
                        "GST_PLUGIN_PATH", gstPluginPath, EnvironmentVariableTarget.Process);

                    // The player then starts with AppData as its working directory.
                    Directory.SetCurrentDirectory(dataDir);
                    Process.Start(exePath);
                }
            }
            catch (Exception ex)
            {
                // Failures are only printed, so the launcher still exits normally.
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
