// Stand-in for the game launcher that the updater starts (another program, not rebuilt here):
// it only shows that it started and the version.txt beside it.
using System;
using System.IO;
using System.Windows;

namespace CalmeVoLauncher
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string versionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.txt");
            string version = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : "нет файла";
            MessageBox.Show("Заглушка лаунчера запущена. version.txt: " + version, "CalmeVoLauncher");
        }
    }
}
