/*
 * Shows a list of released versions fetched from an update endpoint and installs whichever one the
 * user picks. On load, GetVersions posts a fixed request and turns the reply into VersionData
 * records. CreateBlockContent then stacks one panel per record, newest first. Each panel's button
 * carries its record in Tag, and bt_Click uses it to stop the running program, download the zip
 * through LoadProgram, unpack it over the working directory with Extract, delete the zip and
 * restart the program. The constructor changes the working directory first, and the relative paths
 * in Extract and StartProgram depend on that.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Updater
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Filled from the server's JSON by Json.NET, so the property names, spelled as they are,
        /// must match the JSON keys.
        /// </summary>
        public class VersionData
        {
            public string Version
            {
                get;
                set;
            }
            public string Url
            {
                get;
                set;
            }
            public string Nitice
            {
                get;
                set;
            }
            public DateTime ReleseDate
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Top offset of the first version panel; later panels are placed 100 units lower each
        /// time.
        /// </summary>
        const double startPos = 50;
        const string url_data = "http://updates.example/qu.ashx";

        public MainWindow()
        {
            // Moves the working directory up one level, so archive extraction and the relative
            // "SocialBot.exe" both resolve against the parent of the launch directory.
            DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()).Parent;
            Directory.SetCurrentDirectory(dir.FullName);
            InitializeComponent();
        }

        /// <summary>
        /// If fetching the list fails, only an error dialog is shown and the grid stays empty.
        /// </summary>
        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VersionData[] versions;
            try
            {
                versions = await GetVersions();
            }
            catch (Exception exc)
            {
                await DialogManager.ShowMessageAsync(this, "Ошибка.", "Не удалось получить список версий. " + exc.Message);
                return;
            }
            double pos = startPos;
            // Panels are 90 high and stepped by 100, so their tops land at 50, 150, 250 and so on,
            // with a 10-unit gap between them.
            foreach (var v in versions.OrderByDescending(a => a.ReleseDate))
            {
                var block = CreateBlockContent(v, pos);
                pos = pos + 100;
                this.grid.Children.Add(block);
            }
        }

        /// <summary>
        /// Unpacks the archive into the working directory, overwriting existing files. A failure on
        /// one file does not stop the rest; only the last failure is kept and rethrown once all
        /// entries are processed.
        /// </summary>
        private void Extract(string path_file)
        {
            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
            // The trailing separator keeps the prefix check exact: with base "C:\App\", a resolved
            // "C:\App2\x" no longer matches.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            Exception error = null;
            using (ZipArchive archive = ZipFile.OpenRead(path_file))
            {
                foreach (ZipArchiveEntry file in archive.Entries)
                {
                    // Strips the "Sobot/" folder, so "Sobot/bin/a.dll" becomes "bin/a.dll". The
                    // folder entry "Sobot/" itself becomes empty and is skipped below.
                    string completeFileName = Path.Combine("", file.FullName.Replace("Sobot/", ""));

                    // Entries whose path contains "data/" are never extracted, so existing files
                    // under it are left as they are.
                    if (!string.IsNullOrEmpty(completeFileName) &&
                        !completeFileName.Contains("data/"))
                    {
                        string fullPath = Path.GetFullPath(Path.Combine(baseDir, completeFileName));
                        // Entries that resolve outside the base directory, for example through
                        // "..", are skipped without raising an error.
                        if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Zip entries ending in "/" have an empty Name and represent folders.
                        if (string.IsNullOrEmpty(file.Name))
                        {//This is a directory
                            Directory.CreateDirectory(fullPath);
                        }
                        else
                        {
                            FileInfo fi = new FileInfo(fullPath);
                            try
                            {
                                fi.Directory.Create();
                                file.ExtractToFile(fullPath, true);
                            }
                            catch (Exception exc)
                            {
                                error = exc;
                            }
                        }
                    }
                }

            }
            // Throwing here, after the archive is disposed, leaves every file that could be
            // written in place.
            if (error != null)
                throw error;
        }

        private Grid CreateBlockContent(VersionData data, double topPos)
        {
            Grid g = new Grid();
            g.VerticalAlignment = VerticalAlignment.Top;
            // Each panel is placed by a top margin inside the shared grid, not by rows.
            g.Margin = new Thickness(0, topPos, 0, 0);
            g.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA8AE9F"));
            g.Height = 90;

            Label versionLabel = new Label();
            versionLabel.FontWeight = FontWeights.Bold;
            versionLabel.HorizontalAlignment = HorizontalAlignment.Left;
            versionLabel.VerticalAlignment = VerticalAlignment.Top;
            versionLabel.Margin = new Thickness(5, 0, 0, 0);
            versionLabel.Content = data.Version;
            g.Children.Add(versionLabel);

            Label dateLabel = new Label();
            dateLabel.HorizontalAlignment = HorizontalAlignment.Left;
            dateLabel.VerticalAlignment = VerticalAlignment.Top;
            dateLabel.Margin = new Thickness(5, 15, 0, 0);
            dateLabel.FontWeight = FontWeights.Black;
            dateLabel.FontSize = 10;
            dateLabel.Content = data.ReleseDate.ToString("dd.MM.yyyy");
            g.Children.Add(dateLabel);

            TextBlock tb = new TextBlock();
            tb.TextWrapping = TextWrapping.Wrap;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.Margin = new Thickness(70, 0, 0, 0);
            tb.Text = data.Nitice;
            g.Children.Add(tb);

            Button bt = new Button();
            bt.Content = "установить";
            bt.Style = Application.Current.FindResource("AccentedSquareButtonStyle") as Style;
            bt.HorizontalAlignment = HorizontalAlignment.Right;
            bt.VerticalAlignment = VerticalAlignment.Bottom;
            bt.Width = 82;
            // The button's Tag is how bt_Click finds out which version was chosen.
            bt.Tag = data;
            bt.Click += bt_Click;
            g.Children.Add(bt);

            return g;
        }

        /// <summary>
        /// Nothing happens unless the user confirms the dialog.
        /// </summary>
        private async void bt_Click(object sender, RoutedEventArgs e)
        {
            var result = await DialogManager.ShowMessageAsync(this, "Сообщение.", "Перед установкой программа будет закрыта.", MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                // The processes are killed before the download begins, so they stay down even if
                // the download fails.
                StopProgram();
                this.grid.Visibility = Visibility.Hidden;
                this.progress.Visibility = Visibility.Visible;

                VersionData data = (sender as Button).Tag as VersionData;
                Exception ex = null;
                try
                {
                    var path = await LoadProgram(data.Url);
                    Extract(path);
                    File.Delete(path);
                }
                catch (Exception exc)
                {
                    ex = exc;
                }
                // The UI is restored whether the update succeeded or failed.
                this.progress.Visibility = Visibility.Hidden;
                this.grid.Visibility = Visibility.Visible;


                if (ex != null)
                {
                    await DialogManager.ShowMessageAsync(this, "Ошибка.", "Не удалось выполнить обновление. " + ex.Message);
                }
                else
                {
                    await DialogManager.ShowMessageAsync(this, "Сообщение.", "Обновление программы выполнено успешно.");
                }

                // The program is restarted in both cases, after the user closes the result dialog.
                StartProgram();
            }
        }

        /// <summary>
        /// Kills every process with either name.
        /// </summary>
        private void StopProgram()
        {
            foreach (var process in Process.GetProcessesByName("SocialBot"))
            {
                process.Kill();
            }

            foreach (var process in Process.GetProcessesByName("WebWindow"))
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Relative path, resolved against the working directory set in the constructor.
        /// </summary>
        private void StartProgram()
        {
            Process.Start("SocialBot.exe");
        }

        /// <summary>
        /// Resets the progress bar, then downloads to a fixed temp file name, replacing any earlier
        /// download, and returns that path for Extract.
        /// </summary>
        private async Task<string> LoadProgram(string url)
        {
            using (var client = new WebClient())
            {
                this.pg.Value = 0;
                client.DownloadProgressChanged += client_DownloadProgressChanged;
                string path = Path.GetTempPath() + "\\sobot.zip";
                await client.DownloadFileTaskAsync(url, path);
                return path;
            }
        }

        /// <summary>
        /// Copies the download percentage (0 to 100) into the progress bar.
        /// </summary>
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.pg.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Posts a form-encoded request and returns the versions from the reply.
        /// </summary>
        private async Task<VersionData[]> GetVersions()
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string data = "{\"Versions\":null,\"Kod\":9}";
                // The body sends the JSON under "data", plus MD5Hash.Hash of that same JSON text
                // under "h".
                string values = "data=" + data + "&h=" + MD5Hash.Hash(data);
                var response = await client.UploadStringTaskAsync(url_data, values);

                // The reply may carry several parts separated by "||"; only the first is parsed as
                // JSON, and the rest are ignored.
                string[] parts = response.Split(new string[] { "||" }, StringSplitOptions.None);
                
                JObject json = JObject.Parse(parts[0]);
                JArray arr = (JArray)json["Versions"];
                // The "Versions" array is mapped element by element to VersionData.
                return arr.ToObject<VersionData[]>();
            }
        }
    }
}
