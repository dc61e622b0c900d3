using System;
using IWshRuntimeLibrary;

namespace Common
{
    /// <summary>
    /// Puts a shortcut to the running executable on the current user's desktop and deletes it
    /// again, using the Windows Script Host shell.
    /// </summary>
    public class Desktop
    {
        private readonly string _shortcutFileName;

        /// <summary>
        /// Create A shortcut on the desktop
        /// </summary>
        public void CreateShortCut()
        {
            string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

            WshShell wshShell = new WshShell();
            
            // The file name starts with a slash, so plain concatenation yields a path under the
            // desktop folder.
            IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(desktopPath + _shortcutFileName);

            shortcut.Description = "";

            shortcut.TargetPath = System.Windows.Forms.Application.ExecutablePath; // Path of the target file for shortcut

            shortcut.Arguments = "";

            // A window style of 1 opens the application in a normal window.
            shortcut.WindowStyle = 1;

            shortcut.WorkingDirectory = System.Windows.Forms.Application.StartupPath; // Sets the “Start In” directory for the application
            
            shortcut.Save();
        }

        /// <summary>
        /// Removes the Desktop Short Cut
        /// </summary>
        public void RemoveShortCut()
        {
            string shortcutPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // File.Delete does not throw when the shortcut is already gone, so removing twice is
            // harmless.
            System.IO.File.Delete(shortcutPath + _shortcutFileName);
        }

        public Desktop()
        {
            _shortcutFileName = "/Nucleus Launcher.lnk";
        }
    }
}
