/*
 * Runs the startup check behind a splash screen. After it fetches the remote version info, it
 * sends the frame to InitializeDatabase when the archive is missing or the remote version is
 * higher than the stored dbVersion. Otherwise it unzips the archive into the temp folder and shows
 * the Dictionary page. The splash collapses only once both the three-second timer and the frame's
 * LoadCompleted have fired: whichever comes first sets isLoaded, and the second one finds it set.
 */
using DorleVo.Helper;
using DorleVo.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace DorleVo {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: Window {

        private bool isLoaded;
        private Dictionary dictionaryPage;
        public List<string> words = new List<string>();

        public MainWindow() {
            InitializeComponent();
            dictionaryPage = new Dictionary();
            check();
        }
        private async void check() {
            hideSplashAfterDelay();

            // The await frees the UI thread, so the window and splash keep rendering while the
            // version lookup runs.
            var versionInfo = await VersionInfo.GetVersionInfo();

            if (!File.Exists(Helper.DatabaseInfo.PATH + Helper.DatabaseInfo.FILEZIP)) {
                navigationFrame.NavigationService.Navigate(new InitializeDatabase(versionInfo, "ការទាញយកទិន្នន័យសម្រាប់ការដំណើរការលើកដំបូង"));
            }
            else if (Convert.ToInt32(versionInfo.Version) > Settings.Default.dbVersion) {
                navigationFrame.NavigationService.Navigate(new InitializeDatabase(versionInfo, "ការទាញយកទិន្នន័យដែលបានកែប្រែ ឬបន្ថែមថ្មី"));
            }
            else {
                bool unzipped = await FileManager.UnzipAsync(Helper.DatabaseInfo.PATH + Helper.DatabaseInfo.FILEZIP, Path.GetTempPath());
                // A false result deletes the unusable archive, starts a new instance of the
                // application, which then downloads it again, and shuts this one down.
                if (!unzipped) {
                    File.Delete(Helper.DatabaseInfo.PATH + Helper.DatabaseInfo.FILEZIP);
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }

                navigationFrame.NavigationService.Navigate(dictionaryPage);
            }
            navigationFrame.LoadCompleted += NavigationFrame_LoadCompleted;
        }

        private async void hideSplashAfterDelay() {
            // Sleeping inside Task.Run keeps the UI thread free. The code after the await resumes
            // on the UI thread, which changing Visibility requires.
            await Task.Run(() => {
                System.Threading.Thread.Sleep(3000);
            });
            if (isLoaded) {
                splashScreen.Visibility = Visibility.Collapsed;
            }
            else { isLoaded = true; }
        }

        private void NavigationFrame_LoadCompleted(object sender, NavigationEventArgs e) {
            if (isLoaded) {
                splashScreen.Visibility = Visibility.Collapsed;
            }
            else { isLoaded = true; }
        }
    }
}
