/*
 * A dialog that closes with a true result from its main button and opens two web pages in the
 * default browser. It also installs a licence file named PT4_lic.dat, copied from the user's
 * folders into a subfolder of CommonApplicationData. Clicks on an image are counted; exactly five
 * clicks before the main button sets SpecialNOCmode. WasLicenceInstalled tells the caller whether
 * a copy succeeded; the caller reads both flags after the dialog closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;

namespace Melvovia
{
    /// <summary>
    /// Interaction logic for InfoDialog.xaml
    /// </summary>
    public partial class InfoDialog : Window
    {
        public bool WasLicenceInstalled;
        private int ClickCounter;
        public bool SpecialNOCmode;

        public InfoDialog()
        {
            InitializeComponent();

            WasLicenceInstalled = false;
            ClickCounter = 0;
            SpecialNOCmode = false;
        }

        /// <summary>
        /// Only exactly five image clicks set the flag; six or more do not. Setting DialogResult
        /// also closes the dialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ClickCounter == 5)
                SpecialNOCmode = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Any failure to start the browser is caught and reported in a message box.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)   //Visit Tide FAQ
        {
            try
            {
                System.Diagnostics.Process.Start(String.Format("http://www.ntslf.org/about-tides/"));
            }
            catch { MessageBox.Show("Problem launching browser application to show Tides FAQ.", "Valnevan Message"); }

        }



        private void Button_Click_2(object sender, RoutedEventArgs e)   //Visit website 
        {
            try
            {
                System.Diagnostics.Process.Start(String.Format("http://www.tide-software.example/"));
            }
            catch { MessageBox.Show("Problem launching browser application to show RALDAVEX Innovations website", "Valnevan Message"); }
        }

        /// <summary>
        /// Reads the string value named by the GUID under the current user's Shell Folders registry
        /// key. If that value is absent, the empty-string default is used.
        /// </summary>
        private string GetDownloadFolderPath()
        {
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "{374DE290-123F-4565-9164-39C4925E467B}", String.Empty).ToString();
        }

        /// <summary>
        /// Looks for the file in the profile's Downloads folder, then the folder read from the
        /// registry, then the desktop, and copies the first match. If no file is found, it reports
        /// the failure and returns without setting the flag.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)   //Update Licence Button
        {
            // Despite its name, this variable holds the path under the user profile's Downloads
            // folder.
            string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) +@"\Downloads\PT4_lic.dat";
            string downloads = GetDownloadFolderPath() + @"\PT4_lic.dat";
            string desk = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop)+@"\PT4_lic.dat";  //Try this as user is allowed to modify their own desktop
            string programdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Poltips4\PT4_lic.dat";


            string programdataBACKUP = "";
            bool fpd = File.Exists(programdata);

            bool fd = File.Exists(desktop);
            bool fdl = File.Exists(downloads);
            bool dsk = File.Exists(desk);
            bool fpdl = false;

            // An existing licence is renamed with a 14-digit suffix (year, month, day, hour,
            // minute, second) before copying. This matters because File.Copy without an overwrite
            // flag fails when the destination already exists.
            if ((fpd == true) && (fd || fdl || dsk))
            {
                //Backup old licence file
                DateTime dt = DateTime.Now;
                string postfix = dt.Year.ToString("D4") + dt.Month.ToString("D2") + dt.Day.ToString("D2")
                                                        + dt.Hour.ToString("D2") + dt.Minute.ToString("D2") + dt.Second.ToString("D2");

                programdataBACKUP = programdata + postfix;
                File.Move(programdata, programdataBACKUP);
                fpdl = true;
            }

            if (fd)
            {
                File.Copy(desktop, programdata);     //copy it over
            }
            
            else if (fdl)
            {
                File.Copy(downloads, programdata);     //copy it over
            }
            else if (dsk)
            {
                File.Copy(desk, programdata);     //copy it over
            }
            else
            {
                MessageBox.Show("Was unable to find the PT4_lic.dat file in your downloads folder or on your desktop", 
                    "Error - Installing licence failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (fpdl)
            {
                MessageBox.Show("Licence file was successfully installed.  The existing licence file was backed up"
                + "\n\n"+ programdataBACKUP + "\n\nPlease close down Valnevan-4 completely and restart it to start using the new licence file.", "Licence installed");
            }
            else
                MessageBox.Show("Licence file was successfully installed.\n\nPlease close down Valnevan-4 completely and restart it to start using the new licence file.", "Licence installed");

            // Set only after a copy has completed. Closing without a DialogResult makes ShowDialog
            // return false.
            WasLicenceInstalled = true;
            this.Close();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Counted for the main-button check.
            ClickCounter++;
        }

        
    }
}
