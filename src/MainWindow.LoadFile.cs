/*
 * Opens a signage layout stored as an SQLite file and rebuilds it on the window's page grids. The
 * user picks a file, and the existing layout is cleared. Settings and page rows are read first and
 * restore the ID counter, page backgrounds, enabled pages and page-change intervals. Each item
 * type is then read from the Prop table, with extra per-item lines from the Lines table where the
 * type needs them, built as a WPF element and added to the Grid whose Name matches the row's
 * Parent. Each element's Uid records its item type, and its Tag holds a string array whose layout
 * depends on that type. Any exception resets the window through PrepareNew.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Drawing.Printing;
using System.Globalization;
using System.IO.Ports;
using System.Media;
using System.Net.Http;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Net.Mail;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Clipboard = System.Windows.Clipboard;
using DragEventArgs = System.Windows.DragEventArgs;
using DataObject = System.Windows.DataObject;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using FlowDirection = System.Windows.FlowDirection;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Timer = System.Windows.Forms.Timer;
using WebBrowser = System.Windows.Controls.WebBrowser;

namespace DigitalSignage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows an open dialog that starts in a subfolder of the user's Documents folder and loads
        /// the chosen layout. The layout replaces whatever is on the pages. connectionString and
        /// txtFileName are updated only after every section loads without throwing. The item-type
        /// queries run one after another on the same command object.
        /// </summary>
        private void LoadFile(string initialPath)
        {
            var fileDialog = new OpenFileDialog();
            // Builds the start folder as the Personal special folder, then a fixed application
            // subfolder, then initialPath. For example, initialPath "Layouts" opens that subfolder
            // inside the application folder under Documents.
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex DSS\\" + initialPath;
            // ShowDialog on the Win32 dialog returns a nullable bool, so the comparison with true
            // treats both Cancel (false) and null as "do nothing". When the dialog is cancelled,
            // the current layout and file name are left untouched.
            if (fileDialog.ShowDialog() == true)
            {
                // PrepareNew runs before anything is read from the file, so the file's values are
                // applied on top of a fresh state rather than merged with the previous layout.
                PrepareNew();

                if (fileDialog.FileName != "")
                {
                    // Empties every Grid that FindVisualChildren yields under pnlPages. The item
                    // loops below add elements back to those same grids by name, so items from the
                    // previous layout do not stay beside the loaded ones.
                    foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                        grid.Children.Clear();

                    CollapseAllPropPanels();

                    // Any exception inside this block lands in the catch below, which resets the
                    // window. This covers a missing table or column, an empty Settings table, a
                    // bad colour string, an unparsable number, a relative image path or too many
                    // Lines rows.
                    try
                    {
                        // The file name is inserted directly as the SQLite data source. The using
                        // block closes the connection after the last item type is read, including
                        // when an exception leaves the block.
                        using (var connection = new SQLiteConnection("data source=" + fileDialog.FileName))
                        {
                            // One command object serves every query in this method. Its
                            // CommandText, and for Lines queries its parameters, are replaced
                            // before each adapter is created from it.
                            var command = new SQLiteCommand(connection);
                            connection.Open();

                            command.CommandType = CommandType.Text;
                            command.CommandText = "SELECT * FROM [Settings]";

                            SQLiteDataAdapter settingsAdapter = new SQLiteDataAdapter(command);
                            DataTable settingsData = new DataTable("Settings");
                            settingsAdapter.Fill(settingsData);

                            // Only the first Settings row is read, and its Value column restores
                            // lastItemID. An empty Settings table makes Rows[0] throw, which
                            // triggers the reset in the catch.
                            lastItemID = Convert.ToInt32(settingsData.Rows[0]["Value"].ToString());

                            command.CommandText = "SELECT * FROM [Pages] WHERE Item='Page'";

                            SQLiteDataAdapter pagesAdapter = new SQLiteDataAdapter(command);
                            DataTable pagesData = new DataTable("Pages");
                            pagesAdapter.Fill(pagesData);

                            // Every Page row is applied to the same controls, so with several rows
                            // the last row's values win. With no Page rows, backgrounds,
                            // checkboxes and intervals stay as PrepareNew left them.
                            for (int i = 0; i < pagesData.Rows.Count; i++)
                            {
                                // BrushConverter parses colour strings such as "#FF336699" into a
                                // SolidColorBrush. A string it cannot parse throws and aborts the
                                // whole load. B1 is applied twice, to the first page and to the
                                // active-page colour button, so the two start out matching.
                                pnlPage1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B1"].ToString());
                                btnActivePageBackcolor.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B1"].ToString());
                                pnlPage2.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B2"].ToString());
                                pnlPage3.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B3"].ToString());
                                pnlPage4.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B4"].ToString());
                                pnlPage5.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pagesData.Rows[i]["B5"].ToString());

                                // The flags are stored as text and compared with "True", which is
                                // the form a bool gives from ToString. These lines only ever check
                                // a box. A stored "False" leaves the box in whatever state
                                // PrepareNew gave it.
                                if (pagesData.Rows[i]["Page2"].ToString() == "True") chkPage2.IsChecked = true;
                                if (pagesData.Rows[i]["Page3"].ToString() == "True") chkPage3.IsChecked = true;
                                if (pagesData.Rows[i]["Page4"].ToString() == "True") chkPage4.IsChecked = true;
                                if (pagesData.Rows[i]["Page5"].ToString() == "True") chkPage5.IsChecked = true;
                                if (pagesData.Rows[i]["Timer"].ToString() == "True") chkChangePages.IsChecked = true;

                                // Each ShowN value is kept twice: once as an int in the
                                // changePagesInterval field and once as the raw text in its
                                // textbox. For example, Show1 "15" sets changePagesInterval1 to 15
                                // and the textbox to "15". Non-numeric text throws before the
                                // textbox is set.
                                changePagesInterval1 = Convert.ToInt32(pagesData.Rows[i]["Show1"].ToString());
                                txtChangePagesInterval1.Text = pagesData.Rows[i]["Show1"].ToString();
                                changePagesInterval2 = Convert.ToInt32(pagesData.Rows[i]["Show2"].ToString());
                                txtChangePagesInterval2.Text = pagesData.Rows[i]["Show2"].ToString();
                                changePagesInterval3 = Convert.ToInt32(pagesData.Rows[i]["Show3"].ToString());
                                txtChangePagesInterval3.Text = pagesData.Rows[i]["Show3"].ToString();
                                changePagesInterval4 = Convert.ToInt32(pagesData.Rows[i]["Show4"].ToString());
                                txtChangePagesInterval4.Text = pagesData.Rows[i]["Show4"].ToString();
                                changePagesInterval5 = Convert.ToInt32(pagesData.Rows[i]["Show5"].ToString());
                                txtChangePagesInterval5.Text = pagesData.Rows[i]["Show5"].ToString();
                            }

                            // Plain text and input-text items share one column layout and are
                            // built by the same loop. They differ only in Uid and in the
                            // inputTextFull flag.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='text' OR ItemType='inputText'";

                            SQLiteDataAdapter textAdapter = new SQLiteDataAdapter(command);
                            DataTable textData = new DataTable("Prop");
                            textAdapter.Fill(textData);

                            for (int i = 0; i < textData.Rows.Count; i++)
                            {
                                TextBlock drawTextItem = new TextBlock();

                                // The new element is added to each Grid whose Name equals the
                                // row's Parent. If no grid matches, the element is built but never
                                // shown. If two grids matched, WPF would refuse to add the same
                                // element a second time and throw.
                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == textData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawTextItem);

                                drawTextItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(textData.Rows[i]["Backcolor"].ToString());
                                drawTextItem.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(textData.Rows[i]["Forecolor"].ToString());
                                drawTextItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawTextItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawTextItem.Margin = new Thickness(Convert.ToDouble(textData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(textData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawTextItem.Text = textData.Rows[i]["Text"].ToString();
                                drawTextItem.FontFamily = new FontFamily(textData.Rows[i]["FontFamily"].ToString());
                                drawTextItem.FontSize = Convert.ToDouble(textData.Rows[i]["FontSize"].ToString());
                                drawTextItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(textData.Rows[i]["ZIndex"].ToString()));
                                // The stored item key becomes the element's Name. Later Lines
                                // lookups and parent matching rely on these names. WPF throws if
                                // the text is not a valid element name.
                                drawTextItem.Name = textData.Rows[i]["Item"].ToString();
                                // Text items use a three-slot Tag. Slot 0 is left null, slot 1
                                // holds BindText and slot 2 holds BindFile.
                                drawTextItem.Tag = new string[3];
                                ((string[])drawTextItem.Tag)[1] = textData.Rows[i]["BindText"].ToString();
                                ((string[])drawTextItem.Tag)[2] = textData.Rows[i]["BindFile"].ToString();
                                // Every loaded item type gets the same item_MouseDown and
                                // item_MouseUp handlers. Those handlers can tell item types apart
                                // through the Uid set on each element.
                                drawTextItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawTextItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);

                                if (textData.Rows[i]["ItemType"].ToString() == "text")
                                {
                                    drawTextItem.Uid = "text";
                                }
                                else if (textData.Rows[i]["ItemType"].ToString() == "inputText")
                                {
                                    drawTextItem.Uid = "inputText";
                                    // inputTextFull is only ever set to true here. It becomes true
                                    // as soon as any inputText row is loaded and is never cleared
                                    // in this method.
                                    inputTextFull = true;
                                }
                            }

                            // Flashing items are text blocks whose displayed text cycles through
                            // up to ten lines read from the Lines table.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='flashing'";

                            SQLiteDataAdapter flashingAdapter = new SQLiteDataAdapter(command);
                            DataTable flashingData = new DataTable("Prop");
                            flashingAdapter.Fill(flashingData);

                            for (int i = 0; i < flashingData.Rows.Count; i++)
                            {
                                TextBlock drawTextItem = new TextBlock();

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == flashingData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawTextItem);

                                drawTextItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(flashingData.Rows[i]["Backcolor"].ToString());
                                drawTextItem.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(flashingData.Rows[i]["Forecolor"].ToString());
                                drawTextItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawTextItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawTextItem.Margin = new Thickness(Convert.ToDouble(flashingData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(flashingData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawTextItem.FontFamily = new FontFamily(flashingData.Rows[i]["FontFamily"].ToString());
                                drawTextItem.FontSize = Convert.ToDouble(flashingData.Rows[i]["FontSize"].ToString());
                                drawTextItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(flashingData.Rows[i]["ZIndex"].ToString()));
                                drawTextItem.Name = flashingData.Rows[i]["Item"].ToString();
                                drawTextItem.Uid = "flashing";
                                drawTextItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawTextItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                                // Flashing items use a thirteen-slot Tag. Slots 0 and 1 both start
                                // with the row's Timer value, slot 2 starts at "1", and slots 3 to
                                // 12 hold the lines.
                                drawTextItem.Tag = new string[13];
                                ((string[])drawTextItem.Tag)[0] = flashingData.Rows[i]["Timer"].ToString();
                                ((string[])drawTextItem.Tag)[1] = flashingData.Rows[i]["Timer"].ToString();
                                ((string[])drawTextItem.Tag)[2] = "1";
                                // Pre-filling slots 3 to 12 with "" means unused line slots
                                // compare as empty rather than null. For example, an item with
                                // three lines has slots 6 to 12 equal to "".
                                for (int j = 3; j <= 12; j++)
                                {
                                    ((string[])drawTextItem.Tag)[j] = "";
                                }

                                // The item name is passed as a parameter rather than pasted into
                                // the SQL. Clearing the parameters first drops the @item value
                                // left by the previous item's lookup.
                                command.CommandText = "SELECT * FROM [Lines] WHERE Item=@item";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@item", drawTextItem.Name);

                                SQLiteDataAdapter linesAdapter = new SQLiteDataAdapter(command);
                                DataTable linesData = new DataTable("Lines");
                                linesAdapter.Fill(linesData);

                                // Lines are copied in the order the query returns them, starting
                                // at slot 3. A twelfth row would need slot 14, which does not
                                // exist in the 13-slot array. That throws, and the catch resets
                                // the whole load, so an item can hold at most 10 lines.
                                for (int j = 0; j < linesData.Rows.Count; j++)
                                {
                                    ((string[])drawTextItem.Tag)[j + 3] = linesData.Rows[j]["Line"].ToString();
                                }

                                // The first line becomes the visible text. An item with no Lines
                                // rows shows "" because of the pre-fill above.
                                drawTextItem.Text = ((string[])drawTextItem.Tag)[3];
                            }

                            // Sliding and multi-line text items share one structure: a clipping
                            // WrapPanel that holds a single TextBlock.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='sliding' OR ItemType='multiLineText'";

                            SQLiteDataAdapter slidingAdapter = new SQLiteDataAdapter(command);
                            DataTable slidingData = new DataTable("Prop");
                            slidingAdapter.Fill(slidingData);

                            for (int i = 0; i < slidingData.Rows.Count; i++)
                            {
                                // The WrapPanel is the positioned, selectable item. It carries the
                                // Name, size, margin, z-order, background and mouse handlers.
                                // Text, font, foreground, Uid and Tag go on the inner TextBlock,
                                // so code that looks up an item by name gets the panel, not the
                                // text.
                                WrapPanel drawSlidingMarqueeItem = new WrapPanel();

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == slidingData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawSlidingMarqueeItem);

                                TextBlock drawSlidingTextItem = new TextBlock();
                                drawSlidingMarqueeItem.Children.Add(drawSlidingTextItem);
                                drawSlidingMarqueeItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(slidingData.Rows[i]["Backcolor"].ToString());
                                drawSlidingTextItem.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(slidingData.Rows[i]["Forecolor"].ToString());
                                drawSlidingMarqueeItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawSlidingMarqueeItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawSlidingMarqueeItem.Margin = new Thickness(Convert.ToDouble(slidingData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(slidingData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawSlidingMarqueeItem.Width = Convert.ToDouble(slidingData.Rows[i]["SizeW"].ToString());
                                drawSlidingMarqueeItem.Height = Convert.ToDouble(slidingData.Rows[i]["SizeH"].ToString());
                                // The panel has a fixed Width and Height and clips its content.
                                // Text that extends past those bounds is cut off rather than
                                // enlarging the panel.
                                drawSlidingMarqueeItem.ClipToBounds = true;
                                drawSlidingTextItem.Text = slidingData.Rows[i]["Text"].ToString();
                                drawSlidingTextItem.FontFamily = new FontFamily(slidingData.Rows[i]["FontFamily"].ToString());
                                drawSlidingTextItem.FontSize = Convert.ToDouble(slidingData.Rows[i]["FontSize"].ToString());
                                drawSlidingMarqueeItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(slidingData.Rows[i]["ZIndex"].ToString()));
                                drawSlidingMarqueeItem.Name = slidingData.Rows[i]["Item"].ToString();
                                // Sliding and multi-line items use a six-slot Tag. Slot 0 is
                                // Speed, slots 1 and 2 are BindText and BindFile, and slots 3 to 5
                                // hold Italic, Underline and Alignment. Slots 3 to 5 stay "" for
                                // sliding items.
                                drawSlidingTextItem.Tag = new string[6];
                                ((string[])drawSlidingTextItem.Tag)[0] = slidingData.Rows[i]["Speed"].ToString();
                                ((string[])drawSlidingTextItem.Tag)[1] = slidingData.Rows[i]["BindText"].ToString();
                                ((string[])drawSlidingTextItem.Tag)[2] = slidingData.Rows[i]["BindFile"].ToString();
                                ((string[])drawSlidingTextItem.Tag)[3] = "";
                                ((string[])drawSlidingTextItem.Tag)[4] = "";
                                ((string[])drawSlidingTextItem.Tag)[5] = "";

                                if (slidingData.Rows[i]["ItemType"].ToString() == "sliding")
                                {
                                    drawSlidingTextItem.Uid = "sliding";
                                }
                                else if (slidingData.Rows[i]["ItemType"].ToString() == "multiLineText")
                                {
                                    drawSlidingTextItem.Uid = "multiLineText";
                                    // Only multi-line text wraps. Sliding text keeps its default
                                    // no-wrap setting.
                                    drawSlidingTextItem.TextWrapping = TextWrapping.Wrap;
                                    ((string[])drawSlidingTextItem.Tag)[3] = slidingData.Rows[i]["Italic"].ToString();
                                    ((string[])drawSlidingTextItem.Tag)[4] = slidingData.Rows[i]["Underline"].ToString();
                                    ((string[])drawSlidingTextItem.Tag)[5] = slidingData.Rows[i]["Alignment"].ToString();

                                    // Italic and Underline are applied only when the stored text
                                    // is exactly "True".
                                    if (((string[])drawSlidingTextItem.Tag)[3] == "True")
                                        drawSlidingTextItem.FontStyle = FontStyles.Italic;

                                    if (((string[])drawSlidingTextItem.Tag)[4] == "True")
                                        drawSlidingTextItem.TextDecorations = TextDecorations.Underline;

                                    // Alignment code "1" gives Justify and "2" gives Right. Any
                                    // other value, such as "0" or "", leaves the TextBlock's
                                    // default left alignment.
                                    if (((string[])drawSlidingTextItem.Tag)[5] == "1")
                                        drawSlidingTextItem.TextAlignment = TextAlignment.Justify;

                                    if (((string[])drawSlidingTextItem.Tag)[5] == "2")
                                        drawSlidingTextItem.TextAlignment = TextAlignment.Right;
                                }

                                // The handlers are attached to the WrapPanel, so a click on the
                                // inner text reaches them by bubbling up to the panel.
                                drawSlidingMarqueeItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawSlidingMarqueeItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                            }

                            // Still images load from an absolute path stored in ImagePath. Unlike
                            // the text items, the element is fully configured before it is added
                            // to its grid.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='image'";

                            SQLiteDataAdapter imageAdapter = new SQLiteDataAdapter(command);
                            DataTable imageData = new DataTable("Prop");
                            imageAdapter.Fill(imageData);

                            for (int i = 0; i < imageData.Rows.Count; i++)
                            {
                                Image drawImageItem = new Image();
                                drawImageItem.Name = imageData.Rows[i]["Item"].ToString();
                                drawImageItem.Uid = "image";
                                drawImageItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawImageItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawImageItem.Width = Convert.ToDouble(imageData.Rows[i]["SizeW"].ToString());
                                drawImageItem.Height = Convert.ToDouble(imageData.Rows[i]["SizeH"].ToString());
                                drawImageItem.Margin = new Thickness(Convert.ToDouble(imageData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(imageData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawImageItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(imageData.Rows[i]["ZIndex"].ToString()));
                                drawImageItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawImageItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                                // UriKind.Absolute makes a relative or empty ImagePath throw
                                // UriFormatException, and that aborts the whole load.
                                var uri = new Uri(imageData.Rows[i]["ImagePath"].ToString(), UriKind.Absolute);
                                var source = new BitmapImage();
                                source.BeginInit();
                                // OnLoad reads the whole image when EndInit runs, so the file is
                                // not held open afterwards. IgnoreImageCache makes WPF read the
                                // file again even if the same path was decoded earlier, so a
                                // replaced file shows its current content.
                                source.CacheOption = BitmapCacheOption.OnLoad;
                                source.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                source.UriSource = uri;
                                source.EndInit();
                                drawImageItem.Source = source;

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == imageData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawImageItem);
                            }

                            // Image sequences reuse the flashing item's thirteen-slot Tag layout.
                            // Slots 0 and 1 hold Timer, slot 2 holds "1", and slots 3 to 12 hold
                            // image paths from the Lines table.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='imageSequence'";

                            SQLiteDataAdapter imageSequenceAdapter = new SQLiteDataAdapter(command);
                            DataTable imageSequenceData = new DataTable("Prop");
                            imageSequenceAdapter.Fill(imageSequenceData);

                            for (int i = 0; i < imageSequenceData.Rows.Count; i++)
                            {
                                Image drawImageSequenceItem = new Image();
                                drawImageSequenceItem.Name = imageSequenceData.Rows[i]["Item"].ToString();
                                drawImageSequenceItem.Uid = "imageSequence";
                                drawImageSequenceItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawImageSequenceItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawImageSequenceItem.Width = Convert.ToDouble(imageSequenceData.Rows[i]["SizeW"].ToString());
                                drawImageSequenceItem.Height = Convert.ToDouble(imageSequenceData.Rows[i]["SizeH"].ToString());
                                drawImageSequenceItem.Margin = new Thickness(Convert.ToDouble(imageSequenceData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(imageSequenceData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawImageSequenceItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(imageSequenceData.Rows[i]["ZIndex"].ToString()));
                                drawImageSequenceItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawImageSequenceItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                                drawImageSequenceItem.Tag = new string[13];
                                ((string[])drawImageSequenceItem.Tag)[0] = imageSequenceData.Rows[i]["Timer"].ToString();
                                ((string[])drawImageSequenceItem.Tag)[1] = imageSequenceData.Rows[i]["Timer"].ToString();
                                ((string[])drawImageSequenceItem.Tag)[2] = "1";

                                for (int j = 3; j <= 12; j++)
                                {
                                    ((string[])drawImageSequenceItem.Tag)[j] = "";
                                }

                                // The parameters are cleared before each lookup, as for flashing
                                // items. More than ten Lines rows overflow the Tag array and reset
                                // the load.
                                command.CommandText = "SELECT * FROM [Lines] WHERE Item=@item";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@item", drawImageSequenceItem.Name);

                                SQLiteDataAdapter linesAdapter = new SQLiteDataAdapter(command);
                                DataTable linesData = new DataTable("Lines");
                                linesAdapter.Fill(linesData);

                                for (int j = 0; j < linesData.Rows.Count; j++)
                                {
                                    ((string[])drawImageSequenceItem.Tag)[j + 3] = linesData.Rows[j]["Line"].ToString();
                                }

                                // Slot 3 holds the first image path. It is "" when the item has no
                                // Lines rows, and in that case a placeholder image is shown.
                                if (((string[])drawImageSequenceItem.Tag)[3] == "")
                                {
                                    var bitmap = new BitmapImage();
                                    bitmap.BeginInit();
                                    // The relative URI resolves against the application's own
                                    // resources rather than the layout file's folder.
                                    bitmap.UriSource = new Uri("Images/evvidex_full.png", UriKind.Relative);
                                    bitmap.EndInit();
                                    drawImageSequenceItem.Source = bitmap;
                                }
                                else
                                {
                                    // The first sequence image is loaded with the same
                                    // absolute-path, load-now and bypass-cache options as still
                                    // images.
                                    var uri = new Uri(((string[])drawImageSequenceItem.Tag)[3], UriKind.Absolute);
                                    var source = new BitmapImage();
                                    source.BeginInit();
                                    source.CacheOption = BitmapCacheOption.OnLoad;
                                    source.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                    source.UriSource = uri;
                                    source.EndInit();
                                    drawImageSequenceItem.Source = source;
                                }

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == imageSequenceData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawImageSequenceItem);
                            }

                            // Rectangles map Backcolor to Fill and Forecolor to Stroke. They have
                            // no Tag.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='rectangle'";

                            SQLiteDataAdapter rectangleAdapter = new SQLiteDataAdapter(command);
                            DataTable rectangleData = new DataTable("Prop");
                            rectangleAdapter.Fill(rectangleData);

                            for (int i = 0; i < rectangleData.Rows.Count; i++)
                            {
                                Rectangle drawRectangleItem = new Rectangle();
                                drawRectangleItem.Name = rectangleData.Rows[i]["Item"].ToString();
                                drawRectangleItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawRectangleItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawRectangleItem.Width = Convert.ToDouble(rectangleData.Rows[i]["SizeW"].ToString());
                                drawRectangleItem.Height = Convert.ToDouble(rectangleData.Rows[i]["SizeH"].ToString());
                                drawRectangleItem.Margin = new Thickness(Convert.ToDouble(rectangleData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(rectangleData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawRectangleItem.SetValue(Panel.ZIndexProperty, Convert.ToInt32(rectangleData.Rows[i]["ZIndex"].ToString()));
                                drawRectangleItem.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom(rectangleData.Rows[i]["Backcolor"].ToString());
                                drawRectangleItem.Stroke = (SolidColorBrush)new BrushConverter().ConvertFrom(rectangleData.Rows[i]["Forecolor"].ToString());
                                drawRectangleItem.Uid = "rectangle";
                                drawRectangleItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawRectangleItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == rectangleData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawRectangleItem);
                            }

                            // Web pages and YouTube items both become a Border that hosts a
                            // WebBrowser. They differ in Uid and in how the address is prepared.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='webPage' OR ItemType='youtube'";

                            SQLiteDataAdapter webAdapter = new SQLiteDataAdapter(command);
                            DataTable webData = new DataTable("Prop");
                            webAdapter.Fill(webData);

                            for (int i = 0; i < webData.Rows.Count; i++)
                            {
                                Border drawWebItem = new Border();
                                drawWebItem.Name = webData.Rows[i]["Item"].ToString();
                                drawWebItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawWebItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawWebItem.Width = Convert.ToDouble(webData.Rows[i]["SizeW"].ToString());
                                drawWebItem.Height = Convert.ToDouble(webData.Rows[i]["SizeH"].ToString());
                                drawWebItem.Margin = new Thickness(Convert.ToDouble(webData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(webData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawWebItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(webData.Rows[i]["Backcolor"].ToString());
                                // Starting from "" means path always has a value once one of the
                                // two branches below assigns it.
                                string path = "";

                                // Any ItemType other than "webPage" takes the YouTube branch. Only
                                // "webPage" and "youtube" rows are selected by the query.
                                if (webData.Rows[i]["ItemType"].ToString() == "webPage")
                                {
                                    drawWebItem.Uid = "webPage";
                                    path = webData.Rows[i]["WebPath"].ToString();
                                }
                                else
                                {
                                    drawWebItem.Uid = "youtube";
                                    // The stored WebPath is passed through YoutubeEmbedder, and
                                    // the browser opens that result instead of the raw value.
                                    path = YoutubeEmbedder(webData.Rows[i]["WebPath"].ToString());
                                }

                                drawWebItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawWebItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);

                                WebBrowser drawWebBrowser = new WebBrowser();
                                // new Uri(string) needs an absolute address, such as one with an
                                // http or https scheme. Anything else throws and resets the load.
                                var uri = new Uri(path);
                                drawWebBrowser.Source = uri;
                                // The 20-unit margin leaves a band of the Border visible around
                                // the hosted browser. That band shows the Border's background and
                                // receives the Border's mouse handlers.
                                drawWebBrowser.Margin = new Thickness(20, 20, 20, 20);
                                drawWebBrowser.PreviewKeyDown += new KeyEventHandler(Web_PreviewKeyDown);
                                drawWebItem.Child = drawWebBrowser;

                                // The browser's two-slot Tag keeps the original WebPath, not the
                                // embedded address, in slot 0 and the RefreshWeb value in slot 1.
                                drawWebBrowser.Tag = new string[2];
                                ((string[])drawWebBrowser.Tag)[0] = webData.Rows[i]["WebPath"].ToString();
                                ((string[])drawWebBrowser.Tag)[1] = webData.Rows[i]["RefreshWeb"].ToString();

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == webData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawWebItem);
                            }

                            // Map items get a fixed credentials provider, and the stored latitude,
                            // longitude and zoom are applied if they parse.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='map'";

                            SQLiteDataAdapter mapAdapter = new SQLiteDataAdapter(command);
                            DataTable mapData = new DataTable("Prop");
                            mapAdapter.Fill(mapData);

                            for (int i = 0; i < mapData.Rows.Count; i++)
                            {
                                Map drawMapItem = new Map();
                                drawMapItem.Name = mapData.Rows[i]["Item"].ToString();
                                drawMapItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawMapItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawMapItem.Width = Convert.ToDouble(mapData.Rows[i]["SizeW"].ToString());
                                drawMapItem.Height = Convert.ToDouble(mapData.Rows[i]["SizeH"].ToString());
                                drawMapItem.Margin = new Thickness(Convert.ToDouble(mapData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(mapData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawMapItem.Uid = "map";
                                drawMapItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawMapItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                                drawMapItem.CredentialsProvider = new ApplicationIdCredentialsProvider("YOUR_BING_MAPS_KEY");
                                // This inner try/catch keeps a bad MapLat, MapLon or MapZoom from
                                // aborting the whole load. The map is still added with its default
                                // center and zoom.
                                try
                                {
                                    // These values are parsed with InvariantCulture, so "51.5" is
                                    // read with a dot as the decimal separator on any system
                                    // locale. Other numbers in this method use the current
                                    // culture.
                                    double lat = Convert.ToDouble(mapData.Rows[i]["MapLat"].ToString(), CultureInfo.InvariantCulture);
                                    double lon = Convert.ToDouble(mapData.Rows[i]["MapLon"].ToString(), CultureInfo.InvariantCulture);
                                    double zoom = Convert.ToDouble(mapData.Rows[i]["MapZoom"].ToString(), CultureInfo.InvariantCulture);
                                    drawMapItem.Center = new Location(lat, lon);
                                    drawMapItem.ZoomLevel = zoom;
                                }
                                catch { }

                                // The map is added to its parent grid whether or not the location
                                // values parsed.
                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == mapData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawMapItem);
                            }

                            // Video items are a dark gray Border that holds a MediaElement, with
                            // the clip list read from the Lines table.
                            command.CommandText = "SELECT * FROM [Prop] WHERE ItemType='video'";

                            SQLiteDataAdapter videoAdapter = new SQLiteDataAdapter(command);
                            DataTable videoData = new DataTable("Prop");
                            videoAdapter.Fill(videoData);

                            for (int i = 0; i < videoData.Rows.Count; i++)
                            {
                                Border drawVideoItem = new Border();
                                drawVideoItem.Name = videoData.Rows[i]["Item"].ToString();
                                drawVideoItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                drawVideoItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                drawVideoItem.Width = Convert.ToDouble(videoData.Rows[i]["SizeW"].ToString());
                                drawVideoItem.Height = Convert.ToDouble(videoData.Rows[i]["SizeH"].ToString());
                                drawVideoItem.Margin = new Thickness(Convert.ToDouble(videoData.Rows[i]["PositionX"].ToString()), Convert.ToDouble(videoData.Rows[i]["PositionY"].ToString()), 0, 0);
                                drawVideoItem.Background = System.Windows.Media.Brushes.DarkGray;
                                drawVideoItem.Uid = "video";
                                drawVideoItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                                drawVideoItem.MouseUp += new MouseButtonEventHandler(item_MouseUp);

                                System.Windows.Controls.MediaElement drawMediaItem = new System.Windows.Controls.MediaElement();
                                drawMediaItem.MediaEnded += new RoutedEventHandler(Me_MediaEnded);
                                // With Manual LoadedBehavior the MediaElement does not start
                                // playing on its own. Source is not set here, and playback waits
                                // for a later call. Me_MediaEnded is attached so the end of a clip
                                // can be handled.
                                drawMediaItem.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                                drawVideoItem.Child = drawMediaItem;
                                
                                // Videos use an eleven-slot Tag. Slot 0 starts at "1" and slots 1
                                // to 10 hold the Lines values, pre-filled with "".
                                drawMediaItem.Tag = new string[11];

                                for (int j = 1; j <= 10; j++)
                                {
                                    ((string[])drawMediaItem.Tag)[j] = "";
                                }

                                ((string[])drawMediaItem.Tag)[0] = "1";

                                // The lookup uses the Border's Name. The MediaElement itself is
                                // never given a name here.
                                command.CommandText = "SELECT * FROM [Lines] WHERE Item=@item";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@item", drawVideoItem.Name);

                                SQLiteDataAdapter linesAdapter = new SQLiteDataAdapter(command);
                                DataTable linesData = new DataTable("Lines");
                                linesAdapter.Fill(linesData);

                                // Lines fill slots from 1 upward. An eleventh row would need slot
                                // 11, which overflows the array and resets the whole load.
                                for (int j = 0; j < linesData.Rows.Count; j++)
                                {
                                    ((string[])drawMediaItem.Tag)[j + 1] = linesData.Rows[j]["Line"].ToString();
                                }

                                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                                    if (grid.Name == videoData.Rows[i]["Parent"].ToString()) grid.Children.Add(drawVideoItem);
                            }


                            // The chosen path is stored as connectionString only after every item
                            // type has loaded. A failed load never reaches this point.
                            connectionString = fileDialog.FileName;
                            txtFileName.Text = connectionString;
                        }
                    }
                    catch
                    {
                        //Do not leave the pages half loaded
                        PrepareNew();
                        // After the catch resets the window, the file name box is emptied so no
                        // file appears to be open. The message box does not name the cause of the
                        // failure.
                        txtFileName.Text = "";
                        MessageBox.Show("An error occurred while opening the file.");
                    }
                }
            }
        }
    }
}
