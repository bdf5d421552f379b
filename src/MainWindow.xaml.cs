/*
 * A WPF designer window for building signage pages. The user drops items onto one of five page
 * grids: texts, an input text, multi-line and sliding texts, flashing texts, images, image
 * sequences, rectangles, web pages, YouTube players, videos and maps. Clicking an item selects it
 * and shows the property panels for its kind; dragging moves it, and dragging the corner handle
 * resizes it. The state these methods share is activePageTag, which picks the grid that add and
 * delete work on, and lastClickedItem plus six typed fields, which SelectedItem turns into the
 * current element. Each item's Uid names its kind, and its Tag string array holds per-kind
 * settings that item_MouseDown reads back into the panels. Mouse input runs from item_MouseDown
 * (select and capture) through pnlMain_MouseMove (move or resize) to item_MouseUp (write the final
 * numbers), while a one-second timer applies the UI changes that must wait.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace DigitalSignage {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        //selected item: 0 textBlock, 1 image, 2 wrapPanel, 3 rect, 4 border (webPage, youtube, video), 5 map
        private TextBlock textBlock;
        /// <summary>
        /// Each typed field keeps the last selected item of its kind and is never cleared on a
        /// later selection or on delete, so it means something only together with lastClickedItem.
        /// </summary>
        private Image image;
        private WrapPanel wrapPanel;
        private Rectangle rect;
        private Border border;
        private Map map;
        /// <summary>
        /// Used as an index into the array built in SelectedItem, so the codes must keep that
        /// array's order. It also gates panels in item_MouseDown: codes up to 3 get the z-index
        /// panel, and codes from 1 up get the size panel.
        /// </summary>
        private int lastClickedItem;
        //state
        private string activePageTag = "1";
        /// <summary>
        /// Raised once for every added item and never lowered, so names of the form "item" plus a
        /// number stay unique while the window is open. DeleteItem uses the name as the key of the
        /// database rows it removes.
        /// </summary>
        private int lastItemID;
        /// <summary>
        /// Path of the project database. DeleteItem prefixes it with "data source=" to build the
        /// SQLite connection string.
        /// </summary>
        private string connectionString = "";
        /// <summary>
        /// One change interval per page, all starting at 10, plus the interval in use and its tick
        /// counter.
        /// </summary>
        private int changePagesInterval1 = 10, changePagesInterval2 = 10, changePagesInterval3 = 10, changePagesInterval4 = 10, changePagesInterval5 = 10;
        private int changePagesInterval = 10, changePageTick;
        /// <summary>
        /// playing is true in display mode: item_MouseDown then ignores clicks, and MessageClose
        /// shrinks browser margins. windowsLoaded is set only by Window_Loaded, so handlers that
        /// fire while XAML is being built can tell they are early.
        /// </summary>
        private bool playing, windowsLoaded;
        /// <summary>
        /// designerTimer_Tick raises threeSecsTick once a second. Adding a web or YouTube item
        /// resets it to 0, which gives their info text three ticks on screen.
        /// </summary>
        private int threeSecsTick, fiveSecsTick, timerRegister;
        /// <summary>
        /// inputTextFull enforces the single input text per project. setRectangleToText asks the
        /// next timer tick to fit the selection to a text, and itemMoving and itemResizing are the
        /// two drag modes that pnlMain_MouseMove acts on.
        /// </summary>
        private bool geoDragging, browserFixed, inputTextFull, setRectangleToText, itemResizing, itemMoving;
        public static string incomingInput = ""; //written by the display mode input box and by the input window
        /// <summary>
        /// Offset from the item's top-left corner to the mouse at press time, kept during a drag so
        /// the item does not jump to the pointer.
        /// </summary>
        private double draggingCorrectionX, draggingCorrectionY;
        /// <summary>
        /// Reset to false in item_MouseDown before the combo box selections are set from the
        /// selected item.
        /// </summary>
        private bool cboxFontActivate, cboxFlashingActivate, cboxImageSequenceActivate;
        private bool registration;
        private int loginEntry = 3; //activation tries left
        private const int trialTime = 600; //seconds of display mode while not registered: ten minutes
        private const int activationKey1 = 4721, activationKey2 = 3169, activationKey3 = 5387, activationKey4 = 2604;
        private static Random random = new Random();
        /// <summary>
        /// A single Windows Forms color dialog is reused, so it keeps the last chosen color between
        /// openings.
        /// </summary>
        private System.Windows.Forms.ColorDialog ColorDialog = new System.Windows.Forms.ColorDialog();
        /// <summary>
        /// Its Interval is set to 1 ms in the constructor, but Windows Forms timers tick no faster
        /// than the system timer resolution.
        /// </summary>
        private System.Windows.Forms.Timer TimerOneMiliSecond = new System.Windows.Forms.Timer(); //display mode

        /// <summary>
        /// Win32 execution-state flags, combined with | when passed to SetThreadExecutionState.
        /// ES_CONTINUOUS keeps the requested state in force until it is changed again.
        /// </summary>
        [Flags]
        private enum EXECUTION_STATE : uint {
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_CONTINUOUS = 0x80000000
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after a call that
        /// fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// The order matters: the folders exist before anything uses them, and CheckRegistration
        /// sets registration before it is tested for GetRegistrationCode.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            DirectoryCheck();
            CheckRegistration();
            if (!registration) GetRegistrationCode();
            CheckBrowserFix();
            // The interval and speed boxes hold the strings "1" to "10". Tag values such as "3" or
            // "2" select an entry by matching one of these strings, so a stored value outside 1 to
            // 10 selects nothing.
            for (int i = 1; i <= 10; i++) {
                cboxFlashingTextInterval.Items.Add(i.ToString());
                cboxImageSequenceInterval.Items.Add(i.ToString());
                cboxSlideSpeed.Items.Add(i.ToString());
            }
            // Fonts are listed by their Source name in ordinal-free alphabetical order, the same
            // string item_MouseDown selects with cboxFont.SelectedValue.
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies.OrderBy(f => f.Source)) {
                cboxFont.Items.Add(fontFamily.Source);
            }
            TimerOneMiliSecond.Interval = 1;
            TimerOneMiliSecond.Tick += new EventHandler(TimerOneMiliSecond_Tick);
            // The dispatcher keeps a running DispatcherTimer alive, so a local variable is enough.
            // It ticks on the UI thread, which lets designerTimer_Tick touch controls directly.
            DispatcherTimer designerTimer = new DispatcherTimer();
            designerTimer.Interval = TimeSpan.FromSeconds(1);
            designerTimer.Tick += new EventHandler(designerTimer_Tick);
            designerTimer.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Read by txtTextPropEditText_TextChanged, which does nothing until the window has
            // loaded.
            windowsLoaded = true;
        }

        //folders that the project, sample and image dialogs open and copy into
        private void DirectoryCheck() {
            // SpecialFolder.Personal is the user's Documents folder. CreateDirectory also creates
            // missing parent folders and does nothing for folders that already exist, so this is
            // safe to run at every start.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Evvidex DSS";
            System.IO.Directory.CreateDirectory(documents + @"\Projects");
            System.IO.Directory.CreateDirectory(documents + @"\Samples");
            System.IO.Directory.CreateDirectory(documents + @"\Images");
        }

        //select the item, show its property panels and start moving it
        private void item_MouseDown(object sender, MouseButtonEventArgs e) {
            // In display mode items cannot be selected or dragged.
            if (playing) return;
            FrameworkElement item = (FrameworkElement)sender;
            TextBlock itemText = sender as TextBlock;
            // Multi-line and sliding texts are WrapPanels whose first child is the TextBlock that
            // carries the Uid, Tag and font.
            if (sender is WrapPanel) itemText = (TextBlock)((WrapPanel)sender).Children[0];
            //check boxes are filled against a spare text, as their handlers write into the selected text
            if (itemText != null) {
                textBlock = new TextBlock();
                textBlock.Uid = "text";
                textBlock.Tag = new String[3];
                lastClickedItem = 0;
                // Tag slot 1 holds either the bind flag ("True"/"False") or a time format
                // ("Short", "Long", "Date"), so at most one of these four boxes ends up checked.
                // Every text kind built in this window has a Tag of at least three strings.
                chkBindGroup.IsChecked = ((String[])itemText.Tag)[1] == "True";
                chkTimeShortFormat.IsChecked = ((String[])itemText.Tag)[1] == "Short";
                chkTimeLongFormat.IsChecked = ((String[])itemText.Tag)[1] == "Long";
                chkTimeDateFormat.IsChecked = ((String[])itemText.Tag)[1] == "Date";
                txtBindFile.Text = ((String[])itemText.Tag)[2];
            }
            // These flags are cleared before the combo box selections below are set from the item.
            cboxFontActivate = false;
            cboxFlashingActivate = false;
            cboxImageSequenceActivate = false;
            cboxSlideSpeedActivate = false;
            CollapseAllPropPanels();
            if (sender is TextBlock) {
                // For a plain text, this replaces the spare with the real element. For a
                // WrapPanel, textBlock stays the spare.
                textBlock = (TextBlock)sender;
                lastClickedItem = 0;
            }
            if (sender is Image) {
                image = (Image)sender;
                lastClickedItem = 1;
            }
            if (sender is WrapPanel) {
                wrapPanel = (WrapPanel)sender;
                lastClickedItem = 2;
            }
            if (sender is Rectangle) {
                rect = (Rectangle)sender;
                lastClickedItem = 3;
            }
            if (sender is Border) {
                border = (Border)sender;
                lastClickedItem = 4;
            }
            if (sender is Map) {
                map = (Map)sender;
                lastClickedItem = 5;
            }
            //panels of every item
            pnlPropType.Visibility = Visibility.Visible;
            // Position comes from the margin because every item is aligned top-left, so
            // Margin.Left and Margin.Top are its coordinates on the page.
            pnlPropPosition.Visibility = Visibility.Visible;
            pnlPropDeleteItem.Visibility = Visibility.Visible;
            txtPropPositionX.Text = item.Margin.Left.ToString();
            txtPropPositionY.Text = item.Margin.Top.ToString();
            // Border (web, YouTube, video) and map items get no z-index panel.
            if (lastClickedItem <= 3) {
                pnlPropZIndex.Visibility = Visibility.Visible;
                txtTextPropZIndex.Text = item.GetValue(Panel.ZIndexProperty).ToString();
            }
            // A plain text has no size panel: its size follows its content, and designerTimer_Tick
            // fits the selection rectangle to it.
            if (lastClickedItem >= 1) {
                pnlPropSize.Visibility = Visibility.Visible;
                txtPropSizeW.Text = item.Width.ToString();
                txtPropSizeH.Text = item.Height.ToString();
            }
            //texts
            if (itemText != null) {
                // itemText is the TextBlock itself, or the first child of a wrap panel, so font
                // settings are read from the element that draws the text.
                pnlPropFont.Visibility = Visibility.Visible;
                pnlPropFontFamily.Visibility = Visibility.Visible;
                pnlPropBackColor.Visibility = Visibility.Visible;
                pnlPropForeColor.Visibility = Visibility.Visible;
                txtTextPropSetFontSize.Text = itemText.FontSize.ToString();
                cboxFont.SelectedValue = itemText.FontFamily.Source;
                // lastClickedItem == 2 covers both multi-line and sliding wrap panels, since the
                // panel itself has no Uid.
                if (itemText.Uid == "text" || lastClickedItem == 2) pnlPropBindText.Visibility = Visibility.Visible;
                if (itemText.Uid == "text") pnlPropTime.Visibility = Visibility.Visible;
                if (itemText.Uid == "inputText") pnlPropInputText.Visibility = Visibility.Visible;
                if (itemText.Uid == "text" || itemText.Uid == "inputText") {
                    pnlPropText.Visibility = Visibility.Visible;
                    txtTextPropEditText.Text = itemText.Text;
                }
                if (lastClickedItem == 2) {
                    pnlPropTextMulti.Visibility = Visibility.Visible;
                    txtTextPropEditTextMulti.Text = itemText.Text;
                }
                if (itemText.Uid == "sliding") {
                    pnlPropSlideSpeed.Visibility = Visibility.Visible;
                    cboxSlideSpeed.SelectedValue = ((String[])itemText.Tag)[0];
                }
                // The wrap panel has no Uid of its own, so the child's Uid decides between the
                // sliding-speed and text-style panels.
                if (itemText.Uid == "multiLineText") pnlPropTextStyle.Visibility = Visibility.Visible;
                if (itemText.Uid == "flashing") {
                    pnlPropMulti.Visibility = Visibility.Visible;
                    lstFlashing.Items.Clear();
                    // Slots 3 to 12 of a flashing text's Tag are its up to ten texts, and empty
                    // slots are skipped. A fresh flashing text has "Sequenced", "Multi" and "Text"
                    // in slots 3 to 5, so it shows three entries.
                    for (int i = 3; i <= 12; i++) {
                        if (((String[])itemText.Tag)[i] != "") lstFlashing.Items.Add(((String[])itemText.Tag)[i]);
                    }
                    cboxFlashingTextInterval.SelectedValue = ((String[])itemText.Tag)[0];
                }
            }
            //images, rectangles, web pages, videos and maps
            if (item.Uid == "image") pnlPropImage.Visibility = Visibility.Visible;
            // Media paths sit in different Tag slots per kind: a video's MediaElement uses slots 1
            // to 10, and an image sequence uses 3 to 12. The loop runs from first to first + 9, so
            // for a video it runs i = 1 to 10.
            if (item.Uid == "imageSequence" || item.Uid == "video") {
                pnlPropImageSequence.Visibility = Visibility.Visible;
                // border and image were set just above from this same sender, so they refer to the
                // clicked item.
                String[] list = item.Uid == "video" ? (String[])((FrameworkElement)border.Child).Tag : (String[])image.Tag;
                int first = item.Uid == "video" ? 1 : 3;
                lstImageSequence.Items.Clear();
                for (int i = first; i < first + 10; i++) {
                    if (list[i] != "") lstImageSequence.Items.Add(list[i]);
                }
            }
            if (item.Uid == "imageSequence") {
                pnlPropImageSeqChange.Visibility = Visibility.Visible;
                // Slot 0 of an image sequence's Tag is its change interval, matched against the
                // strings "1" to "10".
                cboxImageSequenceInterval.SelectedValue = ((String[])image.Tag)[0];
            }
            if (item.Uid == "video") pnlPropVideoPreview.Visibility = Visibility.Visible;
            if (lastClickedItem == 3 || lastClickedItem == 4) pnlPropStroke.Visibility = Visibility.Visible;
            if (lastClickedItem == 3) pnlPropBackColor.Visibility = Visibility.Visible;
            if (item.Uid == "webPage" || item.Uid == "youtube") {
                pnlPropWebPage.Visibility = Visibility.Visible;
                // The Border's child is the WebBrowser. Its Tag slot 0 is the address shown for
                // editing, and slot 1 drives the refresh check box.
                txtWebSite.Text = ((String[])((FrameworkElement)border.Child).Tag)[0];
                chkRefreshWebSite.IsChecked = ((String[])((FrameworkElement)border.Child).Tag)[1] == "True";
            }
            if (item.Uid == "youtube") pnlPropYoutubeInfo.Visibility = Visibility.Visible;
            if (item.Uid == "map") pnlPropMap.Visibility = Visibility.Visible;
            //selection rectangle, and the resize button for items that have a size
            rectangle.Margin = new Thickness(item.Margin.Left, item.Margin.Top, item.Margin.Right, item.Margin.Bottom);
            // ActualWidth is used rather than Width because a plain text has no set Width. For it,
            // Width is NaN and only the laid-out size is known.
            rectangle.Width = item.ActualWidth;
            rectangle.Height = item.ActualHeight;
            rectangle.Visibility = Visibility.Visible;
            if (lastClickedItem >= 1) {
                // The resize handle sits 10 pixels inside the bottom-right corner. For a rectangle
                // at (50, 40) sized 100 by 100, the handle goes to (140, 130).
                buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
                buttonResize.Visibility = Visibility.Visible;
            }
            //a dragged map keeps the mouse to itself
            if (!(lastClickedItem == 5 && geoDragging)) {
                // While geo dragging is on, a map is selected but not captured, so the mouse still
                // pans the map.
                itemMoving = true;
                // Capturing the mouse keeps move events coming to the item even when the pointer
                // leaves it, and item_MouseUp releases the capture.
                item.CaptureMouse();
                // For example, an item at left 100 clicked at x 130 gives a correction of 30. If
                // the mouse moves to 200, pnlMain_MouseMove puts the item at 170.
                draggingCorrectionX = e.GetPosition(pnlMain).X - item.Margin.Left;
                draggingCorrectionY = e.GetPosition(pnlMain).Y - item.Margin.Top;
            }
        }

        //also the window's mouse-up: ends moving and resizing
        private void item_MouseUp(object sender, MouseButtonEventArgs e) {
            // The position and size boxes are refreshed only after a drag, because they would not
            // change otherwise.
            if (itemMoving || itemResizing) {
                txtPropPositionX.Text = SelectedItem().Margin.Left.ToString();
                txtPropPositionY.Text = SelectedItem().Margin.Top.ToString();
                txtPropSizeW.Text = SelectedItem().Width.ToString();
                txtPropSizeH.Text = SelectedItem().Height.ToString();
            }
            // The capture was taken only when moving started, so it is released only in that case.
            // Both modes end on any mouse-up.
            if (itemMoving) SelectedItem().ReleaseMouseCapture();
            itemMoving = false;
            itemResizing = false;
        }

        private void pnlMain_MouseMove(object sender, MouseEventArgs e) {
            if (itemMoving) {
                // Right and bottom margins are set to 0 because only left and top place a top-left
                // aligned item. The selection rectangle and resize handle follow on every move.
                SelectedItem().Margin = new Thickness(e.GetPosition(pnlMain).X - draggingCorrectionX, e.GetPosition(pnlMain).Y - draggingCorrectionY, 0, 0);
                rectangle.Margin = SelectedItem().Margin;
                buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
            }
            if (itemResizing) {
                // The size is the mouse position minus the press offset, plus 10 for the handle's
                // inset, minus the item's left edge, and never under 30. For example, left 100,
                // mouse at 250 and offset 5 give a width of 155, while a mouse at 120 gives 30.
                rectangle.Width = Math.Max(30, e.GetPosition(pnlMain).X - draggingCorrectionX + 10 - rectangle.Margin.Left);
                rectangle.Height = Math.Max(30, e.GetPosition(pnlMain).Y - draggingCorrectionY + 10 - rectangle.Margin.Top);
                // The item takes its size from the rectangle, so both stay equal during the drag.
                SelectedItem().Width = rectangle.Width;
                SelectedItem().Height = rectangle.Height;
                buttonResize.Margin = new Thickness(rectangle.Margin.Left + rectangle.Width - 10, rectangle.Margin.Top + rectangle.Height - 10, rectangle.Margin.Right, rectangle.Margin.Bottom);
            }
        }

        /// <summary>
        /// Picks the current element by lastClickedItem. The entry can be null if no item of that
        /// kind was selected yet, or it can point to an element already deleted.
        /// </summary>
        private FrameworkElement SelectedItem() {
            FrameworkElement[] items = { textBlock, image, wrapPanel, rect, border, map };
            return items[lastClickedItem];
        }

        //designer timer: hides the web items' info after three seconds, fits the selection to a text's new size
        private void designerTimer_Tick(object sender, EventArgs e) {
            // The counter is reset only when a web item is added, so the info text hides on the
            // third tick after that and stays hidden.
            threeSecsTick++;
            if (threeSecsTick >= 3) txtBorderInfo.Visibility = Visibility.Hidden;
            // This runs one tick after a font size change, when layout has updated ActualWidth and
            // ActualHeight. Reading them right after the change would give the old size.
            if (setRectangleToText) {
                setRectangleToText = false;
                rectangle.Width = textBlock.ActualWidth;
                rectangle.Height = textBlock.ActualHeight;
            }
        }

        private void addImageSequence_Click(object sender, RoutedEventArgs e) {
            Image newImage = new Image();
            // The number is taken before the item is placed, so it is used up even if no page grid
            // matches activePageTag.
            lastItemID++;
            newImage.Name = "item" + lastItemID.ToString();
            newImage.Uid = "imageSequence";
            newImage.VerticalAlignment = VerticalAlignment.Top;
            newImage.HorizontalAlignment = HorizontalAlignment.Left;
            //tag = T/D(tagTime),Time in seconds - time amount,P/F(tagPlayForever),PlayForever - checkbox(1/0),
            //Lastitem
            newImage.Tag = new String[13];
            ((String[])newImage.Tag)[0] = "3";
            ((String[])newImage.Tag)[1] = "3";
            ((String[])newImage.Tag)[2] = "1";
            // Slot 0 is the change interval read by item_MouseDown, and slots 3 to 12 hold up to
            // ten image paths, all empty at first.
            for (int i = 3; i <= 12; i++) {
                ((String[])newImage.Tag)[i] = "";
            }
            newImage.Width = 100;
            newImage.Height = 100;
            newImage.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newImage.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            //set the image source
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The placeholder is given by a relative URI, unlike addImage_Click, which uses the
            // absolute pack form.
            bitmap.UriSource = new Uri("Images/evvidex_full.png", UriKind.Relative);
            bitmap.EndInit();
            newImage.Source = bitmap;
            //
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                // New items go to every page grid whose Tag text equals activePageTag. If none
                // matches, the item is created but not shown.
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newImage);
                }
            }
        }

        private void addText_Click(object sender, RoutedEventArgs e) {
            // The Uid "text" is what makes item_MouseDown show the text, bind and time panels.
            AddText("text", "Text");
        }

        private void addInputText_Click(object sender, RoutedEventArgs e) {
            // The message panel covers the window, and pnlMain is disabled and dimmed until
            // MessageClose restores it.
            if (inputTextFull) {
                pnlMessage.Visibility = Visibility.Visible;
                pnlMain.IsEnabled = false;
                pnlMain.Opacity = 0.7;
                txtMessage.Text = "A project holds one input text, and this project has it.";
                // A WebBrowser is a hosted window that draws above WPF content, so the Borders on
                // the pages are hidden to keep web pages from covering the message. MessageClose
                // shows them again.
                foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                    foreach (Border border in FindVisualChildren<Border>(pageChild)) {
                        border.Visibility = Visibility.Hidden;
                    }
                }
            } else {
                AddText("inputText", "Input Text");
                // Cleared again only when DeleteItem removes the input text.
                inputTextFull = true;
            }
        }

        /// <summary>
        /// Builds a plain TextBlock of the given Uid, with a three-slot Tag, and places it on the
        /// active page.
        /// </summary>
        private void AddText(string uid, string text) {
            TextBlock newTextBlock = new TextBlock();
            lastItemID++;
            newTextBlock.Name = "item" + lastItemID.ToString();
            newTextBlock.Text = text;
            newTextBlock.Uid = uid;
            //Tag: 1-bind (True/False) or time format, 2-bind file
            newTextBlock.Tag = new String[3];
            ((String[])newTextBlock.Tag)[1] = "False";
            ((String[])newTextBlock.Tag)[2] = "";
            // Slot 0 is left null for these texts. Only sliding and flashing texts use slot 0, for
            // their speed or interval.
            newTextBlock.Background = Brushes.Transparent;
            newTextBlock.Foreground = Brushes.Black;
            newTextBlock.FontSize = 72;
            newTextBlock.FontFamily = new FontFamily("Arial");
            newTextBlock.VerticalAlignment = VerticalAlignment.Top;
            newTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            newTextBlock.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newTextBlock.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newTextBlock);
                }
            }
        }

        private void addMultiLineText_Click(object sender, RoutedEventArgs e) {
            // The WrapPanel is the frame that gets moved, sized and clipped, and the text inside
            // it wraps to the panel's width.
            WrapPanel newMultiLineTextBlock = new WrapPanel();
            lastItemID++;
            newMultiLineTextBlock.Name = "item" + lastItemID.ToString();
            newMultiLineTextBlock.VerticalAlignment = VerticalAlignment.Top;
            newMultiLineTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            newMultiLineTextBlock.Width = 400;
            newMultiLineTextBlock.Height = 200;
            // ClipToBounds cuts off text that overflows the frame.
            newMultiLineTextBlock.ClipToBounds = true;
            newMultiLineTextBlock.Background = Brushes.Transparent;
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    // The panel is placed before its child is added. The child has no Name, so
                    // deleting and storing go by the panel's name.
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newMultiLineTextBlock);
                }
            }
            newMultiLineTextBlock.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newMultiLineTextBlock.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            //Create the child
            TextBlock newTextBlock = new TextBlock();
            newTextBlock.Text = "Multi-line Text Box";
            newTextBlock.FontSize = 36;
            newTextBlock.Foreground = Brushes.Black;
            newTextBlock.TextWrapping = TextWrapping.Wrap;
            //Tag: 0-speed, 1-bind, 2-bind file, 3-italic, 4-underline, 5-alignment
            newTextBlock.Tag = new String[6];
            ((String[])newTextBlock.Tag)[0] = "";
            ((String[])newTextBlock.Tag)[1] = "False";
            // Slots 3 to 5 are written by the style buttons: 3 italic ("True" or ""), 4 underline,
            // and 5 alignment ("" left, "1" justify, "2" right).
            for (int i = 2; i <= 5; i++) {
                ((String[])newTextBlock.Tag)[i] = "";
            }
            // The Uid sits on the child, not the panel, and item_MouseDown reads it there.
            newTextBlock.Uid = "multiLineText";
            newTextBlock.FontFamily = new FontFamily("Arial");
            newMultiLineTextBlock.Children.Add(newTextBlock);
        }

        private void addImage_Click(object sender, RoutedEventArgs e) {
            Image newImage = new Image();
            lastItemID++;
            newImage.Name = "item" + lastItemID.ToString();
            newImage.Uid = "image";
            newImage.VerticalAlignment = VerticalAlignment.Top;
            newImage.HorizontalAlignment = HorizontalAlignment.Left;
            // Images start at a fixed 100 by 100, which the resize handle can change.
            newImage.Width = 100;
            newImage.Height = 100;
            newImage.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newImage.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            //the placeholder by its absolute uri, which SaveFile stores and LoadFile reads back
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/Images/evvidex_full.png", UriKind.Absolute);
            bitmap.EndInit();
            newImage.Source = bitmap;
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newImage);
                }
            }
        }

        private void addSlidingText_Click(object sender, RoutedEventArgs e) {
            WrapPanel newSlidingTextBlock = new WrapPanel();
            lastItemID++;
            newSlidingTextBlock.Name = "item" + lastItemID.ToString();
            newSlidingTextBlock.VerticalAlignment = VerticalAlignment.Top;
            newSlidingTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            // The panel clips the 72-point text so that only the part inside its 600 by 100 frame
            // shows.
            newSlidingTextBlock.Width = 600;
            newSlidingTextBlock.Height = 100;
            newSlidingTextBlock.ClipToBounds = true;
            newSlidingTextBlock.Background = Brushes.Transparent;
            //foreach, so that if this addItem is controlled too early it again returns to default
            //active page - page 1
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    // The same active-page rule as the other add methods: the grid whose Tag
                    // matches activePageTag gets the panel.
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newSlidingTextBlock);
                }
            }
            newSlidingTextBlock.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newSlidingTextBlock.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            //Create the child
            TextBlock newTextBlock = new TextBlock();
            newTextBlock.Text = "Sliding Text Box";
            newTextBlock.FontSize = 72;
            newTextBlock.Foreground = Brushes.Black;
            // Slot 0 "2" is the slide speed, matched against the "1" to "10" entries of
            // cboxSlideSpeed. Slots 1 and 2 are the bind flag and the bind file, as for plain
            // texts.
            newTextBlock.Tag = new String[3];
            ((String[])newTextBlock.Tag)[0] = "2";
            ((String[])newTextBlock.Tag)[1] = "False";
            ((String[])newTextBlock.Tag)[2] = "";
            // item_MouseDown shows the slide speed panel when it sees this Uid.
            newTextBlock.Uid = "sliding";
            newTextBlock.FontFamily = new FontFamily("Arial");
            newSlidingTextBlock.Children.Add(newTextBlock);
        }

        private void addFlashingText_Click(object sender, RoutedEventArgs e) {
            //Variables declaration
            TextBlock tbFlashing = new TextBlock();
            // Slots 0 to 2 get the same defaults as an image sequence, and slot 0 is the change
            // interval shown in cboxFlashingTextInterval.
            lastItemID++;
            tbFlashing.Name = "item" + lastItemID.ToString();
            tbFlashing.Text = "Sequenced";
            tbFlashing.Uid = "flashing";
            tbFlashing.Tag = new String[13];
            //
            ((String[])tbFlashing.Tag)[0] = "3";
            ((String[])tbFlashing.Tag)[1] = "3";
            ((String[])tbFlashing.Tag)[2] = "1";
            // Every text slot is emptied first, so entries that are not overwritten below stay out
            // of the list.
            for (int i = 3; i <= 12; i++) {
                ((String[])tbFlashing.Tag)[i] = "";
            }
            ((String[])tbFlashing.Tag)[3] = "Sequenced"; //starting with what text
            ((String[])tbFlashing.Tag)[4] = "Multi"; //1 for single or Multi for multiple texts
            ((String[])tbFlashing.Tag)[5] = "Text"; //text, or input for regular db querry, or input2 for duty counter
            // A transparent background keeps whatever is behind the text visible around it.
            tbFlashing.Background = Brushes.Transparent;
            tbFlashing.Foreground = Brushes.Black;
            tbFlashing.FontSize = 72;
            tbFlashing.FontFamily = new FontFamily("Arial");
            tbFlashing.VerticalAlignment = VerticalAlignment.Top;
            tbFlashing.HorizontalAlignment = HorizontalAlignment.Left;
            //End of variables declaration
            tbFlashing.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            // The same mouse handlers as every other item, so flashing texts can be selected,
            // moved and deleted.
            tbFlashing.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(tbFlashing);
                }
            }
        }

        private void addRectangle_Click(object sender, RoutedEventArgs e) {
            Rectangle newRect = new Rectangle();
            lastItemID++;
            newRect.Name = "item" + lastItemID.ToString();
            newRect.VerticalAlignment = VerticalAlignment.Top;
            newRect.HorizontalAlignment = HorizontalAlignment.Left;
            // Rectangles start at 100 by 100, with a dark red fill and a black stroke.
            newRect.Width = 100;
            newRect.Height = 100;
            newRect.Fill = Brushes.DarkRed;
            newRect.Stroke = Brushes.Black;
            // The Uid only names the kind. Panels for rectangles are chosen through
            // lastClickedItem == 3.
            newRect.Uid = "rectangle";
            newRect.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newRect.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newRect);
                }
            }
        }

        private void addWebPage_Click(object sender, RoutedEventArgs e) {
            // Web and YouTube items are created only after the browser check in CheckBrowserFix
            // has set browserFixed. Otherwise only help is shown.
            if (!browserFixed) {
                FixBrowserHelp();
            } else {
                Border newBorder = new Border();
                lastItemID++;
                newBorder.Name = "item" + lastItemID.ToString();
                newBorder.VerticalAlignment = VerticalAlignment.Top;
                newBorder.HorizontalAlignment = HorizontalAlignment.Left;
                newBorder.Width = 320;
                newBorder.Height = 180;
                newBorder.Background = Brushes.DarkGray;
                newBorder.Uid = "webPage";
                newBorder.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                newBorder.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                WebBrowser newWeb = new WebBrowser();
                Uri newWeblink = new Uri("http://www.evvidex.com");
                newWeb.Source = newWeblink;
                // The 20-pixel margin leaves a strip of the gray Border around the browser, which
                // gives the mouse something to grab to select or move the item, because the
                // browser takes mouse input inside its own area.
                newWeb.Margin = new Thickness(20, 20, 20, 20);
                //Tag: 0-source
                newWeb.Tag = new String[2];
                ((String[])newWeb.Tag)[0] = "http://www.evvidex.com";
                ((String[])newWeb.Tag)[1] = "False"; //ShowInfo
                // Keys pressed inside the browser go to the browser, so Escape and Ctrl+S are
                // handled here to keep them working.
                newWeb.PreviewKeyDown += new KeyEventHandler(Web_PreviewKeyDown);
                newBorder.Child = newWeb;
                foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                    if (pageChild.Tag != null) {
                        if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newBorder);
                    }
                }
                // This starts the three ticks that the info text stays visible.
                threeSecsTick = 0;
                txtBorderInfo.Visibility = Visibility.Visible;
            }
        }

        private void addYoutube_Click(object sender, RoutedEventArgs e) {
            // The same guard as for web pages.
            if (!browserFixed) {
                FixBrowserHelp();
            } else {
                Border newBorder = new Border();
                lastItemID++;
                newBorder.Name = "item" + lastItemID.ToString();
                newBorder.VerticalAlignment = VerticalAlignment.Top;
                newBorder.HorizontalAlignment = HorizontalAlignment.Left;
                newBorder.Width = 320;
                newBorder.Height = 180;
                newBorder.Background = Brushes.DarkGray;
                newBorder.Uid = "youtube";
                newBorder.MouseDown += new MouseButtonEventHandler(item_MouseDown);
                newBorder.MouseUp += new MouseButtonEventHandler(item_MouseUp);
                WebBrowser newWeb = new WebBrowser();
                // The loaded address is an embed form that plays and loops, while the Tag keeps
                // the plain watch address for the edit box.
                Uri newWeblink = new Uri("https://www.youtube.com/embed/jGZho38kO5E?&autoplay=1&loop=1&rel=0&showinfo=0&color=white&iv_load_policy=3&playlist=jGZho38kO5E");
                newWeb.Source = newWeblink;
                newWeb.Margin = new Thickness(20, 20, 20, 20);
                //Tag: 0-source
                newWeb.Tag = new String[2];
                ((String[])newWeb.Tag)[0] = "https://www.youtube.com/watch?v=jGZho38kO5E";
                ((String[])newWeb.Tag)[1] = "False"; //showInfo
                // The same key handling as for web pages, for the same reason.
                newWeb.PreviewKeyDown += new KeyEventHandler(Web_PreviewKeyDown);
                newBorder.Child = newWeb;
                foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                    if (pageChild.Tag != null) {
                        if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newBorder);
                    }
                }
                // The info text shows for three ticks here as well.
                threeSecsTick = 0;
                txtBorderInfo.Visibility = Visibility.Visible;
            }
        }

        private void addMap_Click(object sender, RoutedEventArgs e) {
            Map newMap = new Map();
            lastItemID++;
            newMap.Name = "item" + lastItemID.ToString();
            newMap.VerticalAlignment = VerticalAlignment.Top;
            newMap.HorizontalAlignment = HorizontalAlignment.Left;
            newMap.Width = 320;
            newMap.Height = 180;
            newMap.Uid = "map";
            // The scale bar is hidden so only the map shows within the frame.
            newMap.ScaleVisibility = Visibility.Hidden;
            newMap.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newMap.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            // The map control needs application credentials before it can load map data.
            newMap.CredentialsProvider = new ApplicationIdCredentialsProvider("YOUR_BING_MAPS_KEY");
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newMap);
                }
            }
        }

        private void addVideo_Click(object sender, RoutedEventArgs e) {
            Border newBorder = new Border();
            lastItemID++;
            newBorder.Name = "item" + lastItemID.ToString();
            newBorder.VerticalAlignment = VerticalAlignment.Top;
            newBorder.HorizontalAlignment = HorizontalAlignment.Left;
            newBorder.Width = 320;
            newBorder.Height = 180;
            newBorder.Background = Brushes.DarkGray;
            newBorder.Uid = "video";
            newBorder.MouseDown += new MouseButtonEventHandler(item_MouseDown);
            newBorder.MouseUp += new MouseButtonEventHandler(item_MouseUp);
            MediaElement newMedia = new MediaElement();
            // With Manual, the media is neither played nor stopped on load, so playback starts
            // only when code calls Play.
            newMedia.LoadedBehavior = MediaState.Manual;
            // Me_MediaEnded is called each time a file finishes.
            newMedia.MediaEnded += new RoutedEventHandler(Me_MediaEnded);
            newBorder.Child = newMedia;
            //Tag: 0-tagFirstMediaSet,1-MediaPath1,2-MediaPath2,3-MediaPath3,5-IsPlaying,6-Is Muted
            newMedia.Tag = new String[11];
            // Slots 1 to 10 are the video paths that item_MouseDown lists, and slot 0 is set to
            // "1". The first two paths default to sample files in the Documents folder.
            for (int i = 1; i <= 10; i++) {
                ((String[])newMedia.Tag)[i] = "";
            }
            ((String[])newMedia.Tag)[0] = "1";
            //----------
            ((String[])newMedia.Tag)[1] = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Eguasoft DSS\Media"
                   + @"\SampleVideo1.mp4";
            ((String[])newMedia.Tag)[2] = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Eguasoft DSS\Media"
                   + @"\SampleVideo2.mp4";
            //
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                // The border with its MediaElement goes to the active page like every other item.
                if (pageChild.Tag != null) {
                    if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Add(newBorder);
                }
            }
        }

        private void MapGeoDraggingUnchecked(object sender, RoutedEventArgs e) {
            // While this is on, item_MouseDown selects a map without capturing the mouse, so the
            // map itself can be dragged.
            geoDragging = false;
        }

        private void MapGeoDraggingChecked(object sender, RoutedEventArgs e) {
            geoDragging = true;
        }

        private void Web_PreviewKeyDown(object sender, KeyEventArgs e) {
            // The browser has keyboard focus, so these keys have to be passed on by hand.
            if (e.Key == Key.Escape) {
                EscapeMethod();
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control) {
                SaveFileWithDialog();
            }
        }

        private void DeleteItem() {
            // Only a Yes answer deletes. Any other answer returns with the page unchanged.
            MessageBoxResult ifOk = MessageBox.Show("Control will be deleted. Confirm?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (ifOk == MessageBoxResult.Yes) {
                //textblock
                string itemName = "";
                // Only the active page's grid is searched, which matches the page the selection
                // was made on, since every page switch clears the selection.
                if (lastClickedItem == 0) {
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) {
                                pageChild.Children.Remove(textBlock);
                                // Freeing the slot lets addInputText_Click add a new input text.
                                if (textBlock.Uid == "inputText") inputTextFull = false;
                            }
                        }
                    }
                    itemName = textBlock.Name;
                }
                //image
                if (lastClickedItem == 1) {
                    // Removing the element from the grid takes it off the page. The image field
                    // still refers to it afterwards.
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Remove(image);
                        }
                    }
                    itemName = image.Name;
                }
                //wrap panel
                if (lastClickedItem == 2) {
                    // Removing the panel also removes its text child, because the child lives
                    // inside it.
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Remove(wrapPanel);
                        }
                    }
                    itemName = wrapPanel.Name;
                }
                //rectangle
                if (lastClickedItem == 3) {
                    // A rectangle has no child, so only the shape itself is removed.
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Remove(rect);
                        }
                    }
                    itemName = rect.Name;
                }
                //webPage
                if (lastClickedItem == 4) {
                    // This branch serves web pages, YouTube players and videos alike, since all of
                    // them are Borders.
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) {
                                //dispose webbrowser if deleted
                                foreach (WebBrowser web in FindVisualChildren<WebBrowser>(border)) {
                                    // The browser is disposed before removal to release the hosted
                                    // browser window.
                                    web.Dispose();
                                }
                                pageChild.Children.Remove(border);
                            }
                        }
                    }
                    itemName = border.Name;
                }
                //map
                if (lastClickedItem == 5) {
                    // Maps are removed the same way as the other kinds.
                    foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                        if (pageChild.Tag != null) {
                            if (pageChild.Tag.ToString() == activePageTag) pageChild.Children.Remove(map);
                        }
                    }
                    itemName = map.Name;
                }
                // Hiding the panels also hides the selection rectangle, which blocks a second
                // delete of the same item.
                CollapseAllPropPanels();
                try {
                    // Rows in both tables are matched by the item's name, which is passed as a
                    // parameter. Any database error is swallowed, so the item still disappears
                    // from the page even when its rows remain.
                    using (SQLiteConnection conn = new SQLiteConnection("data source=" + connectionString)) {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        conn.Open();
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@item", itemName);
                        cmd.CommandText = "DELETE FROM [Prop] WHERE Item=@item";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE FROM [Lines] WHERE Item=@item";
                        cmd.ExecuteNonQuery();
                    }
                } catch {
                    //ignored
                }
            } else {
                return;
            }
        }

        private void btnDeleteItem_Click(object sender, RoutedEventArgs e) {
            // A visible selection rectangle is the sign that an item is selected.
            // CollapseAllPropPanels hides it after a delete or a page switch.
            if (rectangle.Visibility == Visibility.Visible) {
                DeleteItem();
            } else {
                return;
            }
        }

        /// <summary>
        /// Called on every new selection, on every page switch and after a delete. item_MouseDown
        /// relies on it to start from a clean panel set.
        /// </summary>
        private void CollapseAllPropPanels() {
            pnlPropType.Visibility = Visibility.Collapsed;
            pnlPropText.Visibility = Visibility.Collapsed;
            pnlPropTextMulti.Visibility = Visibility.Collapsed;
            pnlPropBindText.Visibility = Visibility.Collapsed;
            pnlPropTime.Visibility = Visibility.Collapsed;
            pnlPropSlideSpeed.Visibility = Visibility.Collapsed;
            pnlPropMulti.Visibility = Visibility.Collapsed;
            pnlPropImageSequence.Visibility = Visibility.Collapsed;
            pnlPropImageSeqChange.Visibility = Visibility.Collapsed;
            pnlPropVideoPreview.Visibility = Visibility.Collapsed;
            pnlPropInputText.Visibility = Visibility.Collapsed;
            pnlPropFont.Visibility = Visibility.Collapsed;
            pnlPropFontFamily.Visibility = Visibility.Collapsed;
            pnlPropTextStyle.Visibility = Visibility.Collapsed;
            pnlPropStroke.Visibility = Visibility.Collapsed;
            pnlPropBackColor.Visibility = Visibility.Collapsed;
            pnlPropForeColor.Visibility = Visibility.Collapsed;
            pnlPropImage.Visibility = Visibility.Collapsed;
            pnlPropMap.Visibility = Visibility.Collapsed;
            pnlPropPosition.Visibility = Visibility.Collapsed;
            pnlPropSize.Visibility = Visibility.Collapsed;
            pnlPropZIndex.Visibility = Visibility.Collapsed;
            pnlPropDeleteItem.Visibility = Visibility.Collapsed;
            pnlPropWebPage.Visibility = Visibility.Collapsed;
            pnlPropYoutubeInfo.Visibility = Visibility.Collapsed;
            // Hidden, not collapsed, for the selection rectangle and handle: they keep their place
            // in layout, and item_MouseDown only has to make them visible again.
            rectangle.Visibility = Visibility.Hidden;
            buttonResize.Visibility = Visibility.Hidden;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e) {
            // Each help button carries its message text in its Tag.
            Button btn = (Button)sender;
            pnlMessage.Visibility = Visibility.Visible;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;
            txtMessage.Text = btn.Tag.ToString();
            //Disable drawing area
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                // Borders are hidden for the same reason as in addInputText_Click: the hosted
                // browser would otherwise draw over the message.
                foreach (Border border in FindVisualChildren<Border>(pageChild)) {
                    border.Visibility = Visibility.Hidden;
                }
            }
        }

        private void btnMessageClose_Click(object sender, RoutedEventArgs e) {
            MessageClose();
        }

        private void MessageClose() {
            // Closes the help message, the input-text message and the about panel together,
            // whichever of them was open.
            pnlMessage.Visibility = Visibility.Hidden;
            pnlMessageInputText.Visibility = Visibility.Hidden;
            pnlAboutRegister.Visibility = Visibility.Hidden;
            pnlMain.IsEnabled = true;
            pnlMain.Opacity = 1;
            //Enable drawing area
            foreach (Grid pageChild in FindVisualChildren<Grid>(pnlPages)) {
                foreach (Border border in FindVisualChildren<Border>(pageChild)) {
                    border.Visibility = Visibility.Visible;
                    // In display mode, browsers get a one-pixel margin instead of the 20-pixel
                    // designer frame.
                    if (playing) {
                        foreach (WebBrowser web in FindVisualChildren<WebBrowser>(pageChild)) {
                            web.Margin = new Thickness(1, 1, 1, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the page check boxes. The sender's Tag picks both the page button and the
        /// interval box that share that Tag.
        /// </summary>
        private void chkPage2_Checked(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            foreach (Button pageChild in FindVisualChildren<Button>(pnlPageButtons)) {
                if (chk.Tag.ToString() == pageChild.Tag.ToString()) {
                    pageChild.IsEnabled = true;
                    // Enabling any page makes automatic page changing available, but its panel is
                    // enabled only if changing is already checked.
                    chkChangePages.IsEnabled = true;
                    if (chkChangePages.IsChecked == true) pnlChangePages.IsEnabled = true;
                }
            }
            foreach (TextBox pageChild in FindVisualChildren<TextBox>(pnlChangePages)) {
                if (chk.Tag.ToString() == pageChild.Tag.ToString()) {
                    pageChild.IsEnabled = true;
                }
            }
        }

        private void chkPage2_Unchecked(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            foreach (Button pageChild in FindVisualChildren<Button>(pnlPageButtons)) {
                if (chk.Tag.ToString() == pageChild.Tag.ToString()) {
                    pageChild.IsEnabled = false;
                    // When pages 2 to 5 are all off, only page 1 remains, so automatic changing is
                    // switched off and unchecked.
                    if (btnPage2.IsEnabled == false & btnPage3.IsEnabled == false & btnPage4.IsEnabled == false & btnPage5.IsEnabled == false) {
                        chkChangePages.IsEnabled = false;
                        chkChangePages.IsChecked = false;
                        pnlChangePages.IsEnabled = false;
                    }
                }
            }
            foreach (TextBox pageChild in FindVisualChildren<TextBox>(pnlChangePages)) {
                if (chk.Tag.ToString() == pageChild.Tag.ToString()) {
                    pageChild.IsEnabled = false;
                }
            }
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject {
            // The search is lazy and depth-first: each child is yielded before its own children,
            // and matches are searched into as well. A null root yields nothing. Only elements in
            // the visual tree are found.
            if (depObj != null) {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T) {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child)) {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void btnPage1_Click(object sender, RoutedEventArgs e) {
            // Each page button shows its own grid, hides the other four, and sets activePageTag,
            // which every add and delete method uses to find the grid.
            txtActivePage.Text = "Page 1";
            pnlPage1.Visibility = Visibility.Visible;
            pnlPage2.Visibility = Visibility.Hidden;
            pnlPage3.Visibility = Visibility.Hidden;
            pnlPage4.Visibility = Visibility.Hidden;
            pnlPage5.Visibility = Visibility.Hidden;
            activePageTag = "1";
            btnActivePageBackcolor.Background = pnlPage1.Background;
            // The selection belongs to the page just left, so its panels are cleared.
            CollapseAllPropPanels();
        }

        private void btnPage2_Click(object sender, RoutedEventArgs e) {
            // The same switch, for page 2.
            txtActivePage.Text = "Page 2";
            pnlPage1.Visibility = Visibility.Hidden;
            pnlPage2.Visibility = Visibility.Visible;
            pnlPage3.Visibility = Visibility.Hidden;
            pnlPage4.Visibility = Visibility.Hidden;
            pnlPage5.Visibility = Visibility.Hidden;
            activePageTag = "2";
            btnActivePageBackcolor.Background = pnlPage2.Background;
            CollapseAllPropPanels();
        }

        private void btnPage3_Click(object sender, RoutedEventArgs e) {
            // The same switch, for page 3.
            txtActivePage.Text = "Page 3";
            pnlPage1.Visibility = Visibility.Hidden;
            pnlPage2.Visibility = Visibility.Hidden;
            pnlPage3.Visibility = Visibility.Visible;
            pnlPage4.Visibility = Visibility.Hidden;
            pnlPage5.Visibility = Visibility.Hidden;
            activePageTag = "3";
            btnActivePageBackcolor.Background = pnlPage3.Background;
            CollapseAllPropPanels();
        }

        private void btnPage4_Click(object sender, RoutedEventArgs e) {
            // The same switch, for page 4.
            txtActivePage.Text = "Page 4";
            pnlPage1.Visibility = Visibility.Hidden;
            pnlPage2.Visibility = Visibility.Hidden;
            pnlPage3.Visibility = Visibility.Hidden;
            pnlPage4.Visibility = Visibility.Visible;
            pnlPage5.Visibility = Visibility.Hidden;
            activePageTag = "4";
            btnActivePageBackcolor.Background = pnlPage4.Background;
            CollapseAllPropPanels();
        }

        private void btnPage5_Click(object sender, RoutedEventArgs e) {
            // The same switch, for page 5.
            txtActivePage.Text = "Page 5";
            pnlPage1.Visibility = Visibility.Hidden;
            pnlPage2.Visibility = Visibility.Hidden;
            pnlPage3.Visibility = Visibility.Hidden;
            pnlPage4.Visibility = Visibility.Hidden;
            pnlPage5.Visibility = Visibility.Visible;
            activePageTag = "5";
            btnActivePageBackcolor.Background = pnlPage5.Background;
            CollapseAllPropPanels();
        }

        private void txtTextPropEditText_TextChanged(object sender, TextChangedEventArgs e) {
            // TextChanged can fire while the XAML is still being built, before the window has
            // loaded.
            if (windowsLoaded) {
                if (lastClickedItem == 0) textBlock.Text = txtTextPropEditText.Text;
                if (lastClickedItem == 2) {
                    foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                        subElement.Text = txtTextPropEditTextMulti.Text;
                    }
                }
            }
        }

        private void btnTextPropSetFontSize_Click(object sender, RoutedEventArgs e) {
            double sFontSize;
            // Text that is not a number is ignored, and so is any size outside the open range 8 to
            // 500. For example, "8" and "500" are ignored, while "9" is applied.
            if (double.TryParse(txtTextPropSetFontSize.Text, out sFontSize)) {
                if (sFontSize > 8 & sFontSize < 500) {
                    if (lastClickedItem == 0) {
                        textBlock.FontSize = sFontSize;
                        setRectangleToText = true; //for autobinding rectangle size to text on play
                    }
                    // For multi-line and sliding texts the size goes to the TextBlock inside the
                    // panel, and the panel keeps its frame size.
                    if (lastClickedItem == 2) {
                        foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                            subElement.FontSize = sFontSize;
                        }
                    }
                }
            }
        }

        private void btnItalic_Click(object sender, RoutedEventArgs e) {
            // The style buttons act on the last selected wrap panel, writing the style flag into
            // the child's Tag as well as applying it.
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[3] = "True";
                subElement.FontStyle = FontStyles.Italic;
            }
        }

        private void btnUnderline_Click(object sender, RoutedEventArgs e) {
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[4] = "True";
                // Slot 4 records underline so the style can be stored with the text.
                subElement.TextDecorations = TextDecorations.Underline;
            }
        }

        private void btnResetFontStyle_Click(object sender, RoutedEventArgs e) {
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[3] = "";
                ((String[])subElement.Tag)[4] = "";
                // Both flags are emptied along with the visible styles, so stored and shown state
                // agree.
                subElement.FontStyle = FontStyles.Normal;
                subElement.TextDecorations = null;
            }
        }

        private void btnLeftAlignment_Click(object sender, RoutedEventArgs e) {
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[5] = "";
                // An empty slot 5 stands for left alignment, the default.
                subElement.TextAlignment = TextAlignment.Left;
            }
        }

        private void btnStretchAlignment_Click(object sender, RoutedEventArgs e) {
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[5] = "1";
                // Slot 5 "1" stands for justified text.
                subElement.TextAlignment = TextAlignment.Justify;
            }
        }

        private void btnRightAlignment_Click(object sender, RoutedEventArgs e) {
            foreach (TextBlock subElement in FindVisualChildren<TextBlock>(wrapPanel)) {
                ((String[])subElement.Tag)[5] = "2";
                // Slot 5 "2" stands for right alignment.
                subElement.TextAlignment = TextAlignment.Right;
            }
        }
    }
}
