/*
 * Partial MainWindow handlers for the property panels, the menu items, the browser emulation
 * setting and registration. Each text item and web browser keeps its settings in a string array in
 * its Tag. For a TextBlock, index 1 holds either the bind flag or a time format, and index 2 holds
 * the bind file path. For a WebBrowser, index 0 holds the URL and index 1 the refresh flag.
 * Registration reads the Windows ProductId digits, turns them into a displayed code, and compares
 * them against activation codes typed in or stored under HKLM.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data;
using System.Windows.Markup;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Security.Principal;


namespace DigitalSignage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region BindGroupFile
        /// <summary>
        /// Unchecking the three time-format boxes first fires their Unchecked handlers, which clear
        /// Tag[1] and reset the text. Only after that is the bind flag written, so "True" ends up
        /// in Tag[1].
        /// </summary>
        private void chkBindGroup_Checked(object sender, RoutedEventArgs e)
        {
            pnlBindGroup.IsEnabled = true;
            chkTimeShortFormat.IsChecked = false;
            chkTimeLongFormat.IsChecked = false;
            chkTimeDateFormat.IsChecked = false;

            // When lastClickedItem is 0, only the single selected textBlock changes, and only if
            // its Uid marks it as a text item. Otherwise every TextBlock under wrapPanel is
            // changed as a group.
            if (lastClickedItem == 0)
            {
                if (textBlock.Uid == "text")
                {
                    ((string[])textBlock.Tag)[1] = "True"; //bind yes
                    textBlock.Text = "Bind File";
                }
            }
            else
            {
                // No Uid check is made here, so every TextBlock inside wrapPanel gets the flag.
                foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                {
                    ((string[])tb.Tag)[1] = "True";
                }
            }
        }

        /// <summary>
        /// Clearing txtBindFile and Tag[2] together keeps the panel and the stored path in step, so
        /// an unbound item never keeps an old file path.
        /// </summary>
        private void chkBindGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            pnlBindGroup.IsEnabled = false;
            txtBindFile.Text = "";

            // This uses the same single-or-group choice as chkBindGroup_Checked, so both handlers
            // act on the same set of items.
            if (lastClickedItem == 0)
            {
                if (textBlock.Uid == "text")
                {
                    ((string[])textBlock.Tag)[1] = "False"; //bind no
                    ((string[])textBlock.Tag)[2] = ""; //bind file athe same as group file
                }
            }
            else
            {
                foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                {
                    ((string[])tb.Tag)[1] = "False";
                    ((string[])tb.Tag)[2] = "";
                }
            }
        }

        /// <summary>
        /// The chosen file is stored only if it can be opened and read to the end. If it can't be
        /// read, the exception is swallowed and both txtBindFile and the Tags stay as they were.
        /// </summary>
        private void btnBindFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                    {
                        // The content is thrown away; this read only proves that the file is
                        // readable before its path is saved.
                        reader.ReadToEnd();

                        txtBindFile.Text = openFileDialog.FileName;

                        if (lastClickedItem == 0)
                        {
                            if (textBlock.Uid == "text")
                            {
                                ((string[])textBlock.Tag)[2] = openFileDialog.FileName; //bind file
                            }
                        }
                        else
                        {
                            foreach (TextBlock tb in FindVisualChildren<TextBlock>(wrapPanel))
                            {
                                ((string[])tb.Tag)[2] = openFileDialog.FileName;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region WebSites
        /// <summary>
        /// For every WebBrowser inside border, the text is normalised, loaded and then saved into
        /// Tag[0]. An invalid address makes new Uri throw before the Tag is written, so the old URL
        /// is kept.
        /// </summary>
        private void btnWebSite_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.WebBrowser wb in FindVisualChildren<System.Windows.Controls.WebBrowser>(border))
            {
                if (txtWebSite.Text != "")
                {
                    try
                    { 
                        if (!txtWebSite.Text.StartsWith("http"))
                            txtWebSite.Text = "http://" + txtWebSite.Text;

                        if (border.Uid == "webPage")
                        {
                            Uri uri = new Uri(txtWebSite.Text);
                            wb.Source = uri;
                        }
                        else if(border.Uid == "youtube")
                        {
                            // For a youtube item the browser loads the URL returned by
                            // YoutubeEmbedder, but Tag[0] below still stores the address as the
                            // user typed it.
                            Uri uri = new Uri(YoutubeEmbedder(txtWebSite.Text));
                            wb.Source = uri;
                        }

                        ((string[])wb.Tag)[0] = txtWebSite.Text;
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Tag[1] of each WebBrowser holds the refresh setting as the string "True" or "False".
        /// </summary>
        private void chkRefreshWebSite_Checked(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.WebBrowser wb in FindVisualChildren<System.Windows.Controls.WebBrowser>(border))
            {
                ((string[])wb.Tag)[1] = "True";
            }
        }

        private void chkRefreshWebSite_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.WebBrowser wb in FindVisualChildren<System.Windows.Controls.WebBrowser>(border))
            {
                ((string[])wb.Tag)[1] = "False";
            }
        }
        #endregion

        private void menuWhatisThis_Click(object sender, RoutedEventArgs e)
        {
            FixBrowserHelp();
        }

        /// <summary>
        /// This shows the message panel and disables and dims pnlMain to 0.7 opacity, the same
        /// pattern used by the About and help panels.
        /// </summary>
        private void FixBrowserHelp()
        {
            pnlMessage.Visibility = System.Windows.Visibility.Visible;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;
            txtMessage.Text = "Web browser and Youtube items require the latest" +
                               " version of browser." +
                               "\n1. Save your project." +
                               "\n2. Click Menu > Misc. > Fix Browser" + 
                               "\n\nIt is enough to do this once.";
            // Every Border inside every Grid under pnlPages is set to Hidden while the message is
            // shown. This handler does not make them visible again.
            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (Border border in FindVisualChildren<Border>(grid))
                {
                    border.Visibility = System.Windows.Visibility.Hidden;
                }
            }

        }

        #region MenuFixBrowser
        /// <summary>
        /// The app restarts only after a Yes answer. If the process is already an administrator
        /// nothing happens here, because CheckBrowserFix can write the setting in that case.
        /// </summary>
        private void menuFixBrowser_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("App will restart. Confirm?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            
            if (result == MessageBoxResult.Yes)
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);

                if (!hasAdministrativeRight)
                {
                    // The current instance shuts down only when RunElevated reports that the
                    // elevated copy was started. If the elevation prompt is declined, the app
                    // keeps running.
                    if (RunElevated(System.Windows.Forms.Application.ExecutablePath))
                        System.Windows.Application.Current.Shutdown();
                }
            }
        }
        #endregion

        #region BrowserFix
        //Web page and Youtube items need the WebBrowser control in the latest Internet Explorer mode (11001) for this exe;
        //writing that needs administrative rights, which menuFixBrowser_Click restarts the app with
        private void CheckBrowserFix()
        {
            // This is an HKLM key, so reading works for any user but CreateSubKey and SetValue
            // need administrative rights.
            string featureKey = "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
            string exeName = Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(featureKey))
                {
                    // An existing value for this exe name counts as fixed whatever its number is.
                    // The value is written only when it is missing and the process is elevated.
                    if (key != null && key.GetValue(exeName) != null)
                    {
                        browserFixed = true;
                    }
                    else if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        // If the process is not elevated, or the registry access throws,
                        // browserFixed is left unchanged.
                        using (RegistryKey created = Registry.LocalMachine.CreateSubKey(featureKey))
                            created.SetValue(exeName, 11001, RegistryValueKind.DWord);
                        browserFixed = true;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region RunElevated
        //give right of administration
        private static bool RunElevated(string fileName)
        {
            // The "runas" verb makes the shell ask for elevation before it starts fileName.
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            try
            {
                // Returns true as soon as the new process has been launched, without waiting for
                // it.
                Process.Start(processInfo);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception is thrown when the user declines the elevation prompt or the
                // file can't be started. Other exception types are not caught here.
                return false;
            }
        }
        #endregion

        #region Help
        /// <summary>
        /// This uses the same overlay pattern as FixBrowserHelp, but shows pnlMessageInputText
        /// instead of pnlMessage.
        /// </summary>
        private void btnHelpForInputText_Click(object sender, RoutedEventArgs e)
        {
            pnlMessageInputText.Visibility = System.Windows.Visibility.Visible;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;

            foreach (Grid grid in FindVisualChildren<Grid>(pnlPages))
            {
                foreach (Border border in FindVisualChildren<Border>(grid))
                {
                    border.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Each check opens a new InputWindow; nothing here stops a second one from being shown.
        /// </summary>
        private void chkInputWindow_Checked(object sender, RoutedEventArgs e)
        {
            InputWindow inputWindow = new InputWindow();
            inputWindow.Show();
        }

        /// <summary>
        /// Every open InputWindow is closed, not just the last one opened.
        /// </summary>
        private void chkInputWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Window item in System.Windows.Application.Current.Windows)
                {
                    // Check window is what we want to close
                    if (item.GetType() == typeof(InputWindow))
                    {
                        // Kill the window
                        item.Close();
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Shutting down the Application closes all of its windows, including any InputWindow still
        /// open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Setting WindowStyle to None removes the title bar and border. Hide then Show re-displays
        /// the window with the borderless style.
        /// </summary>
        private void chkFullScreen_Checked(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.None;

            Hide();
            Show();
        }

        private void chkFullScreen_Unchecked(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
        }

        /// <summary>
        /// Shutdown happens only after the user confirms with Yes.
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("App will be closed. Confirm?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        #region AboutRegister
        /// <summary>
        /// This reverses menuAbout_Click and menuRegister_Click: the panel is hidden and pnlMain is
        /// enabled again at full opacity.
        /// </summary>
        private void btnAboutRegisterClose_Click(object sender, RoutedEventArgs e)
        {
            pnlAboutRegister.Visibility = System.Windows.Visibility.Hidden;
            pnlMain.IsEnabled = true;
            pnlMain.Opacity = 1;
        }

        /// <summary>
        /// About and Register share one overlay panel; each menu item only chooses which tab is
        /// selected.
        /// </summary>
        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            pnlAboutRegister.Visibility = System.Windows.Visibility.Visible;
            tabAbout.IsSelected = true;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;
        }

        private void menuRegister_Click(object sender, RoutedEventArgs e)
        {
            pnlAboutRegister.Visibility = System.Windows.Visibility.Visible;
            tabRegister.IsSelected = true;
            pnlMain.IsEnabled = false;
            pnlMain.Opacity = 0.7;
        }
        #endregion
        
        #region Update
        /// <summary>
        /// Any failure is swallowed without a message, for example a network error, XML that can't
        /// be parsed, or a missing version element (node[0] is then null).
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // XmlDocument.Load fetches the file synchronously, so the UI thread waits until
                // the download finishes.
                doc.Load("http://www.vendor.example/versiondss.xml");
                XmlNodeList node = doc.GetElementsByTagName("version");
                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() == node[0].InnerText)
                {
                    System.Windows.MessageBox.Show("You are using the latest version");
                }
                else
                {
                    System.Windows.MessageBox.Show("New version is available. Please download and install.\nActivation code will be the same");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the page with the default shell handler; any failure to start it is ignored.
        /// </summary>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://www.vendor.example/dss.html");
            }
            catch
            {
            }
        }
        #endregion

        #region Register
        /// <summary>
        /// The code shown to the user in the Register tab is derived from the machine's ProductId.
        /// Any registry or parse failure shows the Code-102 message and leaves lblRegistrationCode
        /// unchanged.
        /// </summary>
        private void GetRegistrationCode()
        {
            string rCode = "";
            int rc2_ = 0;

            try
            {
                RegistryKey hklm;

                // The view follows the OS bitness, so a 32-bit process on 64-bit Windows still
                // reads the native key rather than the redirected one.
                if (Environment.Is64BitOperatingSystem)
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                RegistryKey resourceKey2 = hklm.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                string str = resourceKey2.GetValue("ProductId").ToString();

                // Keeps only the digit characters. For example, "00421-73500-ABC" becomes
                // "0042173500".
                for (int i = 0; i < str.Length; i++)
                {
                    if (char.IsNumber(str[i]))
                    {
                        rCode += str[i];
                    }
                }

                // Drops leading zeros by cutting at the first non-zero digit, so "0042173500"
                // becomes "42173500". If every digit is zero, nothing is cut.
                for (int i = 0; i < rCode.Length; i++)
                {
                    if (rCode.Substring(i, 1) != "0")
                    {
                        rCode = rCode.Substring(i, rCode.Length - i);
                        break;
                    }
                }

                // Fewer than six digits left makes Substring throw, which ends up in the catch.
                // From "42173500" this keeps "421735".
                rCode = rCode.Substring(0, 6); //keep 6 first attempt
                rc2_ = Convert.ToInt32(rCode); // product id
                // The product number is combined with activationKey3 by (n + activationKey3) * 3 +
                // activationKey3. A large enough product number overflows int without an
                // exception.
                rc2_ = (rc2_ + activationKey3) * 3 + activationKey3;
                // The result is appended to the text of activationKey4 to form the code shown to
                // the user.
                rCode = activationKey4 + rc2_.ToString();
                lblRegistrationCode.Text = rCode; // show user in About tab
            }
            catch
            {
                System.Windows.MessageBox.Show("Code-102: An error occured while accessing WinRegistry."
                      + "\nCheck administrative privileges =>\n(for the first time, close app, right click exe file"
                      + "\nand select Run as administrator; then, enter code again)");
            }

            rCode = "";
        }

        /// <summary>
        /// Sets registration to true only when the stored Key decodes to the same six-digit product
        /// number that GetRegistrationCode starts from. Every failure, such as a missing key or
        /// value, too few digits or text that isn't numeric, leaves registration as it was.
        /// </summary>
        private void CheckRegistration()
        {
            string rCode = "";

            try
            {
                RegistryKey hklm;

                if (Environment.Is64BitOperatingSystem)
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                RegistryKey resourceKey2 = hklm.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                string str = resourceKey2.GetValue("ProductId").ToString();

                for (int i = 0; i < str.Length; i++)
                {
                    if (char.IsNumber(str[i]))
                    {
                        rCode += str[i];
                    }
                }

                for (int i = 0; i < rCode.Length; i++)
                {
                    if (rCode.Substring(i, 1) != "0")
                    {
                        rCode = rCode.Substring(i, rCode.Length - i);
                        break;
                    }
                }

                rCode = rCode.Substring(0, 6); //keep 6 first attempt
                int productID = Convert.ToInt32(rCode);

                RegistryKey rklm = null;

                if (Environment.Is64BitOperatingSystem)
                {
                    rklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    rklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                // This path string must match the one btnActivationCodeEnter_Click writes to, or a
                // saved key will never be found.
                RegistryKey appKey2 = rklm.OpenSubKey("SOFTWARE\\\\Evvidex\\\\DSS");
                string keyApp = appKey2.GetValue("Key").ToString();
                int le_ = keyApp.Length - 4;
                // The first four characters of the stored Key are skipped, and only the rest is
                // parsed as a number. A key shorter than four characters makes Substring throw.
                keyApp = keyApp.Substring(4, le_);
                int userKey = Convert.ToInt32(keyApp);
                // This reverses the normal-key transform using integer division. Were
                // activationKey1 10, a tail of 843500 would give (843500 - 10) / 2 - 10 = 421735.
                userKey = (userKey - activationKey1) / 2 - activationKey1; // get user registration code

                if (productID == userKey) // check equality
                {
                    registration = true; // if equal, make registration true
                }
            }
            catch
            {
            }

            rCode = "";
        }
        #endregion

        #region Activation
        /// <summary>
        /// RunElevated's result is not checked here, so the current instance shuts down even when
        /// the elevation prompt is declined.
        /// </summary>
        private void btnActivateGetAdmin_Click(object sender, RoutedEventArgs e)
        {
            WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool hasAdministrativeRight = pricipal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!hasAdministrativeRight)
            {
                RunElevated(System.Windows.Forms.Application.ExecutablePath);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The entered code is accepted if either decoding matches this machine's product number.
        /// An accepted code is written to HKLM and the app shuts down. A wrong code uses up one of
        /// the loginEntry attempts, and parse failures show a generic error.
        /// </summary>
        private void btnActivationCodeEnter_Click(object sender, RoutedEventArgs e)
        {
            string rCode = "";
            try
            {
                RegistryKey hklm;

                if (Environment.Is64BitOperatingSystem)
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                RegistryKey resourceKey2 = hklm.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                string str = resourceKey2.GetValue("ProductId").ToString();

                for (int i = 0; i < str.Length; i++)
                {
                    if (char.IsNumber(str[i]))
                    {
                        rCode += str[i];
                    }
                }

                for (int i = 0; i < rCode.Length; i++)
                {
                    if (rCode.Substring(i, 1) != "0")
                    {
                        rCode = rCode.Substring(i, rCode.Length - i);
                        break;
                    }
                }

                rCode = rCode.Substring(0, 6); //keep 6 first attempt
                int productID = Convert.ToInt32(rCode);
               
                // As with the stored Key, the first four characters are skipped. A non-numeric or
                // too-long tail makes Convert.ToInt32 throw, which shows "An Error Occured".
                string aCode_ = txtActivationCodeEnter.Text;
                int le_ = aCode_.Length - 4;
                aCode_ = aCode_.Substring(4, le_);
                int aCode = Convert.ToInt32(aCode_);
                // Same decoding as CheckRegistration. Because that method only tries
                // activationKey1, only codes that pass this check are recognised at the next
                // start.
                aCode = (aCode - activationKey1) / 2 - activationKey1; //this is normal key
                int aCode2 = Convert.ToInt32(aCode_);
                // The same tail is decoded a second time with activationKey2, so a code made with
                // either key value is accepted.
                aCode2 = (aCode2 - activationKey2) / 2 - activationKey2; //this is trial key

                // On a match the full entered text, prefix included, is saved, because
                // CheckRegistration expects those first four characters to be there.
                if (productID == aCode || productID == aCode2) // check equality
                {
                    try
                    {
                        RegistryKey hklm_;

                        if (Environment.Is64BitOperatingSystem)
                        {
                            hklm_ = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        }
                        else
                        {
                            hklm_ = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                        }

                        String targetPath_ = "SOFTWARE\\\\Evvidex\\\\DSS";
                        // Writing under HKLM needs administrative rights. Without them this
                        // throws, and the Code-102 message points the user to Run as
                        // administrator.
                        RegistryKey key2_ = hklm_.CreateSubKey(targetPath_);
                        key2_.SetValue("Key", txtActivationCodeEnter.Text);
                        System.Windows.MessageBox.Show("You have activated successfully. App needs to be reset.");
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("Code-102: An error occured while accessing WinRegistry."
                      + "\nCheck administrative privileges =>\n(for the first time, close app, right click exe file"
                      + "\nand select Run as administrator; then, enter code again)");
                    }
                }
                else
                {
                    // The message shows the count after this attempt. The app shuts down only when
                    // the counter reaches exactly zero.
                    loginEntry--;
                    System.Windows.MessageBox.Show("Wrong code. Remaining Login Attempt(" + loginEntry + ") Please Check.");
                    if (loginEntry == 0)
                        System.Windows.Application.Current.Shutdown();
                }

            }
            catch
            {
                System.Windows.MessageBox.Show("An Error Occured");
            }
        }

        #region TimeAndDate
        /// <summary>
        /// The three format boxes and Bind Group exclude each other. Unchecking the others runs
        /// their handlers first: they clear Tag[1], reset the text, and chkBindGroup_Unchecked
        /// clears Tag[2]. After that "Short" is written, so the new format wins.
        /// </summary>
        private void chkTimeShortFormat_Checked(object sender, RoutedEventArgs e)
        {
            chkTimeLongFormat.IsChecked = false;
            chkTimeDateFormat.IsChecked = false;
            chkBindGroup.IsChecked = false;

            ((string[])textBlock.Tag)[1] = "Short";
            // The text is the time at the moment of checking. This handler does not update it
            // afterwards.
            textBlock.Text = DateTime.Now.ToShortTimeString();
        }
        /// <summary>
        /// Clears the format and restores the text typed in txtTextPropEditText. The same Tag slot
        /// is shared with the bind flag.
        /// </summary>
        private void chkTimeShortFormat_Unchecked(object sender, RoutedEventArgs e)
        {
            ((string[])textBlock.Tag)[1] = "";
            textBlock.Text = txtTextPropEditText.Text;
        }
        /// <summary>
        /// Same exclusive pattern as the short format, storing "Long" and showing the current time
        /// with seconds.
        /// </summary>
        private void chkTimeLongFormat_Checked(object sender, RoutedEventArgs e)
        {
            chkTimeShortFormat.IsChecked = false;
            chkTimeDateFormat.IsChecked = false;
            chkBindGroup.IsChecked = false;

            ((string[])textBlock.Tag)[1] = "Long";
            textBlock.Text = DateTime.Now.ToLongTimeString();
        }
        private void chkTimeLongFormat_Unchecked(object sender, RoutedEventArgs e)
        {
            ((string[])textBlock.Tag)[1] = "";
            textBlock.Text = txtTextPropEditText.Text;
        }
        /// <summary>
        /// Same exclusive pattern, storing "Date" and showing today's long date instead of a time.
        /// </summary>
        private void chkTimeDateFormat_Checked(object sender, RoutedEventArgs e)
        {
            chkTimeShortFormat.IsChecked = false;
            chkTimeLongFormat.IsChecked = false;
            chkBindGroup.IsChecked = false;

            ((string[])textBlock.Tag)[1] = "Date";
            textBlock.Text = DateTime.Now.ToLongDateString();
        }
        private void chkTimeDateFormat_Unchecked(object sender, RoutedEventArgs e)
        {
            ((string[])textBlock.Tag)[1] = "";
            textBlock.Text = txtTextPropEditText.Text;
        }
        #endregion

        #endregion
    }
}
