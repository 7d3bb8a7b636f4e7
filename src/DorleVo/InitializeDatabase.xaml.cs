/*
 * Prepares the local dictionary database, then opens the Dictionary page. On load, it downloads
 * the file from versionInfo.Url to DatabaseInfo.PATH plus "database.db". A watchdog cancels the
 * download after about 50 seconds without progress. When the download finishes, Completed encrypts
 * it into DatabaseInfo.FILEZIP, deletes the raw file, unzips the result into the temp folder,
 * navigates to the Dictionary page and stores the version in settings. The watchdog and the
 * download events share the timeout and isComplete fields: ProgressChanged refills timeout, and
 * Completed sets isComplete. The skip button unzips the FILEZIP that is already stored instead of
 * downloading, and back navigation is blocked while the page is shown.
 */
using DorleVo.Helper;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for InitializeDatabase.xaml
    /// </summary>
    public partial class InitializeDatabase : Page
    {
        /// <summary>
        /// Seconds left before the watchdog cancels; it counts down once per second, and every
        /// progress event sets it back to 50.
        /// </summary>
        int timeout = 50;
        WebClient webClient;
        VersionInfo versionInfo;
        /// <summary>
        /// Set only when the download reaches 100 percent, which ends the watchdog loop.
        /// </summary>
        private bool isComplete = false;
        private const string NEWZIP = "database.db";
        
        Dictionary dictionaryPage;

        public InitializeDatabase()
        {
            InitializeComponent();
            dictionaryPage = new Dictionary();
        }

        /// <summary>
        /// The directory is created here so the download and later file writes under
        /// DatabaseInfo.PATH have a folder to go into.
        /// </summary>
        public InitializeDatabase(VersionInfo versionInfo, string title)
        {
            InitializeComponent();
            dictionaryPage = new Dictionary();
            if (!Directory.Exists(DatabaseInfo.PATH))
            {
                Directory.CreateDirectory(DatabaseInfo.PATH);
            }

            this.versionInfo = versionInfo;
            txtStatus.Text = "កំពុងរៀបចំការទាញយកទិន្នន័យ";
            txtTitle.Text = title;
            // The skip button appears only when the title contains the character ឬ.
            if (title.Contains("ឬ"))
            {
                btSkip.Visibility = Visibility.Visible;
            }
            else
            {
                btSkip.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// An async void method that runs a polling loop on a worker thread. For example, if 50
        /// one-second ticks pass with no progress event, timeout reaches 0 with isComplete false,
        /// and CancelAsync is called back on the UI context.
        /// </summary>
        private async void cancelOnTimeout()
        {
            bool isFail = false;
            await Task.Run(() =>
            {
                do
                {
                    timeout--;
                    System.Threading.Thread.Sleep(1000);
                    if (timeout == 0 && !isComplete)
                    {
                        isFail = true;
                        return;
                    }
                } while (!isComplete);
            });

            if (isFail)
            {
                webClient.CancelAsync();
            }
        }
        private void startDownload(string urlAddress, string location)
        {
            if (!versionInfo.Url.Equals("http://localhost/"))
            {
                // The client is kept in the field so cancelOnTimeout can cancel it later.
                using (webClient = new WebClient())
                {
                    webClient.DownloadFileCompleted += Completed;
                    webClient.DownloadProgressChanged += ProgressChanged;
                    try
                    {
                        webClient.DownloadFileAsync(new Uri(urlAddress), location);
                    }
                    catch (Exception)
                    {
                        txtStatus.Text = "មានបញ្ហាកើតឡើងខណៈពេលទាញយកទិន្នន័យ";
                        selectOption.Visibility = Visibility.Visible;
                    }
                }
                try
                {
                    // The watchdog is started only after the asynchronous download has begun.
                    cancelOnTimeout();
                }
                catch { }
            }
            else
            {
                txtStatus.Text = "មិនមានការតភ្ជាប់ទៅកាន់ប្រព័ន្ធអ៊ីនធឺណិត";
                selectOption.Visibility = Visibility.Visible;
            }
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Each progress event restarts the 50-second countdown; the status text is assigned
            // only when it differs from the current text.
            timeout = 50;
            progressBarDownload.Value = e.ProgressPercentage;
            if (txtStatus.Text != "កំពុងដំណើរការទាញយកទិន្នន័យ")
            {
                txtStatus.Text = "កំពុងដំណើរការទាញយកទិន្នន័យ";
            }
        }

        private async void Completed(object sender, AsyncCompletedEventArgs e)
        {
            // Success is judged by the progress bar reaching 100, not by the event arguments.
            if (progressBarDownload.Value >= 100)
            {
                progressBarDownload.IsIndeterminate = true;
                isComplete = true;
                txtStatus.Text = "ការទាញយកទិន្នន័យបានដំណើរការដោយជោគជ័យ";
                // Any earlier FILEZIP is deleted before encryption writes the new one.
                if (File.Exists(DatabaseInfo.PATH + DatabaseInfo.FILEZIP))
                {
                    new FileInfo(DatabaseInfo.PATH + DatabaseInfo.FILEZIP).Delete();
                }
                // encrypt file zip
                bool encrypt = await FileManager.EncryptFileAsync(DatabaseInfo.PATH + NEWZIP, DatabaseInfo.PATH + DatabaseInfo.FILEZIP);
                if (!encrypt)
                {
                    txtStatus.Text = "មានបញ្ហាកើតឡើងខណៈពេលរៀបចំទិន្នន័យ";
                    selectOption.Visibility = Visibility.Visible;
                    progressBarDownload.IsIndeterminate = false;
                    return;
                }

                // The raw download is removed only after encryption has succeeded; on failure it
                // stays in place.
                if (File.Exists(DatabaseInfo.PATH + NEWZIP))
                {
                    new FileInfo(DatabaseInfo.PATH + NEWZIP).Delete();
                }
                
                // The stored FILEZIP is unzipped into the system temp path.
                bool UnzippedDB = await FileManager.UnzipAsync(DatabaseInfo.PATH + DatabaseInfo.FILEZIP, Path.GetTempPath());
                if (!UnzippedDB)
                {
                    txtStatus.Text = "មានបញ្ហាកើតឡើងខណៈពេលរៀបចំទិន្នន័យ";
                    selectOption.Visibility = Visibility.Visible;
                    progressBarDownload.IsIndeterminate = false;
                    return;
                }

                NavigationService.Navigate(dictionaryPage);
                // Convert.ToInt32 throws a FormatException if versionInfo.Version is not numeric.
                Properties.Settings.Default.dbVersion = Convert.ToInt32(versionInfo.Version);
                Properties.Settings.Default.Save();
                progressBarDownload.IsIndeterminate = false;
            }
            else
            {
                txtStatus.Text = "មានបញ្ហាកើតឡើងខណៈពេលទាញយកទិន្នន័យ";
                selectOption.Visibility = Visibility.Visible;
            }
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "កំពុងរៀបចំការទាញយកទិន្នន័យ";
            selectOption.Visibility = Visibility.Hidden;
            if (versionInfo.Url.Equals("http://localhost/"))
            {
                this.versionInfo = await VersionInfo.GetVersionInfo();
            }
            startDownload(versionInfo.Url, DatabaseInfo.PATH + NEWZIP);
            // The handler is added each time the page loads.
            NavigationService.Navigating += NavigationService_Navigating;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only back navigation is cancelled; forward navigation to the Dictionary page is
            // allowed.
            if (e.NavigationMode == NavigationMode.Back)
                e.Cancel = true;
        }

        private async void btSkip_Click(object sender, RoutedEventArgs e)
        {
            // Skipping discards any partial download and reuses the existing FILEZIP; if unzipping
            // fails, the skip button is hidden so the user cannot retry it.
            string newPath = DatabaseInfo.PATH + NEWZIP;
            if (File.Exists(newPath))
            {
                new FileInfo(newPath).Delete();
            }
            bool UnzippedDB = await FileManager.UnzipAsync(DatabaseInfo.PATH + DatabaseInfo.FILEZIP, Path.GetTempPath());
            if (!UnzippedDB)
            {
                txtStatus.Text = "មានបញ្ហាកើតឡើងខណៈពេលរៀបចំទិន្នន័យ";
                selectOption.Visibility = Visibility.Visible;
                btSkip.Visibility = Visibility.Hidden;
                return;
            }
            NavigationService.Navigate(dictionaryPage);
        }
    }
}
