/*
 * Downloads the application installer into a temporary folder and runs it. When the page loads it
 * picks the folder, then StartDownloading removes earlier installer files and starts an
 * asynchronous WebClient download whose progress events drive progressBar. When the download
 * completes, the installer starts and the process exits; an error or cancellation along the way
 * shows a MessagePage through the page's navigation service.
 */
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace ServicePOS.UpdateApp {
    /// <summary>
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage {
        /// <summary>
        /// Folder for the installer, ending in a separator, because file names are joined to it by
        /// plain concatenation.
        /// </summary>
        private string path = string.Empty;
        public DownloadPage() {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (Directory.Exists(Path.GetTempPath())) {
                    path = Path.GetTempPath();
                }
                else {
                    // Fallback when the temp folder is missing: a system folder on C: gives
                    // C:\Temp\.
                    string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"Temp\";
                    if (!Directory.Exists(root)) {
                        Directory.CreateDirectory(root);
                    }
                    path = root;
                }
                StartDownloading();
            }
            catch (Exception ex) {
                this.NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void StartDownloading() {
            try {
                if (File.Exists(path + "ServicePOS_Business.exe")) File.Delete(path + "ServicePOS_Business.exe");
                if (File.Exists(path + "ServicePOS_Free.exe")) File.Delete(path + "ServicePOS_Free.exe");

                WebClient client = new WebClient();
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadFileAsync(new Uri("https://updates.example/2021/downloads/EasyServices/ServicePOS_Business.exe"), path + "ServicePOS_Business.exe");
            }
            catch (Exception ex) {
                this.NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            try {
                double bytesIn = e.BytesReceived;
                double totalBytes = e.TotalBytesToReceive;
                // For 512 of 2048 bytes this gives 25; Math.Truncate drops the fraction, so 99.9
                // shows as 99.
                double percentage = bytesIn / totalBytes * 100;
                progressBar.Value = int.Parse(Math.Truncate(percentage).ToString());
            }
            catch (Exception ex) {
                this.NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            try {
                // Error is null on a plain cancellation, hence the fallback text.
                if (e.Cancelled || e.Error != null) {
                    this.NavigationService?.Navigate(new MessagePage(e.Error?.Message ?? "The download was cancelled.", "Ok"));
                    return;
                }
                CloseConnection();
                Process.Start(path + "ServicePOS_Business.exe");
                // Ends this process with exit code 1 right after the installer starts.
                Environment.Exit(1);
            }
            catch (Exception ex) {
                this.NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void CloseConnection() {
            try {
                // Failures here are swallowed, so they never stop the installer from starting.
                using (MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.MySQLString)) {
                    if (connection.State == ConnectionState.Open) connection.Close();
                }
            }
            catch (Exception) { }
        }

    }
}
