/*
 * Holds the MainWindow handlers that edit the selected layout item and that run the full-screen
 * display mode. Editor buttons use lastClickedItem to pick which element they change: 0 textBlock,
 * 1 image, 2 wrapPanel, 3 rect, 4 border, 5 map. The selection outline rectangle and its corner
 * handle buttonResize are kept in step with the edited element. btnStart_Click switches to display
 * mode and starts TimerOneMiliSecond. The tick moves and fades elements on every tick and does
 * clock, file, sequence and page-change work once per second. EscapeMethod undoes that state, and
 * items store their runtime settings in string[] Tags shared by these methods.
 */
namespace DigitalSignage  
{  
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Data.SQLite;


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts at 0, so a display started during second 0 of a minute waits until the clock
        /// moves on before its first per-second update; the value also carries over from one
        /// display run to the next.
        /// </summary>
        private int lastSecond; //second of the clock that the play timer counted last

        /// <summary>
        /// Raises the selected item's Panel.ZIndex by one and shows the new value, so an item drawn
        /// under another (for example z 2 under z 3) needs two clicks to move on top. Only items 0
        /// to 3 respond; border and map are left unchanged.
        /// </summary>
        private void btnBringToFront_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                textBlock.SetValue(Panel.ZIndexProperty, ((int)textBlock.GetValue(Panel.ZIndexProperty) + 1));
                txtTextPropZIndex.Text = ((int)textBlock.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 1)
            {
                image.SetValue(Panel.ZIndexProperty, ((int)image.GetValue(Panel.ZIndexProperty) + 1));
                txtTextPropZIndex.Text = ((int)image.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 2)
            {
                wrapPanel.SetValue(Panel.ZIndexProperty, ((int)wrapPanel.GetValue(Panel.ZIndexProperty) + 1));
                txtTextPropZIndex.Text = ((int)wrapPanel.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 3)
            {
                rect.SetValue(Panel.ZIndexProperty, ((int)rect.GetValue(Panel.ZIndexProperty) + 1));
                txtTextPropZIndex.Text = ((int)rect.GetValue(Panel.ZIndexProperty)).ToString();

            }
        }

        /// <summary>
        /// Mirror of the bring-to-front handler: lowers the ZIndex by one with no lower bound, so
        /// values can go negative, and shows the result in the same z-index box.
        /// </summary>
        private void btnSendToBack_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                textBlock.SetValue(Panel.ZIndexProperty, ((int)textBlock.GetValue(Panel.ZIndexProperty) - 1));
                txtTextPropZIndex.Text = ((int)textBlock.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 1)
            {
                image.SetValue(Panel.ZIndexProperty, ((int)image.GetValue(Panel.ZIndexProperty) - 1));
                txtTextPropZIndex.Text = ((int)image.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 2)
            {
                wrapPanel.SetValue(Panel.ZIndexProperty, ((int)wrapPanel.GetValue(Panel.ZIndexProperty) - 1));
                txtTextPropZIndex.Text = ((int)wrapPanel.GetValue(Panel.ZIndexProperty)).ToString();
            }
            if (lastClickedItem == 3)
            {
                rect.SetValue(Panel.ZIndexProperty, ((int)rect.GetValue(Panel.ZIndexProperty) - 1));
                txtTextPropZIndex.Text = ((int)rect.GetValue(Panel.ZIndexProperty)).ToString();
            }
        }

        /// <summary>
        /// Moves the selected item by setting its left and top margins, with right and bottom set
        /// to 0, and copies that margin to the selection rectangle. For every item except the text
        /// block, the resize handle is also moved to the rectangle's bottom-right corner.
        /// </summary>
        private void btnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                double x, y;
                // The single & makes both TryParse calls run, and both must succeed; if either box
                // holds something like "12a", nothing moves.
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    textBlock.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(textBlock.Margin.Left, textBlock.Margin.Top, textBlock.Margin.Right, textBlock.Margin.Bottom);
                }
            }
            if (lastClickedItem == 1)
            {
                double x, y;
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    image.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(image.Margin.Left, image.Margin.Top, image.Margin.Right, image.Margin.Bottom);
                    // Places the 10-unit offset handle just inside the outline's bottom-right
                    // corner: margin 100,50 with size 200x80 puts it at 290,120.
                    buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                }
            }
            if (lastClickedItem == 2)
            {
                double x, y;
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    wrapPanel.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(wrapPanel.Margin.Left, wrapPanel.Margin.Top, wrapPanel.Margin.Right, wrapPanel.Margin.Bottom);
                    buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                }
            }
            if (lastClickedItem == 3)
            {
                double x, y;
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    rect.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(rect.Margin.Left, rect.Margin.Top, rect.Margin.Right, rect.Margin.Bottom);
                    buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                }
            }
            if (lastClickedItem == 4)
            {
                double x, y;
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    border.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(border.Margin.Left, border.Margin.Top, border.Margin.Right, border.Margin.Bottom);
                    buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                }
            }
            if (lastClickedItem == 5)
            {
                double x, y;
                if (double.TryParse(txtPropPositionX.Text, out x) & double.TryParse(txtPropPositionY.Text, out y))
                {
                    map.Margin = new Thickness(x, y, 0, 0);
                    rectangle.Margin = new Thickness(map.Margin.Left, map.Margin.Top, map.Margin.Right, map.Margin.Bottom);
                    buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                }
            }
        }

        /// <summary>
        /// Resizes the selected item and its outline to the typed width and height, then moves the
        /// handle to the new corner. The text block (item 0) is never sized here.
        /// </summary>
        private void btnSetSize_Click(object sender, RoutedEventArgs e)
        {
            double x, y;
            if (double.TryParse(txtPropSizeW.Text, out x) & double.TryParse(txtPropSizeH.Text, out y))
                if (x > 29 & x < 3000 & y > 29 & y < 3000)
                {
                    if (lastClickedItem == 1)
                    {
                        image.Width = x;
                        image.Height = y;
                        rectangle.Width = x;
                        rectangle.Height = y;
                        buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                    }
                    if (lastClickedItem == 2)
                    {
                        wrapPanel.Width = x;
                        wrapPanel.Height = y;
                        rectangle.Width = x;
                        rectangle.Height = y;
                        buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                    }
                    if (lastClickedItem == 3)
                    {
                        rect.Width = x;
                        rect.Height = y;
                        rectangle.Width = x;
                        rectangle.Height = y;
                        buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                    }
                    if (lastClickedItem == 4)
                    {
                        border.Width = x;
                        border.Height = y;
                        rectangle.Width = x;
                        rectangle.Height = y;
                        buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                    }
                    if (lastClickedItem == 5)
                    {
                        map.Width = x;
                        map.Height = y;
                        rectangle.Width = x;
                        rectangle.Height = y;
                        buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                    }
                }
        }

        /// <summary>
        /// Ignored until the mouse has passed over the combo box, so selection changes made before
        /// that do not restyle any item. Once enabled, the box shows the chosen font itself and
        /// applies it to the text block or to every TextBlock inside the wrap panel.
        /// </summary>
        private void cboxFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboxFontActivate)
            {
                cboxFont.FontFamily = new FontFamily(cboxFont.SelectedValue.ToString());
                if (lastClickedItem == 0)
                {
                    textBlock.FontFamily = new FontFamily(cboxFont.SelectedValue.ToString());
                }
                if (lastClickedItem == 2)
                {
                    foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                    {
                        tb.FontFamily = new FontFamily(cboxFont.SelectedValue.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Arms cboxFont_SelectionChanged; nothing shown here sets the flag back to false.
        /// </summary>
        private void cboxFont_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            cboxFontActivate = true;
        }

        /// <summary>
        /// Opens the shared Windows Forms colour dialog and, on OK, applies the colour to the text
        /// block or wrap-panel background or to the rectangle fill. The button's background is set
        /// to the same colour so it works as a swatch. Other item types open no dialog.
        /// </summary>
        private void btnSetBackColor_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog returns a System.Drawing colour, so its A, R, G and B bytes are
                    // copied into a WPF Color, including alpha.
                    textBlock.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetBackColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
            if (lastClickedItem == 2)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    wrapPanel.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetBackColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
            if (lastClickedItem == 3)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    rect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetBackColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
        }

        /// <summary>
        /// Text and wrap-panel backgrounds go back to transparent, but the rectangle goes back to
        /// DarkRed. The swatch button follows in each case.
        /// </summary>
        private void btnSetBackColorReset_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                textBlock.Background = Brushes.Transparent;
                btnSetBackColor.Background = Brushes.Transparent;
            }
            if (lastClickedItem == 2)
            {
                wrapPanel.Background = Brushes.Transparent;
                btnSetBackColor.Background = Brushes.Transparent;
            }
            if (lastClickedItem == 3)
            {
                rect.Fill = Brushes.DarkRed;
                btnSetBackColor.Background = Brushes.DarkRed;
            }
        }

        /// <summary>
        /// Sets the text colour on OK; for a wrap panel the colour goes onto each TextBlock it
        /// contains rather than onto the panel itself.
        /// </summary>
        private void btnSetForeColor_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    btnSetForeColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
            if (lastClickedItem == 2)
            {
                System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                    {
                        tb.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                    }
                    btnSetForeColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
            }
        }

        /// <summary>
        /// Restores black text on the text block or on every TextBlock in the wrap panel, and turns
        /// the swatch black to match.
        /// </summary>
        private void btnSetForeColorReset_Click(object sender, RoutedEventArgs e)
        {
            if (lastClickedItem == 0)
            {
                textBlock.Foreground = Brushes.Black;
                btnSetForeColor.Background = Brushes.Black;
            }
            if (lastClickedItem == 2)
            {
                foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                {
                    tb.Foreground = Brushes.Black;
                }
                btnSetForeColor.Background = Brushes.Black;
            }
        }

        /// <summary>
        /// Colours the background of the page grid whose Tag string equals activePageTag. Grids
        /// without a Tag are skipped.
        /// </summary>
        private void btnActivePageBackcolor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult result = ColorDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                {
                    if (grid.Tag != null)
                        if (grid.Tag.ToString() == activePageTag)
                            grid.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
                }
                btnActivePageBackcolor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(ColorDialog.Color.A, ColorDialog.Color.R, ColorDialog.Color.G, ColorDialog.Color.B));
            }
        }

        /// <summary>
        /// Starts a resize drag and records how far the pointer is from the handle's top-left
        /// corner, measured in pnlMain coordinates, so the handle keeps the grab point under the
        /// cursor instead of jumping to it.
        /// </summary>
        private void buttonResize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            itemResizing = true;
            draggingCorrectionX = e.GetPosition(pnlMain).X - buttonResize.Margin.Left;
            draggingCorrectionY = e.GetPosition(pnlMain).Y - buttonResize.Margin.Top;
        }

        /// <summary>
        /// Enters display mode. It resets the counters, picks the active page's change interval,
        /// and rewinds flashing texts and videos. It then starts the timer and hides the editor
        /// chrome, leaving pnlMain disabled and dimmed under the exit hint.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // ES_DISPLAY_REQUIRED with ES_CONTINUOUS keeps the screen from blanking while playing;
            // EscapeMethod clears it by passing ES_CONTINUOUS alone.
            SetThreadExecutionState(EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS);
            playing = true;
            timerRegister = 0;
            // Starting at 4 makes the first per-second tick raise it to 5, so file-fed texts are
            // read in the first second rather than after five.
            fiveSecsTick = 4;
            // activePageTag is compared as a string; a value other than "1" to "5" leaves
            // changePagesInterval at whatever it held before.
            if (activePageTag == "1")
                changePagesInterval = changePagesInterval1;
            if (activePageTag == "2")
                changePagesInterval = changePagesInterval2;
            if (activePageTag == "3")
                changePagesInterval = changePagesInterval3;
            if (activePageTag == "4")
                changePagesInterval = changePagesInterval4;
            if (activePageTag == "5")
                changePagesInterval = changePagesInterval5;
            changePageTick = 0;
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                {
                    // A flashing text starts on its first line Tag[3], and its line number Tag[2]
                    // is set to 1 for NextLine. The countdown in Tag[1] is not reset here.
                    if (tb.Uid == "flashing")
                    {
                        tb.Text = ((string[])tb.Tag)[3];
                        ((string[])tb.Tag)[2] = "1";
                    }
                }
                foreach (Border bd in FindVisualChildren<Border>(grid))
                {
                    foreach (MediaElement me in FindVisualChildren<MediaElement>(bd))
                    {
                        // Each video's Tag[1] holds an absolute file path. A bad path throws
                        // inside the try and that video is skipped silently. The hosting border's
                        // background turns transparent only when playback starts.
                        try
                        {
                            ((string[])me.Tag)[0] = "1";
                            Uri source = new Uri(((string[])me.Tag)[1], UriKind.Absolute);
                            me.Source = source;
                            me.Play();
                            bd.Background = Brushes.Transparent;
                        }
                        catch { }
                    }
                }
            }
            TimerOneMiliSecond.Start();
            pnlMessage.Visibility = Visibility.Visible;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;
            txtMessage.Text = "To exit display mode, press Escape [Esc] key";
            pnlSettings.Visibility = Visibility.Hidden;
            rectangle.Visibility = Visibility.Hidden;
            buttonResize.Visibility = Visibility.Hidden;
            menuMain.Visibility = Visibility.Collapsed;
            // After the videos are started, every Border under the page grids is hidden.
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (Border bd in FindVisualChildren<Border>(grid))
                {
                    bd.Visibility = Visibility.Hidden;
                }
            }
        }

        //Display mode: sliding texts move and changed items fade in every tick, the rest changes every second
        private void TimerOneMiliSecond_Tick(object sender, EventArgs e)
        {
            // Ticks that arrive after EscapeMethod has cleared playing do nothing.
            if (!playing)
                return;
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (WrapPanel wp in FindVisualChildren<WrapPanel>(grid))
                {
                    foreach (TextBlock tb in FindVisualChildren<TextBlock>(wp))
                    {
                        // Tag[0] is the number of units moved per tick. For example, a 100-wide
                        // text at margin -98 moving 3 gets -101; since -101 + 100 < 0, it restarts
                        // at the wrap panel's width.
                        if (tb.Uid == "sliding")
                        {
                            //Tag[0] slide speed; a text that has left the panel comes in again from its right edge
                            double left = tb.Margin.Left - Convert.ToDouble(((string[])tb.Tag)[0]);
                            if (left + tb.ActualWidth < 0)
                                left = wp.ActualWidth;
                            tb.Margin = new Thickness(left, tb.Margin.Top, tb.Margin.Right, tb.Margin.Bottom);
                        }
                    }
                }
                foreach (FrameworkElement fe in FindVisualChildren<FrameworkElement>(grid))
                {
                    // Adds 0.02 per tick, so an element set to 0 by the per-second code reaches
                    // full opacity after 50 ticks.
                    if ((fe.Uid == "flashing" || fe.Uid == "imageSequence") && fe.Opacity < 1)
                        fe.Opacity += 0.02;
                }
            }
            // Everything below runs once per change of the wall-clock second, however often the
            // timer fires. Comparing only the Second field works because consecutive ticks are
            // less than a minute apart.
            if (DateTime.Now.Second == lastSecond)
                return;
            lastSecond = DateTime.Now.Second;
            // timerRegister counts seconds since Start and drives both the message close at 5 and
            // the browser refresh every 60.
            timerRegister++;
            fiveSecsTick++;
            if (timerRegister == 5)
                MessageClose();
            // When registration is false, display mode ends once trialTime seconds have passed,
            // and the register handler is called with null arguments.
            if (!registration && timerRegister >= trialTime)
            {
                EscapeMethod();
                menuRegister_Click(null, null);
                return;
            }
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                {
                    // Every TextBlock under the page grids is read as a string[] with at least two
                    // entries. A TextBlock with a null Tag makes tag[1] throw here.
                    string[] tag = (string[])tb.Tag;
                    if (tb.Uid == "flashing")
                    {
                        string line = NextLine(tag);
                        if (line != "")
                        {
                            tb.Text = line;
                            tb.Opacity = 0;
                        }
                    }
                    // incomingInput is written back each second, so text entered with Enter stays
                    // on every inputText block.
                    if (tb.Uid == "inputText" && incomingInput != "")
                        tb.Text = incomingInput;
                    if (tag[1] == "Short")
                        tb.Text = DateTime.Now.ToShortTimeString();
                    if (tag[1] == "Long")
                        tb.Text = DateTime.Now.ToLongTimeString();
                    if (tag[1] == "Date")
                        tb.Text = DateTime.Now.ToLongDateString();
                    // For file-fed texts Tag[2] is the path, re-read every fifth second. A read
                    // failure leaves the previous text in place.
                    if (tag[1] == "True" && fiveSecsTick >= 5)
                    {
                        try
                        {
                            tb.Text = File.ReadAllText(tag[2]);
                        }
                        catch { }
                    }
                }
                // Image sequences load through NextLine. OnLoad with IgnoreImageCache reads the
                // file fully at EndInit and bypasses WPF's image cache, so a changed file on disk
                // shows its new content. The image is then faded in from 0.
                foreach (Image img in FindVisualChildren<Image>(grid))
                {
                    if (img.Uid == "imageSequence")
                    {
                        string line = NextLine((string[])img.Tag);
                        if (line != "")
                        {
                            try
                            {
                                BitmapImage bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                bitmapImage.UriSource = new Uri(line, UriKind.Absolute);
                                bitmapImage.EndInit();
                                img.Source = bitmapImage;
                                img.Opacity = 0;
                            }
                            catch { }
                        }
                    }
                }
                // Refreshes browsers whose Tag[1] is "True" at 60, 120, 180 seconds and so on.
                if (timerRegister % 60 == 0)
                {
                    foreach (WebBrowser wb in FindVisualChildren<WebBrowser>(grid))
                    {
                        if (((string[])wb.Tag)[1] == "True")
                            wb.Refresh();
                    }
                }
            }
            // Reset only after all grids are processed, so every grid sees the same fifth-second
            // value.
            if (fiveSecsTick >= 5)
                fiveSecsTick = 0;
            // changePageTick counts seconds on the current page. When it reaches that page's
            // interval, the next used page is chosen.
            if (chkChangePages.IsChecked == true)
            {
                changePageTick++;
                if (changePageTick >= changePagesInterval)
                {
                    //next used page, after the last page 1
                    Button[] pageButtons = { btnPage1, btnPage2, btnPage3, btnPage4, btnPage5 };
                    bool?[] pageUsed = { true, chkPage2.IsChecked, chkPage3.IsChecked, chkPage4.IsChecked, chkPage5.IsChecked };
                    int[] pageIntervals = { changePagesInterval1, changePagesInterval2, changePagesInterval3, changePagesInterval4, changePagesInterval5 };
                    // Tag "n" maps to array index n % 5, which is the page after it: from page 1
                    // the search starts at index 1 (page 2), and from page 5 it starts at index 0
                    // (page 1).
                    int page = Convert.ToInt32(activePageTag) % 5;
                    // Index 0 counts as always used, so the loop ends there at the latest. For
                    // example, from page 4 with page 5 unchecked, index 4 is skipped and page 1 is
                    // chosen; from page 2 with page 3 unchecked and page 4 checked, page 4 is
                    // chosen.
                    while (page != 0 && pageUsed[page] != true)
                        page = (page + 1) % 5;
                    // Switches pages by raising a Click event on the page button, so the same
                    // handler runs as for a user click. The new page's interval then applies from
                    // a zero count.
                    pageButtons[page].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    changePagesInterval = pageIntervals[page];
                    changePageTick = 0;
                }
            }
        }

        //Flashing texts and image sequences: Tag[0] interval in seconds, Tag[1] count, Tag[2] number n of the line at Tag[2 + n]
        //Counts a second down; when the count runs out gives the next line (after the last, line 1), else ""
        private static string NextLine(string[] tag)
        {
            int count = Convert.ToInt32(tag[1]) - 1;
            string line = "";
            // With interval 3 and lines A and B, where B is current and Tag[1] is 1: the count
            // falls to 0, resets to 3, and n becomes 3. Tag[5] is empty, so n goes back to 1 and
            // "A" is returned. The next two calls return "", so each line lasts three seconds. An
            // interval of 0 or less gives a new line every second.
            if (count <= 0)
            {
                count = Convert.ToInt32(tag[0]);
                int n = Convert.ToInt32(tag[2]) + 1;
                if (n > 10 || tag[2 + n] == "")
                    n = 1;
                tag[2] = n.ToString();
                line = tag[2 + n];
            }
            tag[1] = count.ToString();
            return line;
        }

        /// <summary>
        /// Escape first closes the input box if it is open and otherwise leaves display mode. Enter
        /// toggles the input box during display, Ctrl+S saves, and Delete removes the selected item
        /// while its outline is shown.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (txtInput.Visibility == Visibility.Visible)
                {
                    txtInput.Visibility = Visibility.Hidden;
                }
                else
                    EscapeMethod();
            }
            if (e.Key == Key.Return)
            {
                if (playing)
                {
                    if (txtInput.Visibility == Visibility.Hidden)
                    {
                        txtInput.Visibility = Visibility.Visible;
                        txtInput.Clear();
                        txtInput.Focus();
                    }
                    else
                    {
                        // The second Enter copies non-empty text into every inputText block and
                        // into incomingInput, which the timer keeps writing back. Empty input
                        // leaves the current text unchanged.
                        txtInput.Visibility = Visibility.Hidden;
                        foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                        {
                            foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                            {
                                if (tb.Uid == "inputText")
                                {
                                    if (txtInput.Text != "")
                                    {
                                        tb.Text = txtInput.Text;
                                        incomingInput = txtInput.Text;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Control))
            {
                SaveFileWithDialog();

            }
            if (e.Key == Key.Delete)
            {
                if (rectangle.Visibility == Visibility.Visible)
                {
                    DeleteItem();
                }
            }
        }

        /// <summary>
        /// While pnlMain is disabled, which is the case throughout display mode, this only calls
        /// MessageClose. The full reset below runs only when pnlMain is enabled.
        /// </summary>
        private void EscapeMethod()
        {
            if (!pnlMain.IsEnabled)
            {
                MessageClose();
            }
            else
            {

                // Rewinds every page: sliding texts return to left 0, flashing texts return to
                // their first line at full opacity, and image sequences are made fully visible
                // again.
                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                {
                    foreach (WrapPanel wp in FindVisualChildren<WrapPanel>(grid))
                    {
                        foreach (TextBlock tb in FindVisualChildren<TextBlock>(wp))
                        {
                            tb.Margin = new Thickness(0, tb.Margin.Top, tb.Margin.Right, tb.Margin.Bottom);
                        }
                    }
                    foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                    {
                        if (tb.Uid == "flashing")
                        {
                            tb.Text = ((string[])tb.Tag)[3];
                            tb.Opacity = 1;
                        }
                    }
                    foreach (Image img in FindVisualChildren<Image>(grid))
                    {
                        if (img.Uid == "imageSequence")
                        {
                            img.Opacity = 1;
                        }
                    }
                    // Each WebBrowser in the grid gets a 20-unit margin on all sides; the outer
                    // Border loop only repeats that assignment.
                    foreach (Border bd in FindVisualChildren<Border>(grid))
                    {
                        foreach (WebBrowser wb in FindVisualChildren<WebBrowser>(grid))
                        {
                            wb.Margin = new Thickness(20, 20, 20, 20);
                        }
                    }
                    // Videos reload from Tag[1] and stop, with Tag[0] set back to "1". Their
                    // borders turn dark grey as in the editor, and a failing path is skipped.
                    foreach (Border bd in FindVisualChildren<Border>(grid))
                    {
                        foreach (MediaElement me in FindVisualChildren<MediaElement>(bd))
                        {
                            try
                            {
                                bd.Background = Brushes.DarkGray;
                                ((string[])me.Tag)[0] = "1";
                                Uri source = new Uri(((string[])me.Tag)[1], UriKind.Absolute);
                                me.Source = source;
                                me.Stop();
                            }
                            catch { }
                        }
                    }
                }
                // Returns to page 1 only if display was running. The page background swatch is
                // then synced to page 1's background.
                if (playing)
                {
                    txtActivePage.Text = "Page 1";
                    pnlPage1.Visibility = Visibility.Visible;
                    pnlPage2.Visibility = Visibility.Hidden;
                    pnlPage3.Visibility = Visibility.Hidden;
                    pnlPage4.Visibility = Visibility.Hidden;
                    pnlPage5.Visibility = Visibility.Hidden;
                    activePageTag = "1";
                    btnActivePageBackcolor.Background = pnlPage1.Background;
                }
                pnlSettings.Visibility = Visibility.Visible;
                playing = false;
                // Passing ES_CONTINUOUS alone drops the display-required flag set in
                // btnStart_Click, so the screen may sleep again.
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
                TimerOneMiliSecond.Stop();
                pnlMessage.Visibility = Visibility.Hidden;
                pnlMessageInputText.Visibility = Visibility.Hidden;
                pnlMain.IsEnabled = true;
                pnlMain.Opacity = 1;
                CollapseAllPropPanels();
                menuMain.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds one entry to the sequence list, limited to 10 entries because the Tag holds only
        /// ten lines. A video path is tried on the border's media element before it is listed, and
        /// an image is copied into a local folder whose copied path is listed. In both cases the
        /// Tag is then rebuilt from the list.
        /// </summary>
        private void btnImageSequenceAdd_Click(object sender, RoutedEventArgs e)
        {

            if (lstImageSequence.Items.Count < 10)
            {
                if (lastClickedItem == 4)
                {
                    foreach (MediaElement me in FindVisualChildren<MediaElement>(border))
                    {
                        Microsoft.Win32.OpenFileDialog openFileDialogVideo = new Microsoft.Win32.OpenFileDialog();
                        if (openFileDialogVideo.ShowDialog() == true)
                        {
                            try
                            {
                                Uri source = new Uri(openFileDialogVideo.FileName, UriKind.Absolute);
                                me.Source = source;
                                // Play followed by Stop loads the chosen file into the element.
                                // The path is listed only if none of these steps throws.
                                me.Play();
                                me.Stop();
                                lstImageSequence.Items.Add(openFileDialogVideo.FileName);
                                lstImageSequenceVideoTagAssign();
                            }
                            catch { }
                        }
                    }
                }
                else if (lastClickedItem == 1)
                {
                    Microsoft.Win32.OpenFileDialog openFileDialogImage = new Microsoft.Win32.OpenFileDialog();
                    if (openFileDialogImage.ShowDialog() == true)
                    {
                        // The destination is an Images folder under the user's Documents
                        // directory. The name is built from RandomString and RandomNo parts and
                        // always ends in .png, whatever the source format.
                        string pathImage = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Evvidex DSS\Images\" + RandomString(5) + RandomNo(5) + RandomString(2) + RandomNo(2) + ".png";

                        try
                        {
                            Uri source = new Uri(openFileDialogImage.FileName, UriKind.Absolute);
                            // The original file is decoded before File.Copy, so a file that fails
                            // to load as an image throws into the catch before anything is copied
                            // or listed. The copy overwrites any file of the same name.
                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            bitmapImage.UriSource = source;
                            bitmapImage.EndInit();
                            File.Copy(openFileDialogImage.FileName, pathImage, true);
                            Uri sourceNew = new Uri(pathImage, UriKind.Absolute);
                            BitmapImage bitmapImageNew = new BitmapImage();
                            bitmapImageNew.BeginInit();
                            bitmapImageNew.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImageNew.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            bitmapImageNew.UriSource = sourceNew;
                            bitmapImageNew.EndInit();
                            image.Source = bitmapImageNew;
                            lstImageSequence.Items.Add(pathImage);
                            lstImageSequenceTagAssign();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Previews the selected entry on the image or on the border's media element. After the
        /// list is cleared, SelectedValue is null and the resulting exception is swallowed.
        /// </summary>
        private void lstImageSequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lastClickedItem == 1)
            {
                try
                {
                    Uri source = new Uri(lstImageSequence.SelectedValue.ToString(), UriKind.Absolute);
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmapImage.UriSource = source;
                    bitmapImage.EndInit();
                    image.Source = bitmapImage;
                }
                catch { }
            }
            else if (lastClickedItem == 4)
            {
                foreach (MediaElement me in FindVisualChildren<MediaElement>(border))
                {
                    try
                    {
                        Uri source = new Uri(lstImageSequence.SelectedValue.ToString(), UriKind.Absolute);
                        me.Source = source;
                    }
                    catch { }
                }
            }
        }

        private void btnImageSequenceDelete_Click(object sender, RoutedEventArgs e)
        {
            // Removing the last remaining entry clears the list outright. The matching Tag is
            // rebuilt afterwards, so playback follows the list.
            if (lstImageSequence.Items.Count == 1)
                lstImageSequence.Items.Clear();
            else
                lstImageSequence.Items.Remove(lstImageSequence.SelectedItem);
            if (lastClickedItem == 1)
                lstImageSequenceTagAssign();
            else if (lastClickedItem == 4)
                lstImageSequenceVideoTagAssign();
        }

        /// <summary>
        /// Swaps the selected entry with the one above it and keeps it selected. List order is play
        /// order, so the Tag is rebuilt. The index &gt; 0 check also covers the case of no
        /// selection (-1).
        /// </summary>
        private void btnImageSequenceMoveUp_Click(object sender, RoutedEventArgs e)
        {
            int index = lstImageSequence.SelectedIndex;
            if (index > 0)
            {
                object item = lstImageSequence.Items[index];
                lstImageSequence.Items.RemoveAt(index);
                lstImageSequence.Items.Insert(index - 1, item);
                lstImageSequence.SelectedIndex = index - 1;
                if (lastClickedItem == 1)
                    lstImageSequenceTagAssign();
                else if (lastClickedItem == 4)
                    lstImageSequenceVideoTagAssign();
            }
        }

        private void btnImageSequenceMoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection the index is -1, which passes the bounds check. Items[-1] then
                // throws, and the catch leaves the list unchanged.
                int index = lstImageSequence.SelectedIndex;
                if (index + 1 < lstImageSequence.Items.Count)
                {
                    object item = lstImageSequence.Items[index];
                    lstImageSequence.Items.RemoveAt(index);
                    lstImageSequence.Items.Insert(index + 1, item);
                    lstImageSequence.SelectedIndex = index + 1;
                    if (lastClickedItem == 1)
                        lstImageSequenceTagAssign();
                    else if (lastClickedItem == 4)
                        lstImageSequenceVideoTagAssign();
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the list into image.Tag[3..12] in list order, after blanking all ten slots so
        /// entries that were removed do not linger. The image Tag must have at least 13 entries.
        /// </summary>
        private void lstImageSequenceTagAssign()
        {
            for (int i = 3; i <= 12; i++)
            {
                ((string[])image.Tag)[i] = "";
            }
            for (int i = 0; i < lstImageSequence.Items.Count; i++)
            {
                ((string[])image.Tag)[i + 3] = lstImageSequence.Items[i].ToString();
            }

            // An empty list leaves no first line, so the image falls back to the default picture
            // at a relative resource path instead of keeping the last preview.
            if (((string[])image.Tag)[3] == "")
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(@"Images/evvidex_full.png", UriKind.Relative);
                bitmapImage.EndInit();
                image.Source = bitmapImage;
            }
        }
    }
}
