/*
 * The install itself, run by StartInstallation on a worker thread: it makes the folder, clears out
 * old setup and versioned files, unpacks the payload zip embedded in the setup, saves the folder
 * where DetectDefaultInstallDir reads it back, then makes the shortcuts and starts the program as
 * asked. Every step reports through progress; a failure throws to StartInstallation's catch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PrivoZo
{
    public partial class ModernSetupForm
    {
        private static void PerformInstall(string targetDir, bool createShortcut, bool autoLaunch, Action<int, string> progress)
        {
            progress(5, "Đang tạo thư mục cài đặt...");
            Directory.CreateDirectory(targetDir);

            progress(15, "Đang dọn sạch các file .exe cũ...");
            CleanupOldVersionedExes(targetDir, Application.ExecutablePath);

            // Only the payload's own files are written, so data/, profiles/ and profiles.json stay.
            progress(30, "Đang giải nén Telegram Automation Pro...");
            using (var zip = new ZipArchive(typeof(ModernSetupForm).Assembly.GetManifestResourceStream("payload.zip")))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string dest = Path.Combine(targetDir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    if (entry.Name.Length == 0) continue;
                    using (Stream source = entry.Open())
                    using (Stream file = File.Create(dest))
                    {
                        source.CopyTo(file);
                    }
                }
            }

            progress(75, "Đang lưu vị trí cài đặt...");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\mivatix\telegram"))
            {
                key.SetValue("InstallDir", targetDir);
            }

            string exePath = Path.Combine(targetDir, "TelegramAutomationPro.exe");
            if (createShortcut)
            {
                progress(85, "Đang tạo biểu tượng trên Desktop & Start Menu...");
                foreach (var folder in new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs })
                {
                    string dir = Environment.GetFolderPath(folder);
                    if (string.IsNullOrEmpty(dir)) continue;
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "Telegram Automation Pro.url"),
                        "[InternetShortcut]\r\nURL=" + new Uri(exePath).AbsoluteUri + "\r\nIconFile=" + exePath + "\r\nIconIndex=0\r\n");
                }
            }

            if (autoLaunch)
            {
                progress(95, "Đang khởi động Telegram Automation Pro...");
                Process.Start(new ProcessStartInfo(exePath) { WorkingDirectory = targetDir, UseShellExecute = false });
            }

            progress(100, "✔ Cài đặt hoàn tất!");
        }
    }
}
