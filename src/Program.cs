/*
 * Keeps a launcher executable in this program's directory up to date and then starts it. When the
 * window loads, CheckAndUpdate fetches a version string from the server and compares it with the
 * local version.txt. On any difference, DownloadAndUpdate downloads a zip to the temp folder,
 * extracts it over the program directory and records the new version. Whatever the outcome,
 * StartLauncher runs last, starts the executable if it exists and closes the window.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Compression;
using System.Threading.Tasks;

namespace CalmeVo
{
    public partial class App : Application { }

    public partial class MainWindow : Window
    {
        private string ServerVersionUrl = "http://203.0.113.10:5436/Games/launcher_version.txt";
        private string ServerDownloadUrl = "http://203.0.113.10:5436/Games/CalmeVoLauncher.zip";

        private string CurrentDir;
        private string LauncherExe;
        private string LocalVersionFile;

        public MainWindow()
        {
            InitializeComponent();
            // When an appSettings key is present it replaces the default URL; when the key is
            // missing the default is kept.
            ServerVersionUrl = ConfigurationManager.AppSettings["ServerVersionUrl"] ?? ServerVersionUrl;
            ServerDownloadUrl = ConfigurationManager.AppSettings["ServerDownloadUrl"] ?? ServerDownloadUrl;
            CurrentDir = AppDomain.CurrentDomain.BaseDirectory;
            LauncherExe = Path.Combine(CurrentDir, "CalmeVoLauncher.exe");
            LocalVersionFile = Path.Combine(CurrentDir, "version.txt");

            this.Loaded += async (s, e) => await CheckAndUpdate();
        }

        private async Task CheckAndUpdate()
        {
            try
            {
                StatusText.Text = "Проверка версии...";
                using (WebClient client = new WebClient())
                {
                    string serverVersion = (await client.DownloadStringTaskAsync(ServerVersionUrl)).Trim();
                    string localVersion = GetLocalVersion();

                    // Any textual difference counts as an update, even a server version lower than
                    // the local one, because the strings are not ordered.
                    if (localVersion != serverVersion)
                    {
                        StatusText.Text = "Найдено обновление! Скачивание...";
                        await DownloadAndUpdate(client, serverVersion);
                    }
                    else
                    {
                        StatusText.Text = "У вас актуальная версия!";
                        await Task.Delay(1000); // Даем пользователю увидеть статус
                    }
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = "Ошибка: " + ex.Message;
                await Task.Delay(2000); // Даем пользователю прочитать ошибку
            }
            finally
            {
                // Runs after a success, after the up-to-date case and after any failure, so the
                // launcher starts even when an update stopped partway.
                StartLauncher();
            }
        }

        private string GetLocalVersion()
        {
            // When the file is missing, this placeholder differs from the server's string, so the
            // first run always downloads.
            return File.Exists(LocalVersionFile) ? File.ReadAllText(LocalVersionFile).Trim() : "0.0.0.0";
        }

        private async Task DownloadAndUpdate(WebClient client, string newVersion)
        {
            string tempZip = Path.Combine(Path.GetTempPath(), "CalmeVoLauncher.zip");

            client.DownloadProgressChanged += (s, e) => {
                this.Dispatcher.Invoke(() => {
                    ProgressBar.Value = e.ProgressPercentage;
                    PercentText.Text = $"{e.ProgressPercentage}%";
                });
            };

            await client.DownloadFileTaskAsync(ServerDownloadUrl, tempZip);

            StatusText.Text = "Распаковка...";
            using (ZipArchive archive = ZipFile.OpenRead(tempZip))
            {
                int total = archive.Entries.Count;
                int current = 0;
                foreach (var entry in archive.Entries)
                {
                    // Any entry with this file name, in any folder, is skipped.
                    if (entry.Name.Equals("CalmeVo.exe", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string destPath = Path.GetFullPath(Path.Combine(CurrentDir, entry.FullName));
                    // An entry that resolves outside the program directory, such as one starting
                    // with "../", throws. The catch in CheckAndUpdate then shows the message, and
                    // the version file is left unchanged.
                    if (!destPath.StartsWith(CurrentDir, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Недопустимый путь в архиве: " + entry.FullName);
                    // Names ending in a slash are folder entries, so nothing is written for them,
                    // but they still count toward progress.
                    if (!entry.FullName.EndsWith("/"))
                    {
                        string dir = Path.GetDirectoryName(destPath);
                        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                        entry.ExtractToFile(destPath, true);
                    }
                    current++;
                    this.Dispatcher.Invoke(() => {
                        // This is the integer percentage of entries handled: 3 of 8 gives 300 / 8
                        // = 37. An empty archive never enters the loop, so total is never zero
                        // here.
                        ProgressBar.Value = (current * 100) / total;
                        StatusText.Text = $"Распаковка... {current}/{total}";
                    });
                }
            }

            // Written only after every entry is extracted, so a failed run keeps the old version
            // and the next start tries again.
            File.WriteAllText(LocalVersionFile, newVersion);
            File.Delete(tempZip);
        }

        private void StartLauncher()
        {
            if (File.Exists(LauncherExe))
            {
                Process.Start(LauncherExe);
            }
            this.Close();
        }
    }
}
