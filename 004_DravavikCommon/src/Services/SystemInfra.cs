/*
 * Reads two facts about the machine, each at most once per instance through a Lazy, and can end
 * the current process. Both readers swallow every exception and fall back, to false and to null,
 * so the properties never throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Facts about this computer: whether Windows is a long-term servicing edition, and the id that
    /// names this client to the server (made once and kept in the common application data folder).
    /// </summary>
    public class SystemInfra : ISystemInfra
    {
        private readonly Lazy<bool> _isLtsb = new Lazy<bool>(ReadIsLtsb);
        private readonly Lazy<Guid?> _clientId = new Lazy<Guid?>(ReadClientId);

        public bool IsLtsb => _isLtsb.Value;

        public Guid? DravavikClientId => _clientId.Value;

        public void KillProcess()
        {
            // Ends this process at once, without the usual shutdown.
            Process.GetCurrentProcess().Kill();
        }

        private static bool ReadIsLtsb()
        {
            try
            {
                // Off Windows there is no registry to read, so the answer is false.
                if (!OperatingSystem.IsWindows())
                {
                    return false;
                }

                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                // Both values are joined so that a match in either counts. A missing key gives a
                // single space, so the result is false.
                var edition = $"{key?.GetValue("EditionID")} {key?.GetValue("ProductName")}";
                return edition.Contains("LTSB", StringComparison.OrdinalIgnoreCase) ||
                       edition.Contains("LTSC", StringComparison.OrdinalIgnoreCase) ||
                       edition.Contains("EnterpriseS", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Guid? ReadClientId()
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dravavik");
                var file = Path.Combine(folder, "ClientId");
                // A file that is missing or doesn't hold a Guid is replaced with a new id, so this
                // machine's id changes in that case.
                if (File.Exists(file) && Guid.TryParse(File.ReadAllText(file).Trim(), out var id))
                {
                    return id;
                }

                id = Guid.NewGuid();
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, id.ToString());
                return id;
            }
            catch (Exception)
            {
                // Any file or folder failure gives null, and the Lazy keeps that result for the
                // rest of this instance's life.
                return null;
            }
        }
    }
}
