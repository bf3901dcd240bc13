/*
 * Stand-in for Telegram Automation Pro, the program that the setup installs. The real one is not
 * to be had here, so the setup's payload is this plain window, built with the setup and zipped
 * into it as payload.zip.
 */
using System;
using System.Windows.Forms;

namespace TelegramAutomationPro
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form { Text = "Telegram Automation Pro" });
        }
    }
}
