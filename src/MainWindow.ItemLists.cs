/*
 * This partial window class runs the designer's side panels. It keeps the flashing-text and
 * image-sequence list boxes copied into string-array Tags on the designer elements, and it starts
 * or stops the preview media. It also sets or resets colors, reads the change-pages intervals,
 * copies a chosen image into a documents folder under a random name, and opens projects or
 * samples. Each handler that edits a list calls that list's TagAssign method afterwards, so the
 * Tag slots always follow the list order. The shared fields lastClickedItem, windowsLoaded and the
 * two combo activation flags decide which target a handler changes, or whether it acts at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data.SQLite;
using System.Windows.Input;
using System.Linq;

namespace DigitalSignage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies the image-sequence list into the Tag of every MediaElement under border. List
        /// item i goes into slot i+1, and slot 0 is never touched here, so each Tag must be a
        /// string array with at least list count plus one slots.
        /// </summary>
        private void lstImageSequenceVideoTagAssign()
        {
            //For change pages mode
            foreach (MediaElement mediaElement in FindVisualChildren<MediaElement>(border))
            {
                // Blanking slots 1 to 10 first removes stale entries when the list shrinks. For
                // example, if the list drops from 3 items to 2, slot 3 would otherwise keep the
                // deleted name.
                for (int i = 1; i <= 10; i++)
                {
                    ((string[])mediaElement.Tag)[i] = "";
                }
                for (int i = 0; i < lstImageSequence.Items.Count; i++)
                {
                     ((string[])mediaElement.Tag)[i + 1] = lstImageSequence.Items[i].ToString();
                }
                //delete data if empty
                if (((string[])mediaElement.Tag)[1] == "")
                {
                    // Slot 1 is empty only when the list is empty, and then the element's source
                    // is cleared as well.
                    mediaElement.Source = null;
                }

            }

        }

        private void btnVideoPreviewPlay_Click(object sender, RoutedEventArgs e)
        {

            //VideoPreview start in designer
            foreach (MediaElement mediaElement in FindVisualChildren<MediaElement>(border))
            {
                // Exceptions from Play are swallowed, so one failing element does not stop the
                // rest of the loop.
                try
                {
                    mediaElement.Play();
                }
                catch { }

            }

        }
        private void btnVideoPreviewStop_Click(object sender, RoutedEventArgs e)
        {

            //VideoPreview Stop in designer
            foreach (MediaElement mediaElement in FindVisualChildren<MediaElement>(border))
            {
                // As with Play, a failing Stop is ignored and the loop goes on to the next
                // element.
                try
                {
                    mediaElement.Stop();
                }
                catch { }

            }

        }

        private void btnFlashingAdd_Click(object sender, RoutedEventArgs e)
        {
            //Add new text to flashing list box
            if (txtFlashingAdd.Text != "" & lstFlashing.Items.Count < 10)
            {
                // The text is added only when it is non-empty and the list has fewer than 10
                // items. Ten items fit textBlock Tag slots 3 to 12.
                lstFlashing.Items.Add(txtFlashingAdd.Text);
                lstFlashingTagAssign();
            }
        }

        private void btnFlashingDelete_Click(object sender, RoutedEventArgs e)
        {
            //That error always var because have to sure that the all items is deleted
            if (lstFlashing.Items.Count == 1)
                lstFlashing.Items.Clear();
            else
                lstFlashing.Items.Remove(lstFlashing.SelectedItem);
            // The Tag is rebuilt after every delete, so the removed text no longer sits in its old
            // slot.
            lstFlashingTagAssign();
        }

        private void btnFlashingMoveUp_Click(object sender, RoutedEventArgs e)
        {
            //Move item up in listbox
            int selectedIndex = lstFlashing.SelectedIndex;

            // Index 0 cannot move up, and -1, meaning no selection, is also rejected.
            if (selectedIndex > 0)
            {
                // The item is removed and then inserted one place earlier, for example from index
                // 2 to 1. Reselecting it lets repeated clicks keep moving the same item.
                object item = lstFlashing.Items[selectedIndex];
                lstFlashing.Items.RemoveAt(selectedIndex);
                lstFlashing.Items.Insert(selectedIndex - 1, item);
                lstFlashing.SelectedIndex = selectedIndex - 1;
                lstFlashingTagAssign();
            }


        }

        private void btnFlashingMoveDown_Click(object sender, RoutedEventArgs e)
        {
            //Will be error then last selected item move down
            try
            {
                //Move item down in listbox
                int selectedIndex = lstFlashing.SelectedIndex;
                // For the last item, index plus one equals the count, so nothing moves. Any
                // exception from the list calls below is swallowed by the catch.
                if (selectedIndex + 1 < lstFlashing.Items.Count)
                {
                    object item = lstFlashing.Items[selectedIndex];
                    lstFlashing.Items.RemoveAt(selectedIndex);
                    lstFlashing.Items.Insert(selectedIndex + 1, item);
                    // Reselecting the moved item keeps it selected for further clicks.
                    lstFlashing.SelectedIndex = selectedIndex + 1;
                    lstFlashingTagAssign();
                }

            }
            catch { }
        }


        /// <summary>
        /// Layout of the textBlock Tag: slots 0 and 1 hold the interval, and slots 3 to 12 hold up
        /// to ten texts in list order. Slot 2 is not touched here.
        /// </summary>
        private void lstFlashingTagAssign()
        {
            //Assing datas to tag
            for (int i = 3; i <= 12; i++)
            {
                ((string[])textBlock.Tag)[i] = "";
            }
            // Text i is written to slot i+3 after all ten slots were blanked, so texts from a
            // longer earlier list do not remain.
            for (int i = 0; i < lstFlashing.Items.Count; i++)
            {
                ((string[])textBlock.Tag)[i + 3] = lstFlashing.Items[i].ToString();
            }
            // The designer shows the first text, or the placeholder "Sequenced" when the list is
            // empty.
            if (((string[])textBlock.Tag)[3] != "")
            {
                textBlock.Text = ((string[])textBlock.Tag)[3];
            }
            else
            {
                textBlock.Text = "Sequenced";
            }
        }

        /// <summary>
        /// The handler writes only after the mouse has moved over the combo, so selection changes
        /// that happen before that, such as during loading, leave the Tag as it is. The same value
        /// goes into both slot 0 and slot 1.
        /// </summary>
        private void cboxFlashingTextInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //If interval textbox move mouse then sender will be active or changes saved in tag
            if (cboxFlashingActivate)
            {
                ((string[])textBlock.Tag)[0] = cboxFlashingTextInterval.SelectedValue.ToString();
                ((string[])textBlock.Tag)[1] = cboxFlashingTextInterval.SelectedValue.ToString();
            }
        }

        private void cboxFlashingTextInterval_MouseMove(object sender, MouseEventArgs e)
        {
            // Nothing shown here sets the flag back to false, so once it is set, every later
            // selection is saved.
            cboxFlashingActivate = true;
        }

        /// <summary>
        /// This works like the flashing interval but writes slots 0 and 1 of the image Tag.
        /// </summary>
        private void cboxImageSequenceInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //If interval textbox move mouse then sender will be active or changes saved in tag
            if (cboxImageSequenceActivate)
            {
                ((string[])image.Tag)[0] = cboxImageSequenceInterval.SelectedValue.ToString();
                ((string[])image.Tag)[1] = cboxImageSequenceInterval.SelectedValue.ToString();
            }
        }

        private void cboxImageSequenceInterval_MouseMove(object sender, MouseEventArgs e)
        {
            cboxImageSequenceActivate = true;
        }

        /// <summary>
        /// A lastClickedItem of 3 targets the rectangle stroke and 4 targets the border background;
        /// any other value does nothing. The WinForms dialog color is rebuilt as a WPF color from
        /// its ARGB parts, and the button background mirrors the chosen color as a swatch.
        /// </summary>
        private void btnSetStroke_Click(object sender, RoutedEventArgs e)
        {
            //If  sender = Textbox border will be exchanged. Sender return lastClickedItem
            if (lastClickedItem == 3)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    rect.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetStroke.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));

                }
            }

            //If  sender = Border background will be exchanged. Sender return lastClickedItem
            if (lastClickedItem == 4)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    border.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetStroke.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
        }

        /// <summary>
        /// The defaults are a black stroke and a dark gray border background. The button swatch is
        /// reset to match.
        /// </summary>
        private void btnSetStrokeReset_Click(object sender, RoutedEventArgs e)
        {
            //If  sender = Textbox Border will be reset. Sender return lastClickedItem
            if (lastClickedItem == 3)
            {
                rect.Stroke = System.Windows.Media.Brushes.Black;
                btnSetStroke.Background = System.Windows.Media.Brushes.Black;
            }

            //If  sender = Border Background will be reset. Sender return lastClickedItem
            if (lastClickedItem == 4)
            {
                border.Background = System.Windows.Media.Brushes.DarkGray;
                btnSetStroke.Background = System.Windows.Media.Brushes.DarkGray;
            }

        }

        /// <summary>
        /// Checking the box enables the change-pages panel.
        /// </summary>
        private void chkChangePages_Checked(object sender, RoutedEventArgs e)
        {
            //Check changepages to change frame, enable change pages panel
            pnlChangePages.IsEnabled = true;
        }

        private void chkChangePages_Unchecked(object sender, RoutedEventArgs e)
        {
            //Uncheck changepages to change frame, disable change pages panel
            pnlChangePages.IsEnabled = false;
        }

        /// <summary>
        /// All five boxes are read again on every change. A value is taken only if it parses and is
        /// greater than 0; otherwise the previous interval stays. For example, "0", "-5" or "abc"
        /// leave it unchanged. The upper check also excludes exactly int.MaxValue.
        /// </summary>
        private void txtChangePagesInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            //If windows loaded change pages interval will be changes
            if (windowsLoaded)
            {
                //Textbox value must be 0 < x < int.MaxValue
                int time;
                if (int.TryParse(txtChangePagesInterval1.Text, out time))
                {
                    if (time > 0 & time < int.MaxValue)
                        changePagesInterval1 = time;
                }
                if (int.TryParse(txtChangePagesInterval2.Text, out time))
                {
                    if (time > 0 & time < int.MaxValue)
                        changePagesInterval2 = time;
                }
                if (int.TryParse(txtChangePagesInterval3.Text, out time))
                {
                    if (time > 0 & time < int.MaxValue)
                        changePagesInterval3 = time;
                }
                if (int.TryParse(txtChangePagesInterval4.Text, out time))
                {
                    if (time > 0 & time < int.MaxValue)
                        changePagesInterval4 = time;
                }
                if (int.TryParse(txtChangePagesInterval5.Text, out time))
                {
                    if (time > 0 & time < int.MaxValue)
                        changePagesInterval5 = time;
                }

            }
        }




        /// <summary>
        /// Each character is picked on its own from the shared random field. The letter set leaves
        /// out i, j, l and o.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "abcdefghkmnpqrstuvwxyz";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// The digits are 1 to 9, with no zero.
        /// </summary>
        public static string RandomNo(int length)
        {
            const string chars = "123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        private void btnSetImage_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the dialog leaves the image unchanged.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            // The new name has 14 random characters (5 letters, 5 digits, 2 letters, 2 digits)
            // plus ".png", for example "abcde12345fg67.png". Copy overwrites on a name clash.
            var resultImageDialog = openFileDialog.ShowDialog();
            if (resultImageDialog == true)
            {
                //Create same folder because of image can be opened only one time
                string pathImage = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Evvidex DSS\\Images\\"
                            + RandomString(5) + RandomNo(5) + RandomString(2) + RandomNo(2) + ".png";

                // Any failure, such as a file that does not decode or a missing target folder,
                // skips the rest and leaves the image unchanged.
                try
                {
                    //Load images, Image cache caused lock image
                    Uri source = new Uri(openFileDialog.FileName, UriKind.Absolute);
                    // Decoding the original first means a file that is not an image throws before
                    // anything is copied. OnLoad reads the whole file at EndInit, and
                    // IgnoreImageCache stops a cached bitmap with the same URI from being reused.
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmapImage.UriSource = source;
                    bitmapImage.EndInit();

                    //Copy sounce to another same folder;
                    File.Copy(openFileDialog.FileName, pathImage, true);

                    //Use samefolder image to not locking image
                    Uri sourceNew = new Uri(pathImage, UriKind.Absolute);
                    // The copy is decoded with the same options, so the displayed bitmap holds no
                    // open handle on the copied file.
                    BitmapImage bitmapImageNew = new BitmapImage();
                    bitmapImageNew.BeginInit();
                    bitmapImageNew.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImageNew.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmapImageNew.UriSource = sourceNew;
                    bitmapImageNew.EndInit();
                    // The designer shows the copy, not the file that was picked.
                    image.Source = bitmapImageNew;
                }
                catch { }
            }
        }
        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            // DirectoryCheck runs before loading; LoadFile is then given the "Projects" key.
            DirectoryCheck();
            LoadFile("Projects");
        }

        private void menuOpenSamples_Click(object sender, RoutedEventArgs e)
        {
            // This is the same sequence as opening a project, but with the "Samples" key.
            DirectoryCheck();
            LoadFile("Samples");
        }
    }
}
