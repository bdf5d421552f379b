/*
 * Plays a rotating list of media sources, turns YouTube links into embed URLs, and handles Save
 * and Save As. Each MediaElement carries its playlist in a string array in Tag: slot 0 holds the
 * current index as text, and the later slots hold absolute URIs. Both save paths work the same way
 * once they have a new file name. They copy setup\db.db from the application folder to the chosen
 * name plus ".db", store that path in connectionString and txtFileName, and then call SaveFile.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace DigitalSignage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When a clip ends, the next Tag slot is loaded, and the list wraps to slot 1 at index
        /// "10" or at the first empty slot. For example, with Tag[0]="3", a non-empty Tag[4] is
        /// played and Tag[0] becomes "4". If Tag[4] is "", Tag[0] resets to "1" and Tag[1] plays.
        /// </summary>
        private void Me_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement mediaElement = (MediaElement)sender;
            // An index of 10 wraps without reading slot 11, so the array needs slots 0 through 10.
            if (((String[])mediaElement.Tag)[0] == "10")
            {
                ((String[])mediaElement.Tag)[0] = "1";
                Uri uri = new Uri(((String[])mediaElement.Tag)[Convert.ToInt32(((String[])mediaElement.Tag)[0])], UriKind.Absolute);
                mediaElement.Source = uri;
            }
            else
            {
                if (((String[])mediaElement.Tag)[Convert.ToInt32(((String[])mediaElement.Tag)[0]) + 1] != "")
                {
                    try
                    {
                        Uri uri = new Uri(((String[])mediaElement.Tag)[Convert.ToInt32(((String[])mediaElement.Tag)[0]) + 1], UriKind.Absolute);
                        mediaElement.Source = uri;
                    }
                    catch { }

                    ((String[])mediaElement.Tag)[0] = (Convert.ToInt32(((String[])mediaElement.Tag)[0]) + 1).ToString();
                }
                else
                {
                    ((String[])mediaElement.Tag)[0] = "1";
                    Uri uri = new Uri(((String[])mediaElement.Tag)[Convert.ToInt32(((String[])mediaElement.Tag)[0])], UriKind.Absolute);
                    mediaElement.Source = uri;
                }
            }

        }


        /// <summary>
        /// Takes a watch or youtu.be link and returns a looping embed URL. The ID ends at the first
        /// ?, &amp;, / or = after its marker, or at the end of the string.
        /// </summary>
        private string YoutubeEmbedder(string v)
        {
            //Short links (youtu.be/ID) in the watch form
            string result = v.Replace("youtu.be/", "www.youtube.com/watch?v="), embedded;
            if (result.Contains("list="))
            {
                string playlistID = "";
                bool idEndFound = false;
                for (int i = result.IndexOf("list=") + 5; i < result.Length; i++)
                {
                    if (result.Substring(i, 1) == "?" || result.Substring(i, 1) == "&" || result.Substring(i, 1) == "/" || result.Substring(i, 1) == "=")
                    {
                        playlistID = result.Substring(result.IndexOf("list=") + 5, i - result.IndexOf("list=") - 5);
                        idEndFound = true;
                        break;
                    }
                }
                if (!idEndFound)
                    playlistID = result.Substring(result.IndexOf("list=") + 5, result.Length - result.IndexOf("list=") - 5);



                embedded = "http://www.youtube.com/embed?listType=playlist&list=" + playlistID + "&loop=1";
            }
            else
            {
                string videoID = "";
                bool idEndFound = false;
                for (int i = result.IndexOf("watch?v=") + 8; i < result.Length; i++)
                {
                    if (result.Substring(i, 1) == "?" || result.Substring(i, 1) == "&" || result.Substring(i, 1) == "/" || result.Substring(i, 1) == "=")
                    {
                        videoID = result.Substring(result.IndexOf("watch?v=") + 8, i - result.IndexOf("watch?v=") - 8);
                        idEndFound = true;
                        break;
                    }
                }
                if (!idEndFound)
                    videoID = result.Substring(result.IndexOf("watch?v=") + 8, result.Length - result.IndexOf("watch?v=") - 8);



                embedded = result.Replace("watch?v=", "embed/") + "?&autoplay=1&loop=1&rel=0&showinfo=0&color=white&iv_load_policy=3&playlist=" + videoID;
            }
            return embedded;
        }

        private void menuSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileWithDialog();
        }

        /// <summary>
        /// Always prompts, even when a file is already open, and moves all later saves to the new
        /// file.
        /// </summary>
        private void menuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            DirectoryCheck();

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // DirectoryCheck runs first, and the dialog then opens in the Projects folder under
            // Documents.
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Evvidex DSS\Projects";

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                if (dlg.FileName != "")
                {
                    // The template overwrites any existing file, and the extension is appended, so
                    // a name of "show" becomes "show.db".
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"setup\db.db"), dlg.FileName + ".db", true);
                    // connectionString holds the plain file path, the same text shown in
                    // txtFileName.
                    connectionString = dlg.FileName + ".db";
                    txtFileName.Text = connectionString;
                    SaveFile();
                }
            }
        }

        /// <summary>
        /// Prompts only while txtFileName is empty. Otherwise it saves again to the path already
        /// shown.
        /// </summary>
        private void SaveFileWithDialog()
        {
            if (txtFileName.Text == "")
            {
                DirectoryCheck();

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Evvidex DSS\Projects";

                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    if (dlg.FileName != "")
                    {
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"setup\db.db"), dlg.FileName + ".db", true);
                        connectionString = dlg.FileName + ".db";
                        txtFileName.Text = connectionString;
                        SaveFile();
                    }
                }
            }
            else
            {
                // Re-reads the box so that SaveFile writes to the displayed path.
                connectionString = txtFileName.Text;

                SaveFile();
            }
        }
    }
}
