/*
 * The rest of the setup window: its fields, the user32 calls behind window dragging, and the
 * constructor, which loads both header images and sizes the borderless window before BuildUI runs,
 * then fills the folder box with DetectDefaultInstallDir.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PrivoZo
{
    public partial class ModernSetupForm
    {
        // The folder between the drive and the product folder, shared by every MIVATIX.VN product.
        public const string ECOSYSTEM_ROOT_FOLDER = "MIVATIX.VN";

        private Image brandEyeImg;
        private Image appLogoImg;
        internal TextBox txtInstallDir;
        internal RoundedButton btnBrowse;
        internal Label lblDiskSpace;
        internal RoundedCheckBox chkDesktopShortcut;
        internal RoundedCheckBox chkAutoLaunch;
        internal Label lblProgressStatus;
        internal RoundedProgressBar progressBar;
        internal RoundedButton btnInstall;
        private bool isInstalling;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        public ModernSetupForm()
        {
            brandEyeImg = LoadImage("brand_eye.png");
            appLogoImg = LoadImage("app_logo.png");

            this.Text = "Telegram Automation Pro Setup";
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(6, 10, 18);
            this.ClientSize = new Size(700, 500);

            BuildUI();
            txtInstallDir.Text = DetectDefaultInstallDir();
        }

        private static Image LoadImage(string name)
        {
            // GDI+ reads the stream for the image's whole life, so it stays open.
            return Image.FromStream(typeof(ModernSetupForm).Assembly.GetManifestResourceStream("PrivoZo.Resources." + name));
        }
    }
}
