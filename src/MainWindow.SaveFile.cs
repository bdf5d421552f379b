/*
 * Persists the signage layout shown in the window to a SQLite database, and resets the window for
 * a new layout. SaveFile opens one connection and writes the single page-settings row and the last
 * item id. It then walks every Grid under pnlPages and, for each element kind recognised by its
 * Uid, inserts or updates a Prop row keyed by the element's Name, rewriting its Lines rows where
 * the element keeps a list. Per-element settings that are not plain control properties travel in a
 * string[] held in the control's Tag, whose slot layout differs by kind; the slide speed handler
 * writes slot 0 of that array. PrepareNew clears the page grids and restores page colours,
 * visibility and page-change settings to their starting values.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Media.Animation;
using Microsoft.Maps.MapControl.WPF;

namespace DigitalSignage
{
    public partial class MainWindow
    {
        /// <summary>
        /// Gate for cboxSlideSpeed_SelectionChanged: it starts false and becomes true on the first
        /// mouse move over the combo box. Nothing in this file sets it back to false, so once armed
        /// it stays armed. Selection changes made before the mouse moves over the box, such as ones
        /// set from code, therefore leave the Tag speed slots untouched.
        /// </summary>
        private bool cboxSlideSpeedActivate;

        //Save to database
        private void SaveFile()
        {
            // The connection string is built by putting "data source=" in front of
            // connectionString, so that field must hold only the database path. The using block
            // closes the connection on every exit, including when a statement throws part-way
            // through the save.
            using (var connection = new SQLiteConnection("data source=" + connectionString))
            {
                // A single command object is reused for every statement in the save. SetCommand
                // replaces its text and parameters before each use, so the order is always
                // SetCommand, then ExecuteScalar or ExecuteNonQuery.
                var command = new SQLiteCommand(connection);

                // Each statement below runs on its own with no enclosing transaction. If one
                // fails, the rows already written stay in the database, and txtSaved is not shown.
                connection.Open();

                // Every statement is plain SQL text. All values reach it as named parameters,
                // never by string concatenation.
                command.CommandType = CommandType.Text;

                //Check if this is a new file by seeing if the pages table has data
                SetCommand(command, "SELECT COUNT(*) FROM Pages WHERE Item='Page'");
                // The Pages table holds one settings row marked Item='Page'. A count of 0 means no
                // row exists yet, so it is inserted; otherwise the existing row is overwritten.
                // Both branches bind the same fifteen values in the same order: five page
                // background brushes, four page-enabled flags, the change-pages flag, and five
                // per-page intervals. A nullable IsChecked with no value becomes an empty string
                // rather than True or False.
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    //Insert
                    SetCommand(command, "INSERT INTO [Pages] (Item, B1, B2, B3, B4, B5, Page2, Page3, Page4, Page5, Timer, Show1, Show2, Show3, Show4, Show5) VALUES ('Page', @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                    pnlPage1.Background.ToString(),
                    pnlPage2.Background.ToString(),
                    pnlPage3.Background.ToString(),
                    pnlPage4.Background.ToString(),
                    pnlPage5.Background.ToString(),
                    chkPage2.IsChecked.ToString(),
                    chkPage3.IsChecked.ToString(),
                    chkPage4.IsChecked.ToString(),
                    chkPage5.IsChecked.ToString(),
                    chkChangePages.IsChecked.ToString(),
                    changePagesInterval1.ToString(),
                    changePagesInterval2.ToString(),
                    changePagesInterval3.ToString(),
                    changePagesInterval4.ToString(),
                    changePagesInterval5.ToString());
                    // The interval values come from the changePagesInterval fields, not from the
                    // text boxes. They therefore hold whatever those fields held when the save
                    // ran, for example 10 after PrepareNew.
                    command.ExecuteNonQuery();
                }
                else
                {
                    //Update
                    SetCommand(command, "UPDATE [Pages] SET B1=@p0, B2=@p1, B3=@p2, B4=@p3, B5=@p4, Page2=@p5, Page3=@p6, Page4=@p7, Page5=@p8, Timer=@p9, Show1=@p10, Show2=@p11, Show3=@p12, Show4=@p13, Show5=@p14 WHERE Item='Page'",
                    pnlPage1.Background.ToString(),
                    pnlPage2.Background.ToString(),
                    pnlPage3.Background.ToString(),
                    pnlPage4.Background.ToString(),
                    pnlPage5.Background.ToString(),
                    chkPage2.IsChecked.ToString(),
                    chkPage3.IsChecked.ToString(),
                    chkPage4.IsChecked.ToString(),
                    chkPage5.IsChecked.ToString(),
                    chkChangePages.IsChecked.ToString(),
                    changePagesInterval1.ToString(),
                    changePagesInterval2.ToString(),
                    changePagesInterval3.ToString(),
                    changePagesInterval4.ToString(),
                    changePagesInterval5.ToString());
                    // The WHERE Item='Page' filter touches only the settings row. Any other rows
                    // in Pages are left alone.
                    command.ExecuteNonQuery();
                }

                //Update last item id in settings table
                SetCommand(command, "UPDATE [Settings] SET Value=@p0 WHERE Key='LastItem'", lastItemID.ToString());
                // Stores lastItemID in the Settings row whose Key is 'LastItem'. This is an UPDATE
                // only, so if that row does not exist, nothing is written and no error is raised.
                command.ExecuteNonQuery();

                //Loop through each page grid
                foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
                {
                    //Save text hanging outside wrappanel
                    foreach (TextBlock textBlock in FindVisualChildren<TextBlock>(grid))
                    {
                        // Plain text and input text share one Prop layout. Tag[1] is saved as
                        // BindText and Tag[2] as BindFile, so these text blocks must carry a
                        // string[] of at least three entries or the cast or index throws. The
                        // parent's Name is saved so the element can be placed back on the same
                        // page grid.
                        if (textBlock.Uid == "text" || textBlock.Uid == "inputText")
                        {
                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", textBlock.Name);
                            // Elements are matched across saves only by Name. Renaming an element
                            // inserts a new row and leaves the old row in Prop.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, Backcolor, Forecolor, PositionX, PositionY, Text, FontFamily, FontSize, ZIndex, BindText, BindFile) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
                                textBlock.Name,
                                textBlock.Uid,
                                textBlock.Parent.GetValue(NameProperty),
                                textBlock.Background.ToString(),
                                textBlock.Foreground.ToString(),
                                textBlock.Margin.Left.ToString(),
                                textBlock.Margin.Top.ToString(),
                                textBlock.Text,
                                textBlock.FontFamily.ToString(),
                                textBlock.FontSize.ToString(),
                                textBlock.GetValue(Panel.ZIndexProperty).ToString(),
                                ((string[])textBlock.Tag)[1],
                                ((string[])textBlock.Tag)[2]);
                                // Margin.Left and Margin.Top are stored as PositionX and
                                // PositionY. Position is therefore expressed as a margin offset
                                // inside the parent grid.
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, Backcolor=@p1, Forecolor=@p2, PositionX=@p3, PositionY=@p4, Text=@p5, FontFamily=@p6, FontSize=@p7, ZIndex=@p8, BindText=@p9, BindFile=@p10 WHERE Item=@p11",
                                textBlock.Parent.GetValue(NameProperty),
                                textBlock.Background.ToString(),
                                textBlock.Foreground.ToString(),
                                textBlock.Margin.Left.ToString(),
                                textBlock.Margin.Top.ToString(),
                                textBlock.Text,
                                textBlock.FontFamily.ToString(),
                                textBlock.FontSize.ToString(),
                                textBlock.GetValue(Panel.ZIndexProperty).ToString(),
                                ((string[])textBlock.Tag)[1],
                                ((string[])textBlock.Tag)[2],
                                textBlock.Name);
                                command.ExecuteNonQuery();
                            }
                        }

                        //Save flashing text
                        if (textBlock.Uid == "flashing")
                        {
                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", textBlock.Name);
                            // Flashing text stores Tag[0] as Timer, and the Text column is not
                            // written for this kind. The text shown comes from the Lines rows
                            // written just below.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, Backcolor, Forecolor, PositionX, PositionY, FontFamily, FontSize, ZIndex, Timer) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                                textBlock.Name,
                                "flashing",
                                textBlock.Parent.GetValue(NameProperty),
                                textBlock.Background.ToString(),
                                textBlock.Foreground.ToString(),
                                textBlock.Margin.Left.ToString(),
                                textBlock.Margin.Top.ToString(),
                                textBlock.FontFamily.ToString(),
                                textBlock.FontSize.ToString(),
                                textBlock.GetValue(Panel.ZIndexProperty).ToString(),
                                ((string[])textBlock.Tag)[0]);
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, Backcolor=@p1, Forecolor=@p2, PositionX=@p3, PositionY=@p4, FontFamily=@p5, FontSize=@p6, ZIndex=@p7, Timer=@p8 WHERE Item=@p9",
                                textBlock.Parent.GetValue(NameProperty),
                                textBlock.Background.ToString(),
                                textBlock.Foreground.ToString(),
                                textBlock.Margin.Left.ToString(),
                                textBlock.Margin.Top.ToString(),
                                textBlock.FontFamily.ToString(),
                                textBlock.FontSize.ToString(),
                                textBlock.GetValue(Panel.ZIndexProperty).ToString(),
                                ((string[])textBlock.Tag)[0],
                                textBlock.Name);
                                command.ExecuteNonQuery();
                            }

                            // Deleting all of the element's Lines rows before reinserting makes
                            // the table match the current Tag exactly. A line cleared in the
                            // editor therefore disappears instead of lingering from an earlier
                            // save.
                            SetCommand(command, "DELETE FROM [Lines] WHERE Item=@p0", textBlock.Name);
                            command.ExecuteNonQuery();

                            // Slots 3 through 12 inclusive hold up to ten lines, so the Tag array
                            // needs at least thirteen entries. Slots 1 and 2 are not read for
                            // flashing text.
                            for (int i = 3; i <= 12; i++)
                            {
                                // Empty slots are skipped, so no blank Lines rows are written. For
                                // example, if slots 3 and 4 hold text and 5 through 12 are empty,
                                // exactly two rows are inserted, in slot order.
                                if (((string[])textBlock.Tag)[i] != "")
                                {
                                    SetCommand(command, "INSERT INTO [Lines] (Item, Line) " +
                                    "VALUES (@p0, @p1)",
                                    textBlock.Name,
                                    ((string[])textBlock.Tag)[i]);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    //Save textSlideShow and multiLineTextSlideShow
                    foreach (WrapPanel wrapPanel in FindVisualChildren<WrapPanel>(grid))
                    {
                        foreach (TextBlock textBlock in FindVisualChildren<TextBlock>(wrapPanel))
                        {
                            // Sliding and multi-line text are keyed by the wrap panel's Name, not
                            // the text block's. Position, size, background and z-order come from
                            // the wrap panel, while font, foreground and text come from the text
                            // block. If one wrap panel held several matching text blocks, each
                            // would write the same Prop row and the last one visited would win.
                            if (textBlock.Uid == "sliding")
                            {
                                //Check if this is a new file by seeing if the prop table has this item
                                SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", wrapPanel.Name);
                                // Tag[0] is saved as Speed; this is the slot
                                // cboxSlideSpeed_SelectionChanged overwrites. Tag[1] and Tag[2]
                                // are the bind values, as for plain text. Width and Height of the
                                // wrap panel become SizeW and SizeH; an unset size converts to the
                                // string NaN.
                                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                                {
                                    //Insert
                                    SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, Backcolor, Forecolor, PositionX, PositionY, FontFamily, FontSize, ZIndex, Speed, Text, SizeW, SizeH, BindText, BindFile) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)",
                                    wrapPanel.Name,
                                    textBlock.Uid,
                                    wrapPanel.Parent.GetValue(NameProperty),
                                    wrapPanel.Background.ToString(),
                                    textBlock.Foreground.ToString(),
                                    wrapPanel.Margin.Left.ToString(),
                                    wrapPanel.Margin.Top.ToString(),
                                    textBlock.FontFamily.ToString(),
                                    textBlock.FontSize.ToString(),
                                    wrapPanel.GetValue(Panel.ZIndexProperty).ToString(),
                                    ((string[])textBlock.Tag)[0],
                                    textBlock.Text,
                                    wrapPanel.Width.ToString(),
                                    wrapPanel.Height.ToString(),
                                    ((string[])textBlock.Tag)[1],
                                    ((string[])textBlock.Tag)[2]);
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    //Update
                                    SetCommand(command, "UPDATE [Prop] SET Parent=@p0, Backcolor=@p1, Forecolor=@p2, PositionX=@p3, PositionY=@p4, FontFamily=@p5, FontSize=@p6, ZIndex=@p7, Speed=@p8, Text=@p9, SizeW=@p10, SizeH=@p11, BindText=@p12, BindFile=@p13 WHERE Item=@p14",
                                    wrapPanel.Parent.GetValue(NameProperty),
                                    wrapPanel.Background.ToString(),
                                    textBlock.Foreground.ToString(),
                                    wrapPanel.Margin.Left.ToString(),
                                    wrapPanel.Margin.Top.ToString(),
                                    textBlock.FontFamily.ToString(),
                                    textBlock.FontSize.ToString(),
                                    wrapPanel.GetValue(Panel.ZIndexProperty).ToString(),
                                    ((string[])textBlock.Tag)[0],
                                    textBlock.Text,
                                    wrapPanel.Width.ToString(),
                                    wrapPanel.Height.ToString(),
                                    ((string[])textBlock.Tag)[1],
                                    ((string[])textBlock.Tag)[2],
                                    wrapPanel.Name);
                                    command.ExecuteNonQuery();
                                }
                            }

                            //Save MultiLineTextSlideShow
                            if (textBlock.Uid == "multiLineText")
                            {
                                //Check if this is a new file by seeing if the prop table has this item
                                SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", wrapPanel.Name);
                                // Multi-line text uses the sliding layout plus three more slots.
                                // Tag[3] is saved as Italic, Tag[4] as Underline and Tag[5] as
                                // Alignment, so its Tag needs at least six entries.
                                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                                {
                                    //Insert
                                    SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, Backcolor, Forecolor, PositionX, PositionY, FontFamily, FontSize, ZIndex, Speed, Text, SizeW, SizeH, BindText, BindFile, Italic, Underline, Alignment) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18)",
                                    wrapPanel.Name,
                                    textBlock.Uid,
                                    wrapPanel.Parent.GetValue(NameProperty),
                                    wrapPanel.Background.ToString(),
                                    textBlock.Foreground.ToString(),
                                    wrapPanel.Margin.Left.ToString(),
                                    wrapPanel.Margin.Top.ToString(),
                                    textBlock.FontFamily.ToString(),
                                    textBlock.FontSize.ToString(),
                                    wrapPanel.GetValue(Panel.ZIndexProperty).ToString(),
                                    ((string[])textBlock.Tag)[0],
                                    textBlock.Text,
                                    wrapPanel.Width.ToString(),
                                    wrapPanel.Height.ToString(),
                                    ((string[])textBlock.Tag)[1],
                                    ((string[])textBlock.Tag)[2],
                                    ((string[])textBlock.Tag)[3],
                                    ((string[])textBlock.Tag)[4],
                                    ((string[])textBlock.Tag)[5]);
                                    // The Uid is stored as ItemType, so the same column tells
                                    // sliding and multi-line rows apart when they are read back.
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    //Update
                                    SetCommand(command, "UPDATE [Prop] SET Parent=@p0, Backcolor=@p1, Forecolor=@p2, PositionX=@p3, PositionY=@p4, FontFamily=@p5, FontSize=@p6, ZIndex=@p7, Speed=@p8, Text=@p9, SizeW=@p10, SizeH=@p11, BindText=@p12, BindFile=@p13, Italic=@p14, Underline=@p15, Alignment=@p16 WHERE Item=@p17",
                                    wrapPanel.Parent.GetValue(NameProperty),
                                    wrapPanel.Background.ToString(),
                                    textBlock.Foreground.ToString(),
                                    wrapPanel.Margin.Left.ToString(),
                                    wrapPanel.Margin.Top.ToString(),
                                    textBlock.FontFamily.ToString(),
                                    textBlock.FontSize.ToString(),
                                    wrapPanel.GetValue(Panel.ZIndexProperty).ToString(),
                                    ((string[])textBlock.Tag)[0],
                                    textBlock.Text,
                                    wrapPanel.Width.ToString(),
                                    wrapPanel.Height.ToString(),
                                    ((string[])textBlock.Tag)[1],
                                    ((string[])textBlock.Tag)[2],
                                    ((string[])textBlock.Tag)[3],
                                    ((string[])textBlock.Tag)[4],
                                    ((string[])textBlock.Tag)[5],
                                    wrapPanel.Name);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    //Save images and image slide shows
                    foreach (Image image in FindVisualChildren<Image>(grid))
                    {
                        // Image sequences store Tag[0] as Timer and, like flashing text, keep
                        // their entries in Lines slots 3 through 12. The single image source is
                        // not stored for this kind.
                        if (image.Uid == "imageSequence")
                        {
                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", image.Name);
                            // Unlike the text kinds, image rows write no colour or font columns.
                            // Those columns keep whatever value they already had, or their table
                            // default on insert.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, ZIndex, SizeW, SizeH, Timer) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                                image.Name,
                                "imageSequence",
                                image.Parent.GetValue(NameProperty),
                                image.Margin.Left.ToString(),
                                image.Margin.Top.ToString(),
                                image.GetValue(Panel.ZIndexProperty).ToString(),
                                image.Width.ToString(),
                                image.Height.ToString(),
                                ((string[])image.Tag)[0]);
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, ZIndex=@p3, SizeW=@p4, SizeH=@p5, Timer=@p6 WHERE Item=@p7",
                                image.Parent.GetValue(NameProperty),
                                image.Margin.Left.ToString(),
                                image.Margin.Top.ToString(),
                                image.GetValue(Panel.ZIndexProperty).ToString(),
                                image.Width.ToString(),
                                image.Height.ToString(),
                                ((string[])image.Tag)[0],
                                image.Name);
                                command.ExecuteNonQuery();
                            }

                            // The sequence's Lines rows are cleared and rewritten on every save
                            // for the same reason as for flashing text.
                            SetCommand(command, "DELETE FROM [Lines] WHERE Item=@p0", image.Name);
                            command.ExecuteNonQuery();

                            // Same rule as flashing text: the Tag needs at least thirteen entries,
                            // and only non-empty slots 3 through 12 become rows.
                            for (int i = 3; i <= 12; i++)
                            {
                                if (((string[])image.Tag)[i] != "")
                                {
                                    SetCommand(command, "INSERT INTO [Lines] (Item, Line) " +
                                    "VALUES (@p0, @p1)",
                                    image.Name,
                                    ((string[])image.Tag)[i]);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        else if (image.Uid == "image")
                        {
                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", image.Name);
                            // A single image stores its Source converted to a string as ImagePath.
                            // That string is what identifies the picture when the layout is loaded
                            // again.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, ZIndex, SizeW, SizeH, ImagePath) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                                image.Name,
                                "image",
                                image.Parent.GetValue(NameProperty),
                                image.Margin.Left.ToString(),
                                image.Margin.Top.ToString(),
                                image.GetValue(Panel.ZIndexProperty).ToString(),
                                image.Width.ToString(),
                                image.Height.ToString(),
                                image.Source.ToString());
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, ZIndex=@p3, SizeW=@p4, SizeH=@p5, ImagePath=@p6 WHERE Item=@p7",
                                image.Parent.GetValue(NameProperty),
                                image.Margin.Left.ToString(),
                                image.Margin.Top.ToString(),
                                image.GetValue(Panel.ZIndexProperty).ToString(),
                                image.Width.ToString(),
                                image.Height.ToString(),
                                image.Source.ToString(),
                                image.Name);
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    //Save rectangles
                    foreach (System.Windows.Shapes.Rectangle rectangle in FindVisualChildren<System.Windows.Shapes.Rectangle>(grid))
                    {
                        // Only rectangles whose Uid is "rectangle" are saved, so other Rectangle
                        // shapes in the grid are ignored. Fill is saved as Backcolor and Stroke as
                        // Forecolor.
                        if (rectangle.Uid == "rectangle")
                        {
                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", rectangle.Name);
                            // The rectangle row reuses the same column names as text, so Backcolor
                            // and Forecolor here mean fill and outline.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, ZIndex, SizeW, SizeH, Backcolor, Forecolor) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                                rectangle.Name,
                                "rectangle",
                                rectangle.Parent.GetValue(NameProperty),
                                rectangle.Margin.Left.ToString(),
                                rectangle.Margin.Top.ToString(),
                                rectangle.GetValue(Panel.ZIndexProperty).ToString(),
                                rectangle.Width.ToString(),
                                rectangle.Height.ToString(),
                                rectangle.Fill.ToString(),
                                rectangle.Stroke.ToString());
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, ZIndex=@p3, SizeW=@p4, SizeH=@p5, Backcolor=@p6, Forecolor=@p7 WHERE Item=@p8",
                                rectangle.Parent.GetValue(NameProperty),
                                rectangle.Margin.Left.ToString(),
                                rectangle.Margin.Top.ToString(),
                                rectangle.GetValue(Panel.ZIndexProperty).ToString(),
                                rectangle.Width.ToString(),
                                rectangle.Height.ToString(),
                                rectangle.Fill.ToString(),
                                rectangle.Stroke.ToString(),
                                rectangle.Name);
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    //Save webPages
                    foreach (Border border in FindVisualChildren<Border>(grid))
                    {
                        // Web pages and YouTube frames share one layout, and the border's Uid is
                        // written as ItemType to tell them apart. The row is keyed by the border,
                        // while the address and refresh setting come from the browser inside it.
                        if (border.Uid == "webPage" || border.Uid == "youtube")
                        {
                            // The Prop row is written once for each WebBrowser found in the
                            // border. With one browser per border, that is a single row; with
                            // more, the last browser's Tag wins. The browser's Tag[0] is saved as
                            // WebPath and Tag[1] as RefreshWeb.
                            foreach (WebBrowser webBrowser in FindVisualChildren<WebBrowser>(border))
                            {
                                //Check if this is a new file by seeing if the prop table has this item
                                SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", border.Name);
                                // No ZIndex is written for web elements, so their stacking order
                                // is not persisted by this save.
                                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                                {
                                    //Insert
                                    SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, SizeW, SizeH, Backcolor, WebPath, RefreshWeb) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                                    border.Name,
                                    border.Uid,
                                    border.Parent.GetValue(NameProperty),
                                    border.Margin.Left.ToString(),
                                    border.Margin.Top.ToString(),
                                    border.Width.ToString(),
                                    border.Height.ToString(),
                                    border.Background.ToString(),
                                    ((string[])webBrowser.Tag)[0],
                                    ((string[])webBrowser.Tag)[1]);
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    //Update
                                    SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, SizeW=@p3, SizeH=@p4, Backcolor=@p5, WebPath=@p6, RefreshWeb=@p7 WHERE Item=@p8",
                                    border.Parent.GetValue(NameProperty),
                                    border.Margin.Left.ToString(),
                                    border.Margin.Top.ToString(),
                                    border.Width.ToString(),
                                    border.Height.ToString(),
                                    border.Background.ToString(),
                                    ((string[])webBrowser.Tag)[0],
                                    ((string[])webBrowser.Tag)[1],
                                    border.Name);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    //Save maps
                    foreach(Map map in FindVisualChildren<Map>(grid))
                    {
                        // Maps are the only kind that normalise numbers before storing them.
                        // Latitude, longitude and zoom are turned into strings with a dot as the
                        // decimal separator.
                        if (map.Uid == "map")
                        {
                            //Dot or comma makes difference in database
                            string lat = map.Center.Latitude.ToString();
                            // double.ToString uses the current culture. On a system whose decimal
                            // separator is a comma, a latitude like 52,37 comes out with a comma
                            // instead of a dot.
                            string lon = map.Center.Longitude.ToString();
                            // Zoom is a double as well, so a fractional level such as 12,5 gets
                            // the same treatment as the coordinates.
                            string zoom = map.ZoomLevel.ToString();

                            // Replacing the comma gives 52.37 whatever the machine's culture. Rows
                            // written on comma and dot systems then read back alike.
                            if (lat.Contains(","))
                                lat = lat.Replace(",", ".");

                            if (lon.Contains(","))
                                lon = lon.Replace(",", ".");

                            if (zoom.Contains(","))
                                zoom = zoom.Replace(",", ".");

                            //Check if this is a new file by seeing if the prop table has this item
                            SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", map.Name);
                            // Map rows store MapLat, MapLon and MapZoom from the normalised
                            // strings. Position and size go through plain ToString and are not
                            // normalised, so they still follow the current culture.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                            {
                                //Insert
                                SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, SizeW, SizeH, MapLat, MapLon, MapZoom) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                                map.Name,
                                "map",
                                map.Parent.GetValue(NameProperty),
                                map.Margin.Left.ToString(),
                                map.Margin.Top.ToString(),
                                map.Width.ToString(),
                                map.Height.ToString(),
                                lat,
                                lon,
                                zoom);
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                //Update
                                SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, SizeW=@p3, SizeH=@p4, MapLat=@p5, MapLon=@p6, MapZoom=@p7 WHERE Item=@p8",
                                map.Parent.GetValue(NameProperty),
                                map.Margin.Left.ToString(),
                                map.Margin.Top.ToString(),
                                map.Width.ToString(),
                                map.Height.ToString(),
                                lat,
                                lon,
                                zoom,
                                map.Name);
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    //Save videos
                    foreach (Border border in FindVisualChildren<Border>(grid))
                    {
                        // Videos are handled in a second pass over the borders, apart from web
                        // pages, and are keyed by the border's Name. Only position and size go to
                        // Prop; no colour, z-order or media source column is written for them.
                        if (border.Uid == "video")
                        {
                            // As with web pages, the Prop row and the Lines rows are written once
                            // for each MediaElement inside the border.
                            foreach (MediaElement mediaElement in FindVisualChildren<MediaElement>(border))
                            {
                                //Check if this is a new file by seeing if the prop table has this item
                                SetCommand(command, "SELECT COUNT(*) FROM Prop WHERE Item=@p0", border.Name);
                                // ItemType is taken from the border's Uid, which is always "video"
                                // inside this branch.
                                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                                {
                                    //Insert
                                    SetCommand(command, "INSERT INTO [Prop] (Item, ItemType, Parent, PositionX, PositionY, SizeW, SizeH) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                                    border.Name,
                                    border.Uid,
                                    border.Parent.GetValue(NameProperty),
                                    border.Margin.Left.ToString(),
                                    border.Margin.Top.ToString(),
                                    border.Width.ToString(),
                                    border.Height.ToString());
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    //Update
                                    SetCommand(command, "UPDATE [Prop] SET Parent=@p0, PositionX=@p1, PositionY=@p2, SizeW=@p3, SizeH=@p4 WHERE Item=@p5",
                                    border.Parent.GetValue(NameProperty),
                                    border.Margin.Left.ToString(),
                                    border.Margin.Top.ToString(),
                                    border.Width.ToString(),
                                    border.Height.ToString(),
                                    border.Name);
                                    command.ExecuteNonQuery();
                                }

                                // The video's list is replaced in full, so entries removed in the
                                // editor do not survive the save.
                                SetCommand(command, "DELETE FROM [Lines] WHERE Item=@p0", border.Name);
                                command.ExecuteNonQuery();

                                // Videos use slots 1 through 10 of the MediaElement's Tag, unlike
                                // the 3 through 12 used by flashing text and image sequences. That
                                // Tag therefore needs at least eleven entries, and slot 0 is not
                                // saved here.
                                for (int i = 1; i <= 10; i++)
                                {
                                    // Empty slots are skipped. For example, entries in slots 1, 2
                                    // and 7 produce three Lines rows in that order, and the gaps
                                    // are not recorded.
                                    if (((string[])mediaElement.Tag)[i] != "")
                                    {
                                        SetCommand(command, "INSERT INTO [Lines] (Item, Line) " +
                                        "VALUES (@p0, @p1)",
                                        border.Name,
                                        ((string[])mediaElement.Tag)[i]);
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
                // The saved indicator is shown only after every statement has run without
                // throwing. If any step fails, the exception leaves before this line and the
                // indicator stays as it was.
                txtSaved.Visibility = Visibility.Visible;
            }
        }

        //Set the command text and bind the values as parameters @p0, @p1, ...
        private static void SetCommand(SQLiteCommand command, string commandText, params object[] values)
        {
            // Parameters are cleared first because the command object is shared. Without this,
            // values from the previous statement would stay bound alongside the new ones.
            command.Parameters.Clear();
            // The text must use placeholders @p0 through @pN in step with the values passed. A
            // value with no matching placeholder is ignored by SQLite, and a placeholder with no
            // value binds as NULL.
            command.CommandText = commandText;
            // The position of each value decides its name. The first extra argument becomes @p0,
            // the second @p1, and so on; for example, in the Prop update for plain text,
            // textBlock.Name is the twelfth value and so becomes @p11 in the WHERE clause.
            for (int i = 0; i < values.Length; i++)
            {
                // Every value is bound as a string, so numbers, booleans and brushes all reach the
                // database as text in the current culture's format. Convert.ToString turns a null
                // value into an empty string, so a missing parent name is stored as empty text.
                command.Parameters.AddWithValue("@p" + i, Convert.ToString(values[i]));
            }
        }

        #region SlideSpeed

        //ComboBox slide speed activate
        private void cboxSlideSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The speed is written into the Tag only after the user has moved the mouse over the
            // combo box. Until then, selection changes have no effect on the elements.
            if (cboxSlideSpeedActivate)
            {
                // Every TextBlock found under the wrapPanel field gets the chosen value in Tag[0].
                // That is the slot SaveFile stores as Speed for sliding and multi-line text, so a
                // change here reaches the database on the next save.
                foreach (TextBlock textBlock in FindVisualChildren<TextBlock>(wrapPanel))
                {
                    ((string[])textBlock.Tag)[0] = cboxSlideSpeed.SelectedValue.ToString();              //Slide speed                                       
                }
            }
        }

        /// <summary>
        /// Any mouse movement over the combo box is enough to arm the speed handler.
        /// </summary>
        private void cboxSlideSpeed_MouseMove(object sender, MouseEventArgs e)
        {
            // Once set, the flag stays true for the rest of the session, because nothing in this
            // file clears it.
            cboxSlideSpeedActivate = true;
        }

        #endregion
        #region Menu

        //Menu new
        private void menuNew_Click(object sender, RoutedEventArgs e)
        {
            // The menu handler only delegates. The same reset can then be reached from elsewhere
            // in the window without going through the menu.
            PrepareNew();
        }

        /// <summary>
        /// Returns the editor to a blank five-page layout. It removes every element from the page
        /// grids and sets page colours, visibility, active page and page-change settings back to
        /// their starting values. It does not touch the database; the reset only reaches storage on
        /// the next SaveFile.
        /// </summary>
        private void PrepareNew()
        {
            //Remove all elements
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                //Dispose webBrowser
                foreach (Border border in FindVisualChildren<Border>(grid))
                {
                    // Browsers are disposed before the grid is cleared, because Clear only
                    // detaches them from the visual tree. The inner search covers the whole grid,
                    // so each browser is disposed once for every Border in that grid.
                    foreach (WebBrowser webBrowser in FindVisualChildren<WebBrowser>(grid))
                    {
                        // Dispose releases the browser's underlying native control, which removing
                        // it from the tree does not do.
                        webBrowser.Dispose();
                    }
                }
                // Clearing the grid removes all elements, and with them their Tag arrays. SaveFile
                // will therefore find nothing to write for this page.
                grid.Children.Clear();
            }

            //Reset pages
            pnlPage1.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFE3F2FD"));
            // Each page gets a fixed starting background written as an ARGB hex string. These
            // brushes are what SaveFile writes as B1 to B5 until the user changes them.
            pnlPage2.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFBBDEFB"));
            pnlPage3.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF90CAF9"));
            pnlPage4.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF64B5F6"));
            pnlPage5.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF42A5F5"));

            // Only pages 2 to 5 have enable check boxes; page 1 is always in use. All four are
            // unchecked, so a new layout starts with a single page.
            chkPage2.IsChecked =false;
            chkPage3.IsChecked = false;
            chkPage4.IsChecked = false;
            chkPage5.IsChecked = false;

            // Page 1 is made the only visible page, and its label is set to match.
            txtActivePage.Text = "Page 1";
            pnlPage1.Visibility = Visibility.Visible;
            pnlPage2.Visibility = Visibility.Hidden;
            pnlPage3.Visibility = Visibility.Hidden;
            pnlPage4.Visibility = Visibility.Hidden;
            pnlPage5.Visibility = Visibility.Hidden;

            // The active page tag and the colour button are set to page 1 so later edits go to
            // page 1. Without this they could still point at the page that was active before the
            // reset.
            activePageTag = "1";
            // The button shares page 1's brush, so it shows that page's current colour.
            btnActivePageBackcolor.Background = pnlPage1.Background;

            // Any open property panel would refer to an element that no longer exists, so all of
            // them are collapsed.
            CollapseAllPropPanels();

            //Change page settings
            chkChangePages.IsChecked = false;
            // Page changing is switched off and its box is disabled. With only page 1 enabled
            // there is nothing to cycle through.
            chkChangePages.IsEnabled = false;

            // Text boxes and fields are both set to 10, so what the user sees matches what
            // SaveFile will store as Show1 to Show5.
            txtChangePagesInterval1.Text = "10";
            txtChangePagesInterval2.Text = "10";
            txtChangePagesInterval3.Text = "10";
            txtChangePagesInterval4.Text = "10";
            txtChangePagesInterval5.Text = "10";

            // SaveFile reads these fields, not the text boxes, so they must be reset as well as
            // the text for the new layout to store 10.
            changePagesInterval1 = 10;
            changePagesInterval2 = 10;
            changePagesInterval3 = 10;
            changePagesInterval4 = 10;
            changePagesInterval5 = 10;

            //Reset title on mainWindow
            txtFileName.Text = "";

            //Bool flags
            inputTextFull = false;
        }
        #endregion
    }
}
