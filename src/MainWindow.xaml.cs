/*
 * A WPF launcher window reads a locally stored version string, fetches a JSON version descriptor
 * over HTTP and, if the online version differs, downloads a zip and extracts it into the fhome
 * folder before recording the new version. The fields carry that metadata from the check to the
 * download-completed handler. One progress bar ties the flow together: success and error outcomes
 * set its value to 100, and its ValueChanged handler reacts by enabling the launch button and
 * hiding the mask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Web.Script.Serialization;

using ICSharpCode.SharpZipLib.Zip;


namespace FhomeLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept when version.txt is missing, empty or unreadable, and compared to the online
        /// version by exact string equality, so "1.0" and "1.00" count as different.
        /// </summary>
        string localversion = "0.0";
        /// <summary>
        /// Stays empty when the request fails or returns nothing, and empty means no download is
        /// attempted.
        /// </summary>
        string onlineversion = "";
        string updatetime = "";
        string updatecontent = "";
        string versionurl = "http://updates.example/fmodel/fhomeversion";
        string zipurl = ""; 
        string weburl = "http://www.vendor.example";
        
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (File.Exists("version.txt"))
            {
                try
                {
                    StreamReader sr = new StreamReader("version.txt");
                    // ReadLine returns null on an empty file, so the current value is kept, and
                    // Trim stops stray whitespace from breaking the later equality check.
                    localversion = (sr.ReadLine() ?? localversion).Trim();
                    sr.Close();
                }
                catch (Exception ex)
                {

                }
            }

            versionlabel.Content = localversion;           
            
            // GetResponse inside checkUpdate is synchronous, so the check runs on the UI thread
            // during Loaded.
            checkUpdate();
        }

        private void checkUpdate()
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(versionurl);
            String result = "";
            try
            {
                using (Stream stream = httpWebRequest.GetResponse().GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        result = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                }
            }
            catch (WebException)
            {
            }


            // An empty result skips parsing, leaving onlineversion empty so the else branch below
            // unlocks the launch button.
            if (result.Length > 0)
            {
                try
                {

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // A JSON object comes back as a dictionary, so a missing key or a non-string
                    // value throws and is caught below.
                    dynamic json = serializer.Deserialize<dynamic>(result);

                    onlineversion = json["version"];
                    updatetime = json["updatetime"];
                    updatecontent = json["updatecontent"];
                    zipurl = json["zipurl"];
                

                }
                catch (Exception ex)
                {
                    updateProgressBar.Value = 100.0;
                    return;
                }
            }

            versionlabel.Content = onlineversion.Length > 0 ? onlineversion : localversion;
            timelabel.Content = updatetime;
            updatetext.Text = updatecontent;


            // Local "1.2" and online "1.3" start a download, while equal versions go straight to
            // unlocking.
            if (onlineversion.Length > 0 && !onlineversion.Equals(localversion))
            {               

                WebClient wc = new WebClient();
                wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;

                updateProgressBar.Visibility = Visibility.Visible;
                try
                {
                    // The zip is saved as "fhomezip" relative to the working directory, the same
                    // name the completion handler extracts.
                    wc.DownloadFileAsync(new Uri(zipurl), "fhomezip");
                }
                catch (Exception e)
                {
                    updateProgressBar.Value = 100.0;
                }
            }
            else
            {
                updateProgressBar.Value = 100.0;
            }
        }


        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {            if (e.ProgressPercentage < 100)
            {
                // Only values below 100 are copied, so the bar reaches 100, and unlocks launching,
                // only after extraction finishes in the completion handler.
                updateProgressBar.Value = e.ProgressPercentage;
            }
        }

        void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download still unlocks launching, so whatever install already
            // exists can run.
            if (e.Error != null || e.Cancelled)
            {
                updateProgressBar.Value = 100.0;
                return;
            }

            string filepath = "fhomezip";
            string dirpath = "fhome";
            if (!System.IO.Directory.Exists(dirpath))
            {
                System.IO.Directory.CreateDirectory(dirpath);
            }

            FastZip fz = new FastZip();
            try
            {
                // Extracts into the fhome folder that launchbtn_Click starts the executable from.
                fz.ExtractZip(filepath, dirpath, "");
            }
            catch (Exception)
            {
                updateProgressBar.Value = 100.0;
                return;
            }

            // version.txt is written only after a successful extraction, so a failed update is
            // retried on the next start.
            if (onlineversion.Length > 0)
            {
                StreamWriter sw = new StreamWriter("version.txt", false);
                sw.WriteLine(onlineversion);
                sw.Close();
            }
            updateProgressBar.Value = 100.0;
            versionlabel.Content = onlineversion;
        }


        private void updateProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This exact-equality check relies on every outcome setting the value to precisely
            // 100.
            if (updateProgressBar.Value == 100)
            {
                launchbtn.IsEnabled = true;                
                imagemask.Visibility = Visibility.Hidden;
            }                
        }

        private void launchbtn_Click(object sender, RoutedEventArgs e)
        {
            // The relative path resolves against the working directory, where the zip was
            // extracted.
            Process.Start(@".\fhome\WindowsNoEditor\fhome.exe");
            this.Close();
        }

        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
 
    }
}
