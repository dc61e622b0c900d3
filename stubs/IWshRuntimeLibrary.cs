// Stand-in for the Windows Script Host interop (IWshRuntimeLibrary), which exists only on
// Windows. It is not the real shell link writer: Save() writes the shortcut's fields to the
// shortcut path as plain "Name=Value" lines, so that Desktop's code can run here.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string Description { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        public WshShortcut(string path)
        {
            _path = path;
        }

        public string Arguments { get; set; }
        public string Description { get; set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllLines(_path, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "Description=" + Description,
                "WindowStyle=" + WindowStyle
            });
        }
    }
}
