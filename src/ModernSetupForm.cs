/*
 * Runs the setup window: it picks a starting install folder, lets the user change it, shows free
 * space on the chosen drive, and runs the install on a worker thread. DetectDefaultInstallDir and
 * GetPreferredDriveRoot supply the starting folder, and NormalizeInstallFolder reshapes any chosen
 * folder into drive, then ECOSYSTEM_ROOT_FOLDER, then the product folder. BuildUI creates the
 * controls and wires their events. StartInstallation locks those controls, passes SetProgress as
 * the progress callback to PerformInstall, and unlocks them again if the install fails. The shared
 * isInstalling flag is what blocks closing, browsing, dragging and a second install while work is
 * running.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PrivoZo
{
    public partial class ModernSetupForm : Form
    {
        /// <summary>
        /// Checks only the drives D: through I:, in that order, and returns the first one that is
        /// ready, fixed or removable, and has strictly more than 524,288,000 bytes (500 × 1024 ×
        /// 1024) free. For example, if D: is an optical drive and E: is a fixed disk with 2 GB
        /// free, the result is "E:\\". Drives that throw are skipped.
        /// </summary>
        public static string GetPreferredDriveRoot()
        {
            // Scan drives from D: -> I: and return the first fixed or removable drive with more than 500 MB free
            string[] drives = new string[] { "D:\\", "E:\\", "F:\\", "G:\\", "H:\\", "I:\\" };
            foreach (var d in drives)
            {
                try
                {
                    var di = new DriveInfo(d);
                    if (di.IsReady && (di.DriveType == DriveType.Fixed || di.DriveType == DriveType.Removable))
                    {
                        if (di.AvailableFreeSpace > (500L * 1024 * 1024))
                            return d;
                    }
                }
                catch { }
            }
            // This is the fallback when no listed drive qualifies, and C: itself is never checked
            // for free space.
            return "C:\\";
        }

        /// <summary>
        /// Tries three sources in order. First, the folder of the running executable, if it already
        /// holds install data. Second, a folder saved in the per-user registry. Last, a new path
        /// under the preferred drive. An exception in either of the first two steps jumps straight
        /// to the last one.
        /// </summary>
        public static string DetectDefaultInstallDir()
        {
            try
            {
                string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
                if (!string.IsNullOrEmpty(exeDir))
                {
                    // Any one of these markers is enough to treat the executable's own folder as
                    // an existing install, so running setup from inside an install reuses that
                    // folder.
                    if (Directory.Exists(Path.Combine(exeDir, "data")) ||
                        Directory.Exists(Path.Combine(exeDir, "profiles")) ||
                        File.Exists(Path.Combine(exeDir, "profiles.json")))
                    {
                        return exeDir;
                    }
                }

                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\mivatix\telegram"))
                {
                    if (key != null)
                    {
                        string saved = key.GetValue("InstallDir") as string;
                        if (!string.IsNullOrWhiteSpace(saved))
                        {
                            bool isTempDir = saved.IndexOf(@"\temp\", StringComparison.OrdinalIgnoreCase) >= 0;
                            // A saved path is reused only if the folder still exists and still
                            // holds the main executable. This stops a stale registry value from
                            // pointing the install at a deleted folder.
                            if (!isTempDir && Directory.Exists(saved) && File.Exists(Path.Combine(saved, "TelegramAutomationPro.exe")))
                            {
                                return saved;
                            }
                        }
                    }
                }
            }
            catch { }
            
            return Path.Combine(GetPreferredDriveRoot(), ECOSYSTEM_ROOT_FOLDER, "TelegramAutomationPro");
        }

        /// <summary>
        /// Turns whatever folder the user picked into the final install path, and does so without
        /// touching the disk except for the two existence checks. It is called both after browsing
        /// and just before installing. A blank input gets the same shape as the default: preferred
        /// root, then ECOSYSTEM_ROOT_FOLDER, then folderName.
        /// </summary>
        public static string NormalizeInstallFolder(string selectedDir, string folderName)
        {
            if (string.IsNullOrWhiteSpace(selectedDir)) return Path.Combine(GetPreferredDriveRoot(), ECOSYSTEM_ROOT_FOLDER, folderName);
            
            // Trimming removes spaces and trailing separators first, so "  D:\Apps\  " becomes
            // "D:\Apps" and "E:\" becomes "E:". The later length and name checks depend on this.
            string p = selectedDir.Trim().TrimEnd('\\', '/');
            
            // If only drive letter is selected -> build MIVATIX.VN path
            if (p.Length == 2 && p[1] == ':')
            {
                return p + "\\" + ECOSYSTEM_ROOT_FOLDER + "\\" + folderName;
            }
            
            // If selected folder directly contains data/ or is the app folder itself
            if (Directory.Exists(Path.Combine(p, "data")) || File.Exists(Path.Combine(p, "TelegramAutomationPro.exe")))
            {
                return p;
            }
            
            // If selected folder name is already the product name
            string baseName = Path.GetFileName(p);
            // Folder names are compared without case. A pick of "D:\Apps\" + folderName is
            // returned unchanged instead of gaining another level.
            if (string.Equals(baseName, folderName, StringComparison.OrdinalIgnoreCase))
            {
                return p;
            }
            
            // If selected folder name is MIVATIX.VN -> subdir folderName
            if (string.Equals(baseName, ECOSYSTEM_ROOT_FOLDER, StringComparison.OrdinalIgnoreCase))
            {
                return Path.Combine(p, folderName);
            }
            
            // Standard structure: selected\MIVATIX.VN\folderName
            return Path.Combine(p, ECOSYSTEM_ROOT_FOLDER, folderName);
        }

        /// <summary>
        /// Builds every control in code, so brandEyeImg and appLogoImg must be loaded, and the form
        /// width set, before this runs. The close button's position is taken from this.Width once,
        /// at this moment.
        /// </summary>
        private void BuildUI()
        {
            Color formBg = Color.FromArgb(6, 10, 18);

            // BRANDING HEADER
            PictureBox pbBrand = new PictureBox
            {
                Image = brandEyeImg,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(32, 16),
                Size = new Size(46, 46),
                BackColor = formBg
            };
            this.Controls.Add(pbBrand);

            Label lblTag = new Label
            {
                Text = "AI && AUTOMATION",
                Font = new Font("Segoe UI", 7.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                Location = new Point(86, 16),
                AutoSize = true,
                BackColor = formBg
            };
            this.Controls.Add(lblTag);

            Label lblBrandName = new Label
            {
                Text = "AI TỰ ĐỘNG HÓA",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(85, 30),
                AutoSize = true,
                BackColor = formBg
            };
            this.Controls.Add(lblBrandName);

            Label lblSlogan = new Label
            {
                Text = "Việc gì cần tự động hóa — Nghĩ ngay tới mivatix.vn",
                Font = new Font("Segoe UI", 8, FontStyle.Regular),
                ForeColor = Color.FromArgb(148, 163, 184),
                Location = new Point(86, 51),
                AutoSize = true,
                BackColor = formBg
            };
            this.Controls.Add(lblSlogan);

            RoundedBadge lblBadge = new RoundedBadge
            {
                Text = "● BỘ CÀI ĐẶT CHÍNH THỨC",
                Font = new Font("Segoe UI", 8, FontStyle.Bold),
                ForeColor = Color.FromArgb(34, 211, 238),
                BackColor = formBg,
                FillColor = Color.FromArgb(10, 25, 47),
                BorderColor = Color.FromArgb(14, 116, 144),
                CornerRadius = 15,
                Location = new Point(438, 23),
                Size = new Size(184, 30)
            };
            this.Controls.Add(lblBadge);

            // CLOSE BUTTON
            RoundedButton btnClose = new RoundedButton
            {
                Text = "✕",
                Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(148, 163, 184),
                BackColor = formBg,
                FillStart = Color.FromArgb(15, 23, 42),
                FillEnd = Color.FromArgb(15, 23, 42),
                HoverStart = Color.FromArgb(220, 38, 38),
                HoverEnd = Color.FromArgb(185, 28, 28),
                BorderColor = Color.FromArgb(30, 41, 59),
                BorderWidth = 1.0f,
                CornerRadius = 10,
                Size = new Size(34, 34),
                Location = new Point(this.Width - 64, 21)
            };
            btnClose.MouseEnter += (s, e) => { btnClose.ForeColor = Color.White; };
            btnClose.MouseLeave += (s, e) => { btnClose.ForeColor = Color.FromArgb(148, 163, 184); };
            // While an install is running, the close click is ignored, so the form stays open
            // until the worker thread closes it or reports an error.
            btnClose.Click += (s, e) => { if (!isInstalling) this.Close(); };
            this.Controls.Add(btnClose);

            // APP ICON
            RoundedAppIcon appIcon = new RoundedAppIcon
            {
                IconImage = appLogoImg,
                BackColor = formBg,
                BorderColor = Color.FromArgb(56, 189, 248),
                CornerRadius = 14,
                Location = new Point(32, 90),
                Size = new Size(52, 52)
            };
            this.Controls.Add(appIcon);

            Label lblAppName = new Label
            {
                Text = "Telegram Automation Pro",
                Font = new Font("Segoe UI", 18.5f, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(96, 89),
                AutoSize = true,
                BackColor = formBg
            };
            this.Controls.Add(lblAppName);

            Label lblVersion = new Label
            {
                Text = "Phiên bản v2.5.0  •  Windows 64-bit  •  Tự động tạo thư mục & dọn sạch bản cũ",
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(56, 189, 248),
                Location = new Point(98, 126),
                AutoSize = true,
                UseMnemonic = false,
                BackColor = formBg
            };
            this.Controls.Add(lblVersion);

            // DIRECTORY SELECTION CARD
            Color cardFill = Color.FromArgb(12, 20, 37);
            RoundedCard pnlDir = new RoundedCard
            {
                Location = new Point(32, 164),
                Size = new Size(636, 98),
                BackColor = formBg,
                CardFillColor = cardFill,
                CardBorderColor = Color.FromArgb(30, 52, 88),
                CornerRadius = 16
            };

            Label lblDirTitle = new Label
            {
                Text = "THƯ MỤC CÀI ĐẶT MẶC ĐỊNH (TỰ ĐỘNG ƯU TIÊN Ổ D:\\, E:\\, F:\\ — BẤM 'CHỌN THƯ MỤC...' ĐỂ ĐỔI):",
                Font = new Font("Segoe UI", 8, FontStyle.Bold),
                ForeColor = Color.FromArgb(148, 163, 184),
                BackColor = cardFill,
                Location = new Point(18, 13),
                AutoSize = true
            };
            pnlDir.Controls.Add(lblDirTitle);

            // TEXT BOX INPUT
            RoundedInputBox inputWrapper = new RoundedInputBox
            {
                Location = new Point(16, 38),
                Size = new Size(432, 42),
                BackColor = cardFill,
                BoxFillColor = formBg,
                BoxBorderColor = Color.FromArgb(38, 68, 112),
                CornerRadius = 10
            };

            // The initial text is set before the TextChanged handler is attached, so it does not
            // update the space label. The caller has to replace the text, or call
            // UpdateDiskSpaceLabel, for the label to show anything.
            txtInstallDir = new TextBox
            {
                Text = @"C:\TelegramAutomationPro",
                Font = new Font("Consolas", 11.0f, FontStyle.Bold),
                BackColor = formBg,
                ForeColor = Color.FromArgb(240, 249, 255),
                BorderStyle = BorderStyle.None,
                Location = new Point(14, 11),
                Size = new Size(404, 22)
            };
            // The handler writes to lblDiskSpace, which is created further down. The text must not
            // change before that label exists.
            txtInstallDir.TextChanged += (s, e) => { UpdateDiskSpaceLabel(); };
            inputWrapper.Controls.Add(txtInstallDir);
            pnlDir.Controls.Add(inputWrapper);

            // BROWSE BUTTON
            btnBrowse = new RoundedButton
            {
                Text = "📁 Chọn thư mục...",
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                BackColor = cardFill,
                FillStart = Color.FromArgb(16, 32, 58),
                FillEnd = Color.FromArgb(22, 44, 78),
                HoverStart = Color.FromArgb(24, 48, 86),
                HoverEnd = Color.FromArgb(30, 64, 114),
                BorderColor = Color.FromArgb(0, 212, 255),
                BorderWidth = 1.3f,
                CornerRadius = 10,
                ForeColor = Color.FromArgb(56, 224, 255),
                Location = new Point(460, 38),
                Size = new Size(160, 42)
            };
            btnBrowse.Click += (s, e) =>
            {
                if (isInstalling) return;
                // An empty or null result means no folder was chosen, and the current path is
                // kept.
                string selected = ModernFolderPicker.PickFolder(this.Handle, txtInstallDir.Text, "Chọn nơi cài đặt Telegram Automation Pro");
                if (!string.IsNullOrEmpty(selected))
                {
                    // Enforcing ecosystem architecture: Drive -> MIVATIX.VN -> AppName
                    txtInstallDir.Text = NormalizeInstallFolder(selected, "TelegramAutomationPro");
                    txtInstallDir.SelectionLength = 0;
                    // Clearing the selection and moving the caret to the end keeps the end of a
                    // long path visible in the box.
                    txtInstallDir.SelectionStart = txtInstallDir.Text.Length;
                    // This explicit call covers the case where the normalized path equals the
                    // current text. In that case TextChanged does not fire, and without this call
                    // the label would not refresh.
                    UpdateDiskSpaceLabel();
                }
            };
            pnlDir.Controls.Add(btnBrowse);
            this.Controls.Add(pnlDir);

            // STORAGE LABEL
            lblDiskSpace = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 9, FontStyle.Regular),
                ForeColor = Color.FromArgb(52, 211, 153),
                Location = new Point(34, 272),
                AutoSize = true,
                BackColor = formBg
            };
            this.Controls.Add(lblDiskSpace);

            // ACTION CHECKBOXES
            chkDesktopShortcut = new RoundedCheckBox
            {
                Text = "Tạo biểu tượng (Shortcut) ra ngoài màn hình Desktop & Start Menu",
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(226, 232, 240),
                BackColor = formBg,
                Location = new Point(34, 302),
                Size = new Size(600, 26),
                Checked = true
            };
            this.Controls.Add(chkDesktopShortcut);

            chkAutoLaunch = new RoundedCheckBox
            {
                Text = "Tự động mở phần mềm ngay sau khi cài đặt hoàn tất",
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(226, 232, 240),
                BackColor = formBg,
                Location = new Point(34, 332),
                Size = new Size(600, 26),
                Checked = true
            };
            this.Controls.Add(chkAutoLaunch);

            // PROGRESS BARS
            lblProgressStatus = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                Location = new Point(34, 362),
                AutoSize = true,
                Visible = false,
                BackColor = formBg
            };
            this.Controls.Add(lblProgressStatus);

            progressBar = new RoundedProgressBar
            {
                Location = new Point(32, 383),
                Size = new Size(636, 10),
                BackColor = formBg,
                Visible = false
            };
            this.Controls.Add(progressBar);

            // BIG GRADIENT INSTALL BUTTON
            btnInstall = new RoundedButton
            {
                Text = "🚀  CÀI ĐẶT NGAY VÀO THƯ MỤC ĐÃ CHỌN   →",
                Font = new Font("Segoe UI", 11.5f, FontStyle.Bold),
                BackColor = formBg,
                FillStart = Color.FromArgb(0, 88, 255),
                FillEnd = Color.FromArgb(0, 148, 255),
                HoverStart = Color.FromArgb(14, 110, 255),
                HoverEnd = Color.FromArgb(20, 172, 255),
                BorderColor = Color.FromArgb(56, 189, 248),
                BorderWidth = 1.2f,
                CornerRadius = 14,
                ForeColor = Color.White,
                Location = new Point(32, 398),
                Size = new Size(636, 52)
            };
            btnInstall.Click += (s, e) => { StartInstallation(); };
            this.Controls.Add(btnInstall);

            // CLOUD BADGE HINT
            Label lblHint = new Label
            {
                Text = "✔ Một tài khoản Cloud SSO chung     •     ✔ Bảo toàn 100% dữ liệu cũ     •     ✔ Tự động dọn sạch file .exe cũ",
                Font = new Font("Segoe UI", 8.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(32, 460),
                Size = new Size(636, 20),
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = formBg
            };
            this.Controls.Add(lblHint);
            
            // Draggable window
            this.MouseDown += (s, e) =>
            {
                // Dragging is disabled during an install so the window stays put while progress is
                // shown.
                if (e.Button == MouseButtons.Left && !isInstalling)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, 0xA1, 2, 0);
                }
            };
        }

        /// <summary>
        /// Shows the free space of the drive that holds the typed path, with one decimal. For
        /// example, "E:\Apps\X" has the root "E:\", and 53,687,091,200 free bytes divided by
        /// 1,073,741,824 gives "50.0 GB". Three cases fall through to the warning text: a relative
        /// path with an empty root, a drive that is not ready, and any exception. A network share
        /// path is one input that throws, because DriveInfo rejects such paths.
        /// </summary>
        private void UpdateDiskSpaceLabel()
        {
            try
            {
                string root = Path.GetPathRoot(txtInstallDir.Text);
                if (!string.IsNullOrEmpty(root))
                {
                    DriveInfo di = new DriveInfo(root);
                    if (di.IsReady)
                    {
                        double freeGb = di.AvailableFreeSpace / (1024.0 * 1024 * 1024);
                        lblDiskSpace.Text = string.Format("✔ Đường dẫn hợp lệ • Ổ đĩa {0} còn trống: {1:0.0} GB • Sẽ cài vào: {2}", 
                            root.TrimEnd('\\'), freeGb, txtInstallDir.Text);
                        lblDiskSpace.ForeColor = Color.FromArgb(52, 211, 153);
                        return;
                    }
                }
            }
            catch { }
            lblDiskSpace.Text = "⚠ Vui lòng chọn ổ đĩa hợp lệ trên máy tính";
            lblDiskSpace.ForeColor = Color.FromArgb(251, 191, 36);
        }

        /// <summary>
        /// Can be called from any thread. Calls from the worker are queued onto the UI thread with
        /// BeginInvoke, so the worker never waits on the UI.
        /// </summary>
        private void SetProgress(int percent, string statusText)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => SetProgress(percent, statusText)));
                return;
            }
            lblProgressStatus.Visible = true;
            progressBar.Visible = true;
            lblProgressStatus.Text = statusText;
            // Clamps the value into 0..100, so 120 shows as 100 and -5 shows as 0 on the progress
            // bar.
            progressBar.Value = Math.Max(0, Math.Min(100, percent));
        }

        /// <summary>
        /// The isInstalling guard plus the disabled button stop a second install from starting on a
        /// double click. The path is normalized and written back, so the box shows exactly the
        /// folder that will be used.
        /// </summary>
        private void StartInstallation()
        {
            if (isInstalling) return;

            // Normalize path one final time before installation
            string targetDir = NormalizeInstallFolder(txtInstallDir.Text, "TelegramAutomationPro");
            txtInstallDir.Text = targetDir;

            isInstalling = true;
            txtInstallDir.Enabled = false;
            btnBrowse.Enabled = false;
            chkDesktopShortcut.Enabled = false;
            chkAutoLaunch.Enabled = false;
            btnInstall.Enabled = false;
            btnInstall.Text = "⏳ ĐANG CÀI ĐẶT HỆ THỐNG...";

            // Both options are read here on the UI thread, because the worker thread must not read
            // controls directly.
            bool createShortcut = chkDesktopShortcut.Checked;
            bool autoLaunch = chkAutoLaunch.Checked;

            // The thread is marked as a background thread, so it does not keep the process alive
            // once the form has closed.
            new System.Threading.Thread(() =>
            {
                try
                {
                    // PerformInstall is handed SetProgress as its progress callback, and it runs
                    // on this worker thread.
                    PerformInstall(targetDir, createShortcut, autoLaunch, SetProgress);
                    // The form is closed only after PerformInstall returns without throwing. The
                    // close is queued to the UI thread.
                    this.BeginInvoke(new Action(() => { this.Close(); }));
                }
                catch (Exception ex)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // Every control locked at the start is enabled again and the button text
                        // is restored, so the user can fix the path and retry.
                        isInstalling = false;
                        txtInstallDir.Enabled = true;
                        btnBrowse.Enabled = true;
                        chkDesktopShortcut.Enabled = true;
                        chkAutoLaunch.Enabled = true;
                        btnInstall.Enabled = true;
                        btnInstall.Text = "🚀  CÀI ĐẶT NGAY VÀO THƯ MỤC ĐÃ CHỌN   →";
                        MessageBox.Show(this, "Lỗi trong quá trình cài đặt:\n" + ex.Message, "Lỗi cài đặt", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Deletes leftover files from the top level of the install folder; subfolders are never
        /// searched. The main executable and the running setup file are always kept. Each file has
        /// its own try block, so a locked or denied file is skipped and the rest are still
        /// processed.
        /// </summary>
        public static void CleanupOldVersionedExes(string targetDir, string selfExePath)
        {
            try
            {
                if (string.IsNullOrEmpty(targetDir) || !Directory.Exists(targetDir)) return;
                string mainExeName = "TelegramAutomationPro.exe";
                string baseName = Path.GetFileNameWithoutExtension(mainExeName);
                
                foreach (string filePath in Directory.GetFiles(targetDir))
                {
                    try
                    {
                        string fileName = Path.GetFileName(filePath);
                        if (string.Equals(fileName, mainExeName, StringComparison.OrdinalIgnoreCase)) continue;
                        // The full path is compared as a string without case, so the setup program
                        // does not delete itself when it runs from the target folder.
                        if (string.Equals(filePath, selfExePath, StringComparison.OrdinalIgnoreCase)) continue;
                        
                        string lower = fileName.ToLowerInvariant();
                        bool isLeftover = false;
                        
                        // A ".exe" file is removed if its lowercase name contains "_v", "-v",
                        // "_update", "-update" or "setup", or starts with "update_". For example,
                        // "x_v1.0.exe" and "x_update.exe" match on the first of these tests.
                        if (lower.EndsWith(".exe"))
                        {
                            // Files like x_v1.0.exe, x_update.exe, TelegramAutomationProSetup.exe
                            if (lower.Contains("_v") || lower.Contains("-v") || lower.Contains("_update") || lower.Contains("-update") || lower.Contains("setup") || lower.StartsWith("update_"))
                            {
                                isLeftover = true;
                            }
                            else if (!string.IsNullOrEmpty(baseName) && lower.StartsWith(baseName.ToLowerInvariant()) && !string.Equals(lower, mainExeName.ToLowerInvariant()))
                            {
                                isLeftover = true;
                            }
                        }
                        else if (lower.EndsWith(".old") || lower.EndsWith(".tmp"))
                        {
                            isLeftover = true;
                        }
                        
                        if (isLeftover)
                        {
                            // Attributes are reset first so that read-only or hidden files can be
                            // deleted; File.Delete fails on a read-only file.
                            File.SetAttributes(filePath, FileAttributes.Normal);
                            File.Delete(filePath);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
