using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PrivoZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivoZo.Tests
{
    // Each test runs the real setup window; the InstallDir that a test writes is put back afterwards.
    public class SetupWindowTests : IDisposable
    {
        private const string KeyPath = @"Software\mivatix\telegram";
        private readonly object savedInstallDir;
        private readonly string temp = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));

        public SetupWindowTests()
        {
            Directory.CreateDirectory(temp);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                savedInstallDir = key.GetValue("InstallDir");
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (savedInstallDir == null) key.DeleteValue("InstallDir", false);
                else key.SetValue("InstallDir", savedInstallDir);
            }
            Directory.Delete(temp, true);
        }

        private static void SaveInstallDir(string dir)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("InstallDir", dir);
            }
        }

        private static string InstalledDir()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key.GetValue("InstallDir") as string;
            }
        }

        // Runs the window until it closes. A dialog that it opens is handed to onDialog and closed,
        // then the window is closed too.
        private static void Run(ModernSetupForm form, Action onShown, Action<Form> onDialog = null)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            bool dialogClosed = false;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (dialog != null)
                {
                    onDialog?.Invoke(dialog);
                    dialog.Close();
                    dialogClosed = true;
                }
                else if (dialogClosed || DateTime.Now > deadline)
                {
                    form.Close();
                }
            };
            form.Shown += (s, e) => { timer.Start(); onShown(); };
            Application.Run(form);
            timer.Dispose();
            Assert.True(DateTime.Now <= deadline, "the setup window did not close in time");
        }

        [Fact]
        public void Start_ShowsTheSavedFolderAndItsFreeSpace()
        {
            File.WriteAllText(Path.Combine(temp, "TelegramAutomationPro.exe"), "");
            SaveInstallDir(temp);

            using (var form = new ModernSetupForm())
            {
                Assert.Equal(temp, form.txtInstallDir.Text);
                Assert.StartsWith("✔", form.lblDiskSpace.Text);
                Assert.Contains("Sẽ cài vào: " + temp, form.lblDiskSpace.Text);
                Assert.True(form.chkDesktopShortcut.Checked && form.chkAutoLaunch.Checked);
            }
        }

        [Fact]
        public void DefaultFolder_ComesFromTheRegistryOnlyWhileItHoldsTheProgram()
        {
            string fallback = Path.Combine(ModernSetupForm.GetPreferredDriveRoot(), "MIVATIX.VN", "TelegramAutomationPro");
            string exe = Path.Combine(temp, "TelegramAutomationPro.exe");
            File.WriteAllText(exe, "");
            SaveInstallDir(temp);
            Assert.Equal(temp, ModernSetupForm.DetectDefaultInstallDir());

            File.Delete(exe);
            Assert.Equal(fallback, ModernSetupForm.DetectDefaultInstallDir());
        }

        [Fact]
        public void FreeSpaceLine_FollowsTheTypedPath()
        {
            using (var form = new ModernSetupForm())
            {
                form.txtInstallDir.Text = temp;
                Assert.Contains("còn trống", form.lblDiskSpace.Text);
                Assert.EndsWith("Sẽ cài vào: " + temp, form.lblDiskSpace.Text);

                form.txtInstallDir.Text = "abc";
                Assert.Equal("⚠ Vui lòng chọn ổ đĩa hợp lệ trên máy tính", form.lblDiskSpace.Text);
            }
        }

        [Fact]
        public void ChosenFolder_IsReshapedIntoDriveEcosystemProduct()
        {
            const string product = "TelegramAutomationPro";
            string sep = Path.DirectorySeparatorChar.ToString();
            string existing = Path.Combine(temp, "existing");
            Directory.CreateDirectory(Path.Combine(existing, "data"));

            Assert.Equal(@"E:\MIVATIX.VN\" + product, ModernSetupForm.NormalizeInstallFolder(@"  E:\ ", product));
            Assert.Equal(existing, ModernSetupForm.NormalizeInstallFolder(existing + sep, product));
            Assert.Equal(Path.Combine(temp, "telegramautomationpro"), ModernSetupForm.NormalizeInstallFolder(Path.Combine(temp, "telegramautomationpro"), product));
            Assert.Equal(Path.Combine(temp, "mivatix.vn", product), ModernSetupForm.NormalizeInstallFolder(Path.Combine(temp, "mivatix.vn"), product));
            Assert.Equal(Path.Combine(temp, "Apps", "MIVATIX.VN", product), ModernSetupForm.NormalizeInstallFolder(Path.Combine(temp, "Apps"), product));
            Assert.Equal(Path.Combine(ModernSetupForm.GetPreferredDriveRoot(), "MIVATIX.VN", product), ModernSetupForm.NormalizeInstallFolder(" ", product));
        }

        [Fact]
        public void Browse_CancelledDialogKeepsTheFolder()
        {
            string title = null;
            var form = new ModernSetupForm();
            form.txtInstallDir.Text = temp;
            Run(form, () => form.btnBrowse.PerformClick(), dialog => title = dialog.Text);

            Assert.NotNull(title);
            Assert.Equal(temp, form.txtInstallDir.Text);
        }

        [Fact]
        public void Install_UnpacksTheProgramKeepsUserDataAndRemovesOldFiles()
        {
            string target = Path.Combine(temp, "app");
            Directory.CreateDirectory(Path.Combine(target, "data"));
            File.WriteAllText(Path.Combine(target, "data", "keep.txt"), "mine");
            File.WriteAllText(Path.Combine(target, "x_v1.0.exe"), "");
            File.WriteAllText(Path.Combine(target, "old.tmp"), "");

            var form = new ModernSetupForm();
            form.txtInstallDir.Text = target;
            form.chkDesktopShortcut.Checked = false;
            form.chkAutoLaunch.Checked = false;
            Run(form, () => form.btnInstall.PerformClick());

            Assert.True(form.IsDisposed);
            Assert.Equal(100, form.progressBar.Value);
            Assert.True(File.Exists(Path.Combine(target, "TelegramAutomationPro.exe")));
            Assert.False(File.Exists(Path.Combine(target, "x_v1.0.exe")));
            Assert.False(File.Exists(Path.Combine(target, "old.tmp")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(target, "data", "keep.txt")));
            Assert.Equal(target, InstalledDir());
            Assert.Equal(target, ModernSetupForm.DetectDefaultInstallDir());
        }

        [Fact]
        public void Install_FailureShowsTheErrorAndUnlocksTheWindow()
        {
            File.WriteAllText(Path.Combine(temp, "file"), "");
            string target = Path.Combine(temp, "file", "TelegramAutomationPro");
            string error = null;

            var form = new ModernSetupForm();
            form.txtInstallDir.Text = target;
            Run(form, () => form.btnInstall.PerformClick(), box => error = box.Text);

            Assert.Equal("Lỗi cài đặt", error);
            Assert.True(form.txtInstallDir.Enabled && form.btnBrowse.Enabled && form.btnInstall.Enabled &&
                form.chkDesktopShortcut.Enabled && form.chkAutoLaunch.Enabled);
            Assert.Equal("🚀  CÀI ĐẶT NGAY VÀO THƯ MỤC ĐÃ CHỌN   →", form.btnInstall.Text);
            Assert.NotEqual(target, InstalledDir());
        }

        [Fact]
        public void CleanupOldVersionedExes_RemovesOnlyOldSetupAndVersionedFiles()
        {
            string[] removed = { "x_v1.0.exe", "x-update.exe", "Setup2.exe", "update_x.exe", "TelegramAutomationPro2.exe", "a.old", "b.TMP" };
            string[] kept = { "TelegramAutomationPro.exe", "MySetup.exe", "notes.txt", "tool.exe", Path.Combine("sub", "x_v1.exe") };
            Directory.CreateDirectory(Path.Combine(temp, "sub"));
            foreach (string name in removed.Concat(kept)) File.WriteAllText(Path.Combine(temp, name), "");
            File.SetAttributes(Path.Combine(temp, "a.old"), FileAttributes.ReadOnly);

            ModernSetupForm.CleanupOldVersionedExes(temp, Path.Combine(temp, "MySetup.exe"));

            Assert.All(removed, name => Assert.False(File.Exists(Path.Combine(temp, name)), name));
            Assert.All(kept, name => Assert.True(File.Exists(Path.Combine(temp, name)), name));
        }

        [Fact]
        public void CloseButton_ClosesTheWindow()
        {
            var form = new ModernSetupForm();
            Run(form, () => form.Controls.OfType<RoundedButton>().Single(b => b.Text == "✕").PerformClick());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Drag_HandsTheLeftButtonToUser32()
        {
            using (var form = new ModernSetupForm())
            {
                form.Show();
                MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                onMouseDown.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            }
        }
    }
}
