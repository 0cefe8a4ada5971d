/*
 * Runs the main window of a tide prediction desktop program. At startup it prepares the data
 * folders, records and reports the previous run time, checks the licence, fetches online
 * notifications and fills the port list. It then handles user actions. A prediction request goes
 * from the port combo and the date and type controls, through validation in OnClickPredictTides,
 * into CPort.Predict or ComputeStats. The resulting CResults or CStats is adjusted (daylight
 * saving, extra-tide removal, trimming) and kept in the results or stats field. RefreshTextOutput
 * renders whichever of those is set into the text panel, and the table, graph, custom table and
 * save handlers read the same stored results.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using System.Media;

namespace Melvovia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parsed from LastRun.txt before that file is overwritten with the current time. It gets
        /// the 1900 sentinel on a first run, or keeps its default value if the stored line does not
        /// split into six fields.
        /// </summary>
        private DateTime LastRun;                // when was the software last run - written to file
        private DateTime LastNotify;             // when was notifications last "cleared"

        /// <summary>
        /// Entry assembly directory with a trailing backslash, so file names such as the licence
        /// file and the user guide PDF can be appended directly. It is also handed to CPortList,
        /// CDstDates and RealTimeWindow.
        /// </summary>
        private string ProgramPath;
        /// <summary>
        /// Shared data folder under CommonApplicationData, ending in a separator. LastRun.txt,
        /// LastNotify.txt, index.dat and CustomFont.txt are all looked up here.
        /// </summary>
        private string ProgDataFolder;

        /// <summary>
        /// Loaded once in the constructor. Read later for the demo flag, licence type, end year and
        /// the per-request date check.
        /// </summary>
        private CLicence licence;

        /// <summary>
        /// Port catalogue built at startup. Its indices match the positions of the xPortCombo
        /// items, because the items are added in CPortList order.
        /// </summary>
        private CPortList allPorts;
        /// <summary>
        /// Port most recently fetched by GetPort in any handler (prediction, map, info or combo
        /// selection). The site buttons and the complex-tide logic read it, so it always reflects
        /// the last port loaded.
        /// </summary>
        private CPort myPort;
        /// <summary>
        /// After a computation at most one of results and stats is non-null, because each path
        /// clears both first. RefreshTextOutput prefers results when both are considered.
        /// </summary>
        private CResults results;
        private CStats stats;
        /// <summary>
        /// Holds the last window created. The open-window limits are counted by the window classes'
        /// own HowManyWindows, not by these fields.
        /// </summary>
        private OutputWindow output_window;
        private GraphWindow graph_window;
        /// <summary>
        /// Daylight saving tables. When numdates is 0 the DST checkbox stays disabled whatever
        /// prediction type is chosen.
        /// </summary>
        private CDstDates DST_dates;
        /// <summary>
        /// Custom table parameters shared with CustomControlsWindow and passed to every
        /// custom-layout OutputWindow (layout code 99).
        /// </summary>
        private CCustomTideTableParams CTTparams;
        /// <summary>
        /// Controls window for custom tables. It is created only when none is open, and reused
        /// through VisualsToParams otherwise.
        /// </summary>
        private CustomControlsWindow CCwin;

        // for keeping track of whether the index.dat file has been replaced by a program (eg during a port test operation) 
        private DateTime IndexFileDateTimeModified;
        /// <summary>
        /// Set after the index.dat change warning has been shown once, so neither focus handler
        /// repeats it in the same session.
        /// </summary>
        private bool IndexModifiedMessageGiven;

        /// <summary>
        /// Result of the startup font check, passed to each OutputWindow created later.
        /// </summary>
        private bool MoonFontInstalled;

        /// <summary>
        /// The TxtFmt values are edited through OptionsTextOutput and passed to the CFormatting
        /// calls in RefreshTextOutput. They start at 0 and false until the dialog is accepted.
        /// </summary>
        private int TxtFmt_Layout;
        private int TxtFmt_Date;
        private bool TxtFmt_ShowMoons;

        /// <summary>
        /// WhiteOnBlack is re-applied on every clean refresh, so a warning's yellow background is
        /// replaced once the data has no warnings.
        /// </summary>
        private bool WhiteOnBlack;          // current state of formatted text display
        private bool LargerText;            // current state of formatted text display
        /// <summary>
        /// Stops the data-warning pop-up from repeating on every refresh. It is reset only by a
        /// refresh whose formatter returns 0.
        /// </summary>
        private bool WarningGiven;          // if port computation throws a warning

        private const int WINDOWLIMIT = 3;  // max number of each kind of window open at once
        private bool AdvancedMode;          // advanced level selected (or not)
        /// <summary>
        /// True while graph edit mode is on. The predict button is disabled for as long as it stays
        /// true.
        /// </summary>
        private bool GEditMode;

        /// <summary>
        /// Stays null when the notification download fails, because it is only constructed for a
        /// successful download.
        /// </summary>
        private JsonString Notifications;

        /// <summary>
        /// Holds 0 or 1 and selects which step OnClickHelp performs on the next click.
        /// </summary>
        private int HelpClickedCounter;

        /// <summary>
        /// Records which extra buttons currently sit at SP_ButtonArea positions 3 and 4.
        /// RemoveExtraButtons trusts this value, so it must be set whenever such buttons are
        /// inserted.
        /// </summary>
        private EExtraButtons ExtraButtonsShown;

        /// <summary>
        /// Name of the port last used for prediction, map or info. It is also the default file name
        /// in Click_SaveTextFile.
        /// </summary>
        private string cur_portname;

        /// <summary>
        /// Font name read from CustomFont.txt, or null when the file is absent. It is handed to
        /// CustomControlsWindow.
        /// </summary>
        private string CustomTTUserFont;
        /// <summary>
        /// Allows extra-tide removal for harmonic ports with PortRef 9. It is set from InfoDialog
        /// and cleared whenever the port combo loses focus.
        /// </summary>
        private bool ComplexTideLockOverride;
        /// <summary>
        /// True when the UseUserconHere.txt marker exists. The flag is passed to CPortList to
        /// choose where usercon.dat is read from.
        /// </summary>
        private bool UserconInExeFolder;

        /// <summary>
        /// Compares the upper-cased name with each system font family's Source, so the match
        /// ignores case. It returns false when no family matches.
        /// </summary>
        public bool IsFontInstalled(string FontName)
        {
            bool fontFound = false;
            FontName = FontName.ToUpper();
            foreach (FontFamily font in Fonts.SystemFontFamilies) // newly copied fonts are in Source not Name, debugger doesn't display this 
            {
                if (font.Source.ToUpper() == FontName)
                {
                    fontFound = true;
                    break;
                }
            }
            return fontFound;
        }

        /// <summary>
        /// Returns the downloaded body, or the sentinel "###" when WebClient throws for any reason
        /// (no network, bad address, HTTP error). Callers test for that sentinel instead of
        /// catching exceptions.
        /// </summary>
        public string DownloadJson(string URL)
        {
            try
            {
                WebClient wc = new WebClient();
                return wc.DownloadString(URL);
            }
            catch
            {
                return "###";
            }            
        }

        string VERSION_STRING = "4.0.0";
        /// <summary>
        /// For example, 4.0.0 is written as 04 00 00, which gives 40000. This value is handed to
        /// JsonString together with the downloaded text.
        /// </summary>
        int VERSION_NUMBER =    40000;         // used to determine which notifications to show, should be XXYYZZ where XX=major;YY=minor;ZZ=revision
        /// <summary>
        /// Raw notification text from DownloadJson. It is parsed into Notifications only when it
        /// differs from the "###" failure sentinel.
        /// </summary>
        string NotificationString = "";

        /// <summary>
        /// The order of steps matters. LastRun.txt is read before it is rewritten so the previous
        /// time can be shown. An invalid licence exits with code 1 before ports, DST data or
        /// notifications are loaded. The index.dat write time is captured before the port list is
        /// built, so the focus handlers can detect a later replacement. All messages for the output
        /// panel are collected in KitxtMessage and assigned in two steps.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Title += "  [Version " + VERSION_STRING + "]";

            string KitxtMessage = "";
            string KitxtTitle = "";

            // Adds a trailing backslash so later code can concatenate file names directly.
            ProgramPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\";       // default is where the program is (for user guide .pdf finding)
            ProgDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melvovia\\";
            // If the shared folder is missing, the user is told and creation is attempted. A
            // failure only produces a warning, and startup continues without the folder.
            if (!Directory.Exists(ProgDataFolder))
            {
                MessageBox.Show(ProgDataFolder + " does NOT exist - the program will try to create this folder for you.",
                                "Valnevan-4 Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                try
                {
                    Directory.CreateDirectory(ProgDataFolder);
                }
                catch
                {
                    MessageBox.Show("Problem trying to create the folder " + ProgDataFolder +
                                    ". Check a file does not already exist of this name or that you have sufficient space or permissions to create this " +
                                    "folder. Valnevan-4 will continue to work correctly though without this folder.",
                                    "Valnevan-4 Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }


            // Per-user folder under the profile, created only if the user answers Yes.
            // Click_SaveTextFile later uses the same path as the initial directory of its dialog.
            string raldavexFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Melvovia\\";
            if (!Directory.Exists(raldavexFolder))
            {
                if (MessageBox.Show(raldavexFolder + " does not exist - would you like the program to create this folder " + 
                        "for you where you can store saved data etc?", "Valnevan-4 Message", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.CreateDirectory(raldavexFolder);
                    }
                    catch
                    {
                        MessageBox.Show("Problem trying to create the folder " + raldavexFolder +
                            ". Check a file does not already exist of this name or that you have sufficient space or permissions to create this " +
                            "folder. Valnevan-4 will continue to work correctly though without this folder.",
                            "Valnevan-4 Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }

            // default to using the watchfile folder for the usercon.dat file
            UserconInExeFolder = false;
            // A relative path, so it is resolved against the process's current directory. When the
            // marker exists, CPortList is told to read usercon.dat beside the executable rather
            // than from the shared folder.
            if (File.Exists("UseUserconHere.txt"))
            { 
                MessageBox.Show("This Valnevan has been told that it should use the usercon.dat file in the same folder as the executable you have just run rather than looking for it under C:\\ProgramData\\Melvovia\n\n" +
                                "If you want to use the default location, you should remove/rename the file called UseUserconHere.txt",
                                "IMPORTANT MESSAGE");
                UserconInExeFolder = true;
            }


            // The file holds one line with six comma-separated fields: year, month, day, hour,
            // minute and second. On a first run it is created with the current time and LastRun
            // gets the 1900 sentinel. Otherwise the stored time is parsed for display and for
            // LastRun, and then the file is overwritten with the current time.
            string LastRunFilePath = ProgDataFolder + "\\LastRun.txt";
            int day = 0;
            int mon = 0;
            int year = 0;
            int hour = 0;
            int min = 0;
            int sec = 0;

            // If the first write fails, only a message is shown. LastRun then keeps its default
            // value and the first-run line is not added to the message.
            if (!File.Exists(LastRunFilePath))
            {
                try
                {
                    StreamWriter sw1 = new StreamWriter(LastRunFilePath);
                    DateTime d = DateTime.Now;
                    day = d.Day;
                    mon = d.Month;
                    year = d.Year;
                    hour = d.Hour;
                    min = d.Minute;
                    sec = d.Second;
                    sw1.WriteLine(String.Format("{0},{1},{2},{3},{4},{5}", d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second));
                    sw1.Close();
                    KitxtMessage += "Valnevan was last run:  First time on this computer.\n";
                    LastRun = new DateTime(1900, 1, 1, 0, 0, 0);
                }
                catch
                {
                    MessageBox.Show("Could not write date/time to remember when program last run.\n\nValnevan will continue as normal though.", "Valnevan Message");
                }
            }
            else
            {
                // A non-numeric field makes Convert.ToInt32 throw here. A line with other than six
                // fields is skipped silently and adds no last-run line.
                StreamReader sr = new StreamReader(LastRunFilePath);
                string[] fields = sr.ReadLine().Split(new char[] { ',' });
                // Index 0 is blank so the 1-based month can index the name directly: month 3 gives
                // "Mar".
                string[] monname = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                if (fields.Length == 6)
                {
                    day = Convert.ToInt32(fields[2]);
                    mon = Convert.ToInt32(fields[1]);
                    year = Convert.ToInt32(fields[0]);
                    hour = Convert.ToInt32(fields[3]);
                    min = Convert.ToInt32(fields[4]);
                    sec = Convert.ToInt32(fields[5]);
                    string lastRun = String.Format("Valnevan was last run:  {0}-{1}-{2} {3:00}:{4:00}:{5:00}\n", day, monname[mon], year, hour, min, sec);
                    KitxtMessage += lastRun;
                    LastRun = new DateTime(year, mon, day, hour, min, sec);
                }
                sr.Close();
                // Rewriting after the reader is closed means the next run sees this session's
                // start time. ClearNotify_Click also copies this file, so it stands for the start
                // of this session.
                try
                {
                    StreamWriter sw2 = new StreamWriter(LastRunFilePath);
                    DateTime d = DateTime.Now;
                    sw2.WriteLine(String.Format("{0},{1},{2},{3},{4},{5}", d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second));
                    sw2.Close();
                }
                catch
                {
                    MessageBox.Show("Could not write date/time to remember when program last run.\n\nValnevan will continue as normal though.", "Valnevan Message");
                }
            }

            // LastNotify.txt uses the same six-field layout and is only written by
            // ClearNotify_Click, which copies LastRun.txt over it.
            string LastNotifyFilePath = ProgDataFolder + "\\LastNotify.txt";
            day = 0;
            mon = 0;
            year = 0;
            hour = 0;
            min = 0;
            sec = 0;

            if (File.Exists(LastNotifyFilePath))
            {
                StreamReader sr = new StreamReader(LastNotifyFilePath);
                string[] fields = sr.ReadLine().Split(new char[] { ',' });
                string[] monname = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                if (fields.Length == 6)
                {
                    day = Convert.ToInt32(fields[2]);
                    mon = Convert.ToInt32(fields[1]);
                    year = Convert.ToInt32(fields[0]);
                    hour = Convert.ToInt32(fields[3]);
                    min = Convert.ToInt32(fields[4]);
                    sec = Convert.ToInt32(fields[5]);
                    string lastClear = String.Format("Notifications cleared: {0}-{1}-{2} {3:00}:{4:00}:{5:00}\n", day, monname[mon], year, hour, min, sec);
                    KitxtMessage += lastClear;
                    KitxtMessage += "_____________________________________________________________________________________\n\n";
                    LastNotify = new DateTime(year, mon, day, hour, min, sec);
                }
                sr.Close();
            }
            else
            {
                string lastClear = "Notifications cleared: Notifications have not been cleared (all will be shown below)\n";
                KitxtMessage += lastClear;
                KitxtMessage += "_____________________________________________________________________________________\n\n";
                LastNotify = new DateTime(1900, 1, 1, 0, 0, 0);
            }

            // Default session state: basic mode, graph edit off and the complex-tide lockout
            // active.
            CTTparams = new CCustomTideTableParams();
            AdvancedMode = false;
            xAdvanced.IsChecked = false;

            GEditMode = false;
            GEditCheckbox.IsChecked = false;

            ComplexTideLockOverride = false;

            // The licence file is looked up under ProgramPath. Failing IsValid ends the process
            // immediately with exit code 1.
            licence = new CLicence("PT4_lic.dat", ProgramPath);
            if (!licence.IsValid())
            {
                System.Windows.MessageBox.Show("No valid licence file was found.\n\nValnevan-4 will now terminate", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }

            // Licence type 0 disables the advanced checkbox for the whole session, so AdvancedMode
            // can never become true.
            if (licence.LIC_LicenceType == 0)
            {
                xAdvanced.IsEnabled = false;
                xAdvanced.Content = "Advanced Mode not available";
            }

            if (licence.LIC_Demo == 1)
            {
                Title += "  -  *DEMO VERSION ONLY*";
            }

            // With no DST dates loaded the DST box is disabled here. OnTypeChanged checks numdates
            // again, so later type changes keep it disabled.
            DST_dates = new CDstDates(ProgDataFolder, ProgramPath);
            if (DST_dates.numdates == 0)
            {
                xDST.IsEnabled = false;
                xDST.Content = "Daylight saving not available";
            }

            bool NotificationsExist = false;
            // On failure the panel gets a connection message and Notifications stays null. On
            // success GetNotificationsString appends its text and sets NotificationsExist through
            // the ref parameter, and that flag only decides whether the pop-up below appears.
            NotificationString = DownloadJson("https://api.map.tidewise.example/applications/valnevan/updates/");
            if (NotificationString == "###")
            {
                KitxtMessage += "NOTIFICATIONS: Unable to connect to server to get notifications at this time.\n";
            }
            else
            {
                Notifications = new JsonString(NotificationString, VERSION_NUMBER, 250);
                KitxtMessage += Notifications.GetNotificationsString(LastNotify, ref NotificationsExist);
            }

            KitxtMessage += "_____________________________________________________________________________________\n\n";
            // The first assignment shows the run and notification lines. The block is reassigned
            // below after licence details and the port colour legend are appended.
            xOutputBlock.Text = KitxtMessage;
            xOutputTitle.Text = "Welcome to Valnevan-4 Tidal Prediction Software";

            CFormatting.LicenceInformation(licence, ref KitxtMessage, ref KitxtTitle);
            KitxtMessage += "_____________________________________________________________________________________";
            KitxtMessage += "\n\nThe port dropdown list shows all ports for which you are licenced in a bolder typeface. Ports in grey indicate you are not licenced to compute data for this location.  Contact Tidewise Software if you require predictions for any of these locations.\n\nPorts in blue represent ports computed from harmonic constituents. Ports in brown use alternative calculation methods and equal time interval predictions are not usually available.\n";
            xOutputBlock.Text = KitxtMessage;

            if (NotificationsExist)
            {
                MessageBox.Show("There are some important notifications for Valnevan-4.  These will be displayed in the output box in the main window.  Please read these carefully.", "Valnevan Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // The clear-notifications button is inserted at index 3 of SP_ButtonArea and recorded
            // in ExtraButtonsShown. It disappears as soon as any handler calls RemoveExtraButtons,
            // which includes the first refresh of the output text.
            Button B = new Button();
            B.Content = "Clear All Notifications";
            B.Background = System.Windows.Media.Brushes.LightSteelBlue;
            Thickness M = new Thickness(15, 0, 0, 0);
            B.Margin = M;
            Thickness P = new Thickness(5, 0, 5, 0);
            B.Padding = P;
            B.Click += ClearNotify_Click;
            SP_ButtonArea.Children.Insert(3, B);
            ExtraButtonsShown = EExtraButtons.CLEAR_NOTIFICATIONS;

            // Default form state: high and low waters, primary datum, first units option and two
            // decimal places. The interval text is preset to 15 even though that box is only
            // enabled for interval predictions.
            xInterval.Text = "15";
            xType1.IsChecked = true;
            xDatum1.IsChecked = true;
            xUnits1.IsChecked = true;
            xPrecision2.IsChecked = true;
            string filename = ProgDataFolder + "index.dat";
            // Records index.dat's last write time for the focus handlers. If the file is absent
            // now, the field keeps default(DateTime), so a file that appears later also counts as
            // modified.
            if (File.Exists(filename))
            {
                IndexFileDateTimeModified = new DateTime();
                IndexFileDateTimeModified = System.IO.File.GetLastWriteTime(filename);
            }

            // Each port becomes a TextBlock in the combo in CPortList order, which keeps combo
            // SelectedIndex and catalogue index aligned. Licensed harmonic ports (types 1 and 4)
            // are bold navy. Other licensed ports are bold brown, and every unlicensed port is
            // grey italic.
            allPorts = new CPortList(1, ProgramPath, ProgDataFolder, UserconInExeFolder);
            allPorts.SetLicencedFlag(licence);
            for (int index = 0; index < allPorts.NumPorts; index++)
            {
                TextBlock tb = new TextBlock();
                tb.Text = allPorts.PortName[index];
                if (allPorts.Licensed[index] == true)
                {
                    tb.FontWeight = FontWeights.Bold;
                    if (allPorts.PortType[index] == 1 || allPorts.PortType[index] == 4) tb.Foreground = System.Windows.Media.Brushes.Navy;
                    else tb.Foreground = System.Windows.Media.Brushes.Brown;
                }
                else
                {
                    tb.FontWeight = FontWeights.Normal;
                    if (allPorts.PortType[index] == 1)
                    {
                        tb.Foreground = System.Windows.Media.Brushes.Gray;
                        tb.FontStyle = FontStyles.Italic;
                    }
                    else
                    {
                        tb.Foreground = System.Windows.Media.Brushes.Gray;
                        tb.FontStyle = FontStyles.Italic;
                    }
                }
                xPortCombo.Items.Add(tb);
            }

            // The first table layout is selected by default. xType1 was checked above, so the
            // interval controls start disabled.
            xTTselect.SelectedIndex = 0;
            if (xType2.IsChecked == false)
            {
                xInterval.IsEnabled = false;
                xIntervalLabel.IsEnabled = false;
            }

            DateTime DT = DateTime.Now;
            int thismonth = DT.Month;
            int thisYear = DT.Year;

            // During the licence's final year the user is warned that the following year cannot be
            // predicted. After that year a message states the last permitted year instead. Both
            // are informational only and startup continues.
            if (thisYear == licence.LIC_EndYear && thismonth > 0)
            {
                MessageBox.Show(String.Format("Your Valnevan software licence will expire at the end of {0}. Although you will be able to continue to use the software after 31-December-{1}, you won't be able to predict data for {2} and beyond.", thisYear, thisYear, thisYear + 1),
                                  "For information only...", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            if (thisYear > licence.LIC_EndYear)
            {
                MessageBox.Show(String.Format("Your Valnevan software licence only permits predictions up to {0}.", licence.LIC_EndYear),
                                  "For information only...", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The result is stored and passed to each OutputWindow. A missing font only produces a
            // warning here.
            MoonFontInstalled = IsFontInstalled("MOONSYM");
            if (!MoonFontInstalled)
            {
                MessageBox.Show("Warning: Moonsym font is not installed.  This will mean the moon phase symbol will not appear on any tide tables.",
                                "Valnevan-4 Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Only the first line of CustomFont.txt is read. An empty file makes ReadLine return
            // null, the same value as a missing file.
            string customFontFile = ProgDataFolder + "CustomFont.txt";
            if (File.Exists(customFontFile))
            {
                using (StreamReader sr3 = new StreamReader(customFontFile))
                {
                    CustomTTUserFont = sr3.ReadLine();
                }
            }
            else
            {
                CustomTTUserFont = null;
            }
        }

        /// <summary>
        /// Turns a prediction result code into a message box and returns whether the caller should
        /// stop. Code 0 returns false with no message. Codes 4, 6, 8 and 999 show their message and
        /// exit the process with code 99. Every other code shows a message and returns true: the
        /// listed codes set terminate themselves, and unlisted ones fall through to the generic
        /// text.
        /// </summary>
        private bool ValnevanMessage(int code)
        {
            if (code == 0) return false;

            string msg = "";
            string title = "";
            bool terminate = false;
            bool critical = false;
            int type = 0;

            // CHECKING TYPE 1 - USER INPUT HAS BEEN WRONG
            if (code == 1)
            {
                msg = "Start date for prediction is invalid";
                title = "Input Error";
                terminate = true;
            }
            if (code == 2)
            {
                msg = "End date for prediction is invalid";
                title = "Input Error";
                terminate = true;
            } 
            if (code == 3)
            {
                msg = "Interval specified is invalid. Please enter one of these values:\n\n5, 6, 10, 12, 15, 20, 30, 60";
                title = "Input Error";
                terminate = true;
            }
            if (code == 5)
            {
                msg = "No prediction type selected";
                title = "Input Error";
                terminate = true;
            }
            if (code == 9)
            {
                msg = "Can't do interval predictions for shallow water correction ports";
                title = "THIS SHOULD ALREADY HAVE BEEN TRAPPED?";
                terminate = true;
            }
            if (code == 10)
            {
                msg = "Only Low Water predictions are possible for this location - change the prediction type";
                title = "Input Error";
                terminate = true;
            }
            if (code == 11)
            {
                msg = "Only High Water predictions are possible for this location - change the prediction type";
                title = "Input Error";
                terminate = true;
            }

            // CHECKING TYPE 2 - DATA PROBLEM - CRITICAL
            if (code == 4)
            {
                msg = "Invalid number of harmonics for the location";
                title = "Data Error";
                critical = true;
            }
            if (code == 6)
            {
                msg = "Invalid Z0 information found";
                title = "Data Error";
                critical = true;
            }
            if (code == 7)
            {
                msg = "Invalid value for harmonic amplitude.";
                title = "Data Error";
                terminate = true;
            }
            if (code == 8)
            {
                msg = "Invalid value for harmonic Doodson number";
                title = "Data Error";
                critical = true;
            }
            if (code == 12)
            {
                msg = "This location currently has no data available";
                title = "Port Error";
                terminate = true;
            }

            // ERROR CONDITION - SHOULD NOT CALL THIS ROUTINE
            if (code == 901)
            {
                msg = "DoPrediction() called with EPredType.PRED_STAT";
                title = "INTERNAL ERROR - SHOULD NOT HAPPEN";
                terminate = true;
            }

            // RECESSED PROCESSING ERROR SYMPTOMS
            if (code == 998)
            {
                // Code 998 leaves message and title empty, so an empty message box is shown before
                // true is returned.
                msg = "";
                title = "";
                terminate = true;
            }

            // FULL ON PROBLEM - CRASH THE SOFTWARE !
            if (code == 999)
            {
                msg = "Critical Valnevan-4 Error";
                title = "Unrecoverable Error";
                critical = true;
            }

            // CRITICAL ERROR
            if (critical == true)
            {
                // Critical codes never return, because Environment.Exit runs before the
                // unknown-code check below.
                MessageBox.Show(msg, title);
                Environment.Exit(99);
            }
            

            // type is never changed from 0, so this branch runs exactly when no case above set
            // terminate. For example, code 13 shows the generic message and returns true.
            if (type == 0 && terminate == false)
            {
                msg = "An unknown error has occured - program will continue but please report to RALDAVEX if problem persists.";
                title = "Unknown error";
                terminate = true;
            }

            MessageBox.Show(msg, title);
            return terminate;
        }

        /// <summary>
        /// Shows licence details in the output panel, then opens InfoDialog modally. The licence is
        /// only read in the constructor, so a newly installed one needs a restart, as the panel
        /// text says. SpecialNOCmode turns on ComplexTideLockOverride until the port combo next
        /// loses focus.
        /// </summary>
        private void OnClickTestDialog(object sender, RoutedEventArgs e)
        {
            string KitxtMessage = "";
            string KitxtTitle = "";

            CFormatting.LicenceInformation(licence, ref KitxtMessage, ref KitxtTitle);
            xOutputBlock.Text = KitxtMessage;
            xOutputTitle.Text = KitxtTitle;

            InfoDialog D = new InfoDialog();
            D.Owner = this;
            D.ShowDialog();
            if (D.WasLicenceInstalled)
            {
                xOutputBlock.Text = "\n+===========================================================================================+\n"+
                                       "| Close Valnevan-4 completely and restart it to being using the newly installed licence file |\n"+
                                       "+===========================================================================================+\n";
            }
            if (D.SpecialNOCmode)
            {
                MessageBox.Show("Complex port lockout disabled", "RALDAVEX Internal Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ComplexTideLockOverride = true;
            }

        }

        /// <summary>
        /// Rebuilds the output panel from stored state, in order of precedence: results, then
        /// stats, then licence information. Any formatter return of 1 or more turns the panel
        /// yellow. The pop-up and status warning appear only for 9, and only once until a clean
        /// refresh clears WarningGiven. A clean refresh also re-applies the colour scheme chosen in
        /// the format dialog.
        /// </summary>
        private void RefreshTextOutput()
        {
            string msg = "Something went wrong if this is ever displayed";
            string title = "Something went wrong if this is ever displayed";
            int retval = 0;

            if (results != null)
            { 
                FormatPred.Visibility = Visibility.Visible;
                // Only turning-point and interval results are formatted. Any other stored type
                // leaves retval at 0 and the placeholder text in place.
                switch (results.stored)
                {
                    case EPredType.PRED_HLW:
                    case EPredType.PRED_HW:
                    case EPredType.PRED_LW:
                        // note the Return value of these function is used to test for problems with the predictions (if any warnings were thrown) //
                        retval = CFormatting.HLWToString(results, out msg, out title, TxtFmt_Layout, TxtFmt_Date, TxtFmt_ShowMoons);
                        break;
                    case EPredType.PRED_INT:
                        retval = CFormatting.IntervalToString(results, out msg, out title, TxtFmt_Layout, TxtFmt_Date, TxtFmt_ShowMoons);
                        break;
                }
            }
            else if (stats != null)
            {
                FormatPred.Visibility = Visibility.Hidden;
                CFormatting.StatsToString(stats, out msg, out title);
            }
            else
            {
                FormatPred.Visibility = Visibility.Hidden;
                CFormatting.LicenceInformation(licence, ref msg, ref title);
            }
            
            xOutputBlock.Text  = msg;
            xOutputTitle.Text  = title;
            // Extra buttons are always removed first so only one set occupies SP_ButtonArea. The
            // curve-fitting button is added back only for high/low results at the port named
            // exactly "KING'S LYNN", and only in advanced mode.
            RemoveExtraButtons();
            if (results != null && results.META_portname == "KING'S LYNN" && results.stored == EPredType.PRED_HLW && AdvancedMode == true)
            {
                Button B = new Button();
                B.Content = "King's Lynn Curve Fitting Algorithm";
                B.Background = System.Windows.Media.Brushes.LightSteelBlue;
                Thickness M = new Thickness(15, 0, 0, 0);
                B.Margin = M;
                Thickness P = new Thickness(5, 0, 5, 0);
                B.Padding = P;
                B.Click += CurveFitting_Click;
                SP_ButtonArea.Children.Insert(3, B);
                ExtraButtonsShown = EExtraButtons.KINGSLYNN_CURVEFIT;
            }

            // handle problems occuring in predictions (if they occured)
            if (retval >= 1)                        // if there was a problem with some of the data //
            {
                xOutputTitle.Background = System.Windows.Media.Brushes.LightYellow;
                xOutputBlock.Background = System.Windows.Media.Brushes.LightYellow;
                if (WarningGiven == false)
                {
                    if (retval == 9)
                    {
                        StatusInfo.Text       = "  [ Possible warnings within the data ]  ";
                        StatusInfo.FontWeight = FontWeights.Bold;
                        StatusInfo.Background = System.Windows.Media.Brushes.LightYellow;
                        MessageBox.Show("Possible warnings have been included in the data.  They are given on the specific lines of data to which the warnings apply.", "Data warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        WarningGiven = true;
                    }
                }
            }
            else                                    // if there were no problems //
            {
                if (WhiteOnBlack == true)
                {
                    xOutputBlock.Background = System.Windows.Media.Brushes.Black;
                    xOutputBlock.Foreground = System.Windows.Media.Brushes.White;
                    xOutputTitle.Background = System.Windows.Media.Brushes.Black;
                    xOutputTitle.Foreground = System.Windows.Media.Brushes.White;
                }
                else
                {
                    xOutputBlock.Background = System.Windows.Media.Brushes.White;
                    xOutputBlock.Foreground = System.Windows.Media.Brushes.Black;
                    xOutputTitle.Background = System.Windows.Media.Brushes.White;
                    xOutputTitle.Foreground = System.Windows.Media.Brushes.Black;
                }
                StatusInfo.Text = "";
                StatusInfo.FontWeight = FontWeights.Normal;
                StatusInfo.Background = null;
                WarningGiven = false;
            }
        }


        /// <summary>
        /// Validates in a fixed order: port, dates, licence period, span, interval, then the port's
        /// capabilities. It then computes either statistics or predictions. Once the cursor is set
        /// to Wait, every early return restores it. After a prediction the results go through DST
        /// adjustment, optional extra-tide removal, trimming to the requested days and filtering by
        /// type before they are displayed.
        /// </summary>
        private void OnClickPredictTides(object sender, RoutedEventArgs e)
        {
            int index;
            int retval;
            EPredType P_Type = EPredType.UNDEFINED;
            
            if (xPortCombo.SelectedItem == null)
            {
                MessageBox.Show("No Port Selected", "Input Error");
                return;
            }
            // Indexes PortName directly with the combo position, relying on the combo items having
            // been added in CPortList order.
            cur_portname = this.allPorts.PortName[xPortCombo.SelectedIndex];
            xPortCombo.Text = cur_portname;

            if (xStartDate.SelectedDate == null)
            {
                MessageBox.Show("No start date specified", "Input Error");
                return;
            }
            if (xEndDate.SelectedDate == null)
            {
                MessageBox.Show("No end date specified", "Input Error");
                return;
            }
            DateTime start = xStartDate.SelectedDate.Value;
            DateTime stop = xEndDate.SelectedDate.Value;
            int day1 = start.Day;     
            int mon1 = start.Month;
            int yer1 = start.Year;
            int day2 = stop.Day;
            int mon2 = stop.Month;
            int yer2 = stop.Year;

            // check date range sensible
            if (stop < start)
            {
                MessageBox.Show("Start date comes after the end date.\nPlease fix and try again.", "Error");
                return;
            }

            // check date range is between dates licenced for
            if (!licence.CheckDate(day1, mon1, yer1, day2, mon2, yer2))
            {
                MessageBox.Show("The date range specified is outside your licence period. Please contact the RALDAVEX to purchase an extension (products@tidewise.example).", "Licence Message");
                return;
            }

            // date range between 1-day and 5-years
            int Num_days = (int)((stop.Ticks - start.Ticks) / 864000000000) + 1;
            if (Num_days > 1827)
            {
                MessageBox.Show("Limited to computing 5 years at a time", "Error");
                return;
            }

            // If no type radio is checked, P_Type stays UNDEFINED and is still passed on.
            if (xType1.IsChecked == true) P_Type = EPredType.PRED_HLW;
            else if (xType2.IsChecked == true) P_Type = EPredType.PRED_INT;
            else if (xType3.IsChecked == true) P_Type = EPredType.PRED_HW;
            else if (xType4.IsChecked == true) P_Type = EPredType.PRED_LW;
            else if (xType5.IsChecked == true) P_Type = EPredType.PRED_STAT;

            int Interval;
            // The interval is parsed for every prediction type, so non-numeric interval text
            // blocks statistics and high/low requests as well.
            try
            {
                Interval = Convert.ToInt32(xInterval.Text);
            }
            catch
            {
                MessageBox.Show("Invalid value for the interval.\nPlease enter a whole number", "Input Error");
                return;
            }

            // check interval is valid
            if (P_Type == EPredType.PRED_INT)
            {
                // Only these divisors of 60 are accepted. Any other value goes through code 3, and
                // this method returns whatever ValnevanMessage reports.
                if (Interval != 5 && Interval != 6 && Interval != 10 && Interval != 12 && Interval != 15 &&
                    Interval != 20 && Interval != 30 && Interval != 60)
                {
                    ValnevanMessage(3);
                    return;
                }
            }

            // warn the user if a large amount of interval data has been requested

            if (xType2.IsChecked == true)
            {
                // Sample count is days × 1440 / interval in integer arithmetic. 366 days at 15
                // minutes gives exactly 35136, so there is no prompt, while 367 days asks.
                // Answering No returns before the cursor is changed.
                if ((Num_days * 1440)/Interval > 35136)     // about 2 years at 15 mins
                {
                    if (MessageBox.Show("You have requested a lot of data that may cause Valnevan\nto run more slowly.  Do you want to continue?", "Warning only", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            

            // At this point do the predictions //

            Mouse.OverrideCursor = Cursors.Wait;
            index = xPortCombo.SelectedIndex;
            
            if (index == -1)
            {
                MessageBox.Show("Port not found", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            // GetPort fills the shared myPort field. A nonzero result aborts without a message
            // here.
            retval = allPorts.GetPort(index, out myPort);
            if (retval != 0)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            // check licence - additional check for
            if (myPort.isLicensed == false)
            {
                if (myPort.PortType == 4)
                {
                    MessageBox.Show("You are not licenced to make predictions using your own harmonics. Please contact the RALDAVEX to purchase a licence extension (products@tidewise.example)", "Licence Message");
                }
                else
                {
                    MessageBox.Show("You are not licenced to make predictions for that location. Please contact the RALDAVEX to purchase a licence extension (products@tidewise.example)", "Licence Message");
                }
                Mouse.OverrideCursor = null;
                return;
            }
            
            // precaution - should never happen but just in case we fire it at some point out of sequence...
            if (retval != 0)
            {
                MessageBox.Show("Can't continue as problem getting port information (1)", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            // check validity
            if (xDatum2.IsChecked == true && myPort.SecondaryDatumName == "XXX")
            {
                MessageBox.Show("Secondary Datum not available for this\nlocation, please select primary datum", "Message");
                Mouse.OverrideCursor = null;
                return;
            }
            // Type 2 ports and ports with shallow-water constituents (nswc > 0) cannot produce
            // interval data. The latter are also capped at 731 days, two years including one leap
            // day.
            if (myPort.PortType == 2 && P_Type == EPredType.PRED_INT)
            {
                MessageBox.Show("Can't do interval predictions for secondary port locations", "Message");
                Mouse.OverrideCursor = null;
                return;
            }
            if (myPort.nswc > 0 && P_Type == EPredType.PRED_INT)
            {
                MessageBox.Show("Can't do interval predictions for this location\n(as it uses shallow water harmonics)", "Message");
                Mouse.OverrideCursor = null;
                return;
            }
            if (myPort.nswc > 0 && Num_days > 731)
            {
                MessageBox.Show("This location uses a special algorithm which limits\npredictions to a maximum of 2 years at a time.", "Message");
                Mouse.OverrideCursor = null;
                return;
            }

            // make prediction or statistics //
            results = null;                             // erase any old predictions /or statistics
            stats = null;

            // The DST confirmation comes before computing, even for types where DST is refused
            // later. Answering No affects only this run and leaves the checkbox ticked.
            bool UseDST = xDST.IsChecked == true;
            if (UseDST == true)
            {
                if (MessageBox.Show("Please confirm you have read and understood the section in the user " +
                        "guide on Daylight Saving Time and that you have set this up appropriately for your country.\n\n"
                        +"If you select 'No' then daylight saving time will NOT be applied.",
                        "Confirmation required", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    MessageBox.Show("You selected 'No' so DST will NOT be applied to the tidal data", "Confirmation not provided...");
                    UseDST = false;
                }
            }


            // statistics
            if (P_Type == EPredType.PRED_STAT)
            {
                xOutputBlock.Text = "Computing statistics may take a few seconds.\n\nPlease wait.";
                xOutputTitle.Text = "Computing...";
                // Pumps the dispatcher at Background priority, which is below rendering, so the
                // wait text is drawn before the synchronous statistics call blocks the UI thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));

                // Formatting choices are copied into stats before computing. ComputeStats
                // returning 1 ends the process. Returning 2 means a shallow-water port: stats is
                // discarded and an information text is shown instead.
                stats = new CStats(day1, mon1, yer1, day2, mon2, yer2);
                stats.FMT_datum = xDatum1.IsChecked == true ? 1 : 2;
                stats.FMT_units = xUnits1.IsChecked == true ? 1 : 2;
                stats.FMT_dps   = xPrecision1.IsChecked == true ? 1 : xPrecision2.IsChecked == true ? 2 : 3;

                retval = myPort.ComputeStats(P_Type, day1, mon1, yer1, day2, mon2, yer2, ref stats);
                if (retval == 1)
                {
                    MessageBox.Show("Error: 166513\nThis should never happen", "Critical Error");
                    Environment.Exit(1);
                }
                if (retval == 2)
                {
                    stats = null;
                    xOutputBlock.Text = "It is not currently possible to compute statistics for a port\n" +
                                        "based on shallow water harmonics.  You have selected one of a\n" +
                                        "very small number of locations that use this approach for the\n" +
                                        "calculation of water levels.\n";
                    xOutputTitle.Text = "Information...";
                    Mouse.OverrideCursor = null;
                    return;
                }
                RefreshTextOutput();
                Mouse.OverrideCursor = null;
                RemoveExtraButtons();

                Mouse.OverrideCursor = null;
                // Greying the predict button marks the display as matching the inputs. The date,
                // type and parameter handlers turn it blue and bold again.
                xPredictBtn.Background = System.Windows.Media.Brushes.LightGray;
                xPredictBtn.FontWeight = FontWeights.Normal;
                return;
            }

            // predictions
            retval = myPort.Predict(P_Type, day1, mon1, yer1, day2, mon2, yer2, Interval, out results);
            
            // Any nonzero code either exits inside ValnevanMessage or returns true and stops here,
            // before DST or formatting is applied.
            if (ValnevanMessage(retval))
            {
                Mouse.OverrideCursor = null;
                return;
            }

            // DST is only adjusted for the high/low types. For interval or statistics the checkbox
            // is cleared as well. AdjustResults returns 0 on success, which is marked in
            // META_adjustedforBST, or a negative code that selects the message shown.
            if (UseDST == true)
            {
                // can't apply DST to high or low only calculations
                if (xType2.IsChecked == true || xType5.IsChecked == true) 
                {
                    MessageBox.Show("Daylight Saving is only possible for High and/or Low waters\nPrediction will not be adjusted for daylight saving time.","Warning");
                    xDST.IsChecked = false;
                    UseDST = false;

                }
                else
                {
                    // adjust the predictions for daylight saving //
                    retval = DST_dates.AdjustResults(ref results);
                    if (retval == 0)                            // success //
                    {
                        results.META_adjustedforBST = true;     // records the adjustment in the data structure //
                    }
                    else if (retval == -1) MessageBox.Show("Request to adjust for daylight saving not possible. Can only adjust turning point data.", "Error");
                    else if (retval == -2) MessageBox.Show("Request to adjust for daylight saving not possible. No data could be found.", "Error");
                    else if (retval == -3) MessageBox.Show("Request to adjust for daylight saving not possible. Data preceeds the DST information available.", "Error");
                    else if (retval == -4) MessageBox.Show("Request to adjust for daylight saving not possible. Data succeeds the DST information available.", "Error");
                    else MessageBox.Show("Request to adjust for daylight saving not possible.", "Error");
                }

            }

            // Display settings are stored on results so that the formatters and table windows read
            // them from there. CountMaxPerDay must run before HLWmaxperday is tested.
            results.FMTdatum = xDatum1.IsChecked == true ? 1 : 2;
            results.FMTunits = xUnits1.IsChecked == true ? 1 : 2;
            results.FMTprecision = xPrecision1.IsChecked == true ? 1 : xPrecision2.IsChecked == true ? 2 : 3;
            results.CountMaxPerDay();
            // More than five turning points on one day triggers extra-tide handling. Harmonic
            // ports with PortRef 9 only get a warning unless ComplexTideLockOverride is on.
            // Otherwise, after Yes, PortRef 0 or 9 uses AnalysePrediction2 with Z0, PortRef 1 uses
            // AnalysePrediction, and type 2 ports use AnalysePrediction2 with a computed level.
            // Any other combination leaves results unchanged even after Yes.
            if (results.HLWmaxperday > 5)
            {
                // very complex ports can't have the extra tides removed unless the lockout has been disabled
                if ((myPort.PortType == 1 || myPort.PortType == 4) && !ComplexTideLockOverride && myPort.PortRef == 9)
                {
                    MessageBox.Show("One or more days has over 5 tides.  However due to the very complex nature of the port, the extra tides cannot be removed automatically. This means that tide tables will usually only display the first four or five tides (depending on format).\n", "Complex tides warning");
                }
                else if (MessageBox.Show("One or more days has over 5 tides.  This means that the tide tables will not be able to be display all the tides.  Would you like the software to attempt to remove the extra tides leaving just the main ones?", "Complex Tides", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if ((myPort.PortType == 1 || myPort.PortType == 4) && (myPort.PortRef == 0 || myPort.PortRef == 9))
                    {
                        results.AnalysePrediction2(myPort.Z0);
                        results.CopyIntoAllArrays();
                        results.RemoveNullPreds();
                    }
                    else if ((myPort.PortType == 1 || myPort.PortType == 4) && myPort.PortRef == 1)
                    {
                        results.AnalysePrediction(myPort.Z0);
                        results.CopyIntoAllArrays();
                        results.RemoveNullPreds();
                    }
                    else if (myPort.PortType == 2)
                    {
                        // Reference level for a type 2 port: the mean of ht[i] + htdif[i] for i =
                        // 1 to 4. For example, sums of 4.0, 1.0, 3.5 and 0.5 give 2.25.
                        double Z1 = (myPort.ht[1] + myPort.htdif[1] + (myPort.ht[2] + myPort.htdif[2]) + (myPort.ht[3] + myPort.htdif[3]) + (myPort.ht[4] + myPort.htdif[4])) / 4.0;
                        results.AnalysePrediction2(Z1);
                        results.CopyIntoAllArrays();
                        results.RemoveNullPreds();
                    }
                }
            }
            // Trimming to the requested dates happens after tide removal. RemoveHighsOrLows then
            // filters by P_Type, FillIndexSyncArray is skipped for an empty set, and
            // CountMaxPerDay recomputes the daily maximum on the trimmed data.
            results.RemoveExtraDays(day1, mon1, yer1, day2, mon2, yer2);
            results.RemoveHighsOrLows(P_Type);

            if (results.allHLWcount > 0)
            {
                results.FillIndexSyncArray();
            }

            results.CountMaxPerDay();

            RemoveExtraButtons();

            RefreshTextOutput();

            // Graph edit controls appear only in advanced mode when turning-point data exists.
            // Otherwise edit mode is forced off and its checkbox unticked.
            if (AdvancedMode == true && results.allHLWcount > 0 && results.allHLWdd != null)
            {
                GEditCheckbox.Visibility = Visibility.Visible;
                GEditInfoBtn.Visibility = Visibility.Visible;
            }
            else
            {
                GEditCheckbox.Visibility = Visibility.Hidden;
                GEditInfoBtn.Visibility = Visibility.Hidden;
                GEditCheckbox.IsChecked = false;
                GEditMode = false;
            }

            Mouse.OverrideCursor = null;

            xPredictBtn.Background = System.Windows.Media.Brushes.LightGray;
            xPredictBtn.FontWeight = FontWeights.Normal;


        }   // end of OnClickPredictTides()

        
        
        /// <summary>
        /// Reports whether tide table layout selectedFormat (the xTTselect position) can show the
        /// given result type. High/low results fit layouts 0 to 3, 5 and 7. High-only or low-only
        /// results fit 0 to 4, 6 and 7, and interval results fit only layout 8. Statistics,
        /// undefined types and any index outside 0 to 8 return false.
        /// </summary>
        public bool PredAndTideTableMatch(EPredType resultsType, int selectedFormat)
        { 
            if (resultsType == EPredType.PRED_HLW)
            {
                if (selectedFormat == 0) return true;       // yes
                if (selectedFormat == 1) return true;       // yes
                if (selectedFormat == 2) return true;       // yes
                if (selectedFormat == 3) return true;       // yes
                if (selectedFormat == 4) return false;      // no
                if (selectedFormat == 5) return true;       // yes
                if (selectedFormat == 6) return false;      // no
                if (selectedFormat == 7) return true;       // yes
                if (selectedFormat == 8) return false;      // no
            }
            if (resultsType == EPredType.PRED_HW || resultsType == EPredType.PRED_LW)
            {
                if (selectedFormat == 0) return true;       // yes
                if (selectedFormat == 1) return true;       // yes
                if (selectedFormat == 2) return true;       // yes
                if (selectedFormat == 3) return true;       // yes
                if (selectedFormat == 4) return true;       // yes
                if (selectedFormat == 5) return false;      // no
                if (selectedFormat == 6) return true;       // yes
                if (selectedFormat == 7) return true;       // yes
                if (selectedFormat == 8) return false;      // no
            }
            if (resultsType == EPredType.PRED_INT)
            {
                if (selectedFormat < 8) return false;       // no
                if (selectedFormat == 8) return true;       // yes
            }
            
            return false;
        }


        /// <summary>
        /// Opens a table window for the current results in the chosen layout, after the window
        /// limit and the layout match are checked. For several layouts, advanced mode asks
        /// formatting questions and stores the answers as bits of results.FMTextra, while normal
        /// mode writes fixed bits. Because FMTextra lives on results, the choices carry over to
        /// later windows built from the same results.
        /// </summary>
        private void OnClickOutputWindow(object sender, RoutedEventArgs e)
        {
            string extra = "";

            if (OutputWindow.HowManyWindows() >= WINDOWLIMIT)
            {
                MessageBox.Show("A maximum of 3 tide table windows can be open at once.");
                return;
            }

            if (results == null) return;

            int index = xTTselect.SelectedIndex;

            if (!PredAndTideTableMatch(results.stored, index))
            {
                MessageBox.Show("The results currently computed cannot be displayed using the selected tide table layout. Pick a layout suitable for the results computed.", "Message...");
                return;
            }

            // Layout 0 uses bit 1 (lines). It is always set in normal mode and asked for in
            // advanced mode.
            if (index == 0)
            {
                if (AdvancedMode == true)
                {
                    if (MessageBox.Show("Would you like lines to be shown on the table?","Formatting question",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 1);
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 1);
                    }               
                }
                else
                {
                    CBitTwiddle.SetBit(ref results.FMTextra, 1);
                }
                output_window = new OutputWindow(results, 0, licence.LIC_Demo, MoonFontInstalled, null);
            }

            if (index == 1)
            {
                output_window = new OutputWindow(results, 1, licence.LIC_Demo, MoonFontInstalled, null);
            }

            if (index == 2)
            {
                output_window = new OutputWindow(results, 2, licence.LIC_Demo, MoonFontInstalled, null); 
            }
            if (index == 3)
            {
                output_window = new OutputWindow(results, 3, licence.LIC_Demo, MoonFontInstalled, null);
            }

            // Layout 4 bits: bit 0 fills empty slots, bit 2 adds a fill statement and is only
            // asked for when bit 0 is set, and bit 3 draws a box. Normal mode clears all three.
            if (index == 4)
            {
                if (AdvancedMode == true)
                {
                    if (MessageBox.Show("Would you like empty slots on the tide table filled?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 0);
                        if (MessageBox.Show("Would you like slot fill statement on the tide table?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            CBitTwiddle.SetBit(ref results.FMTextra, 2);
                        }
                        else
                        {
                            CBitTwiddle.ClearBit(ref results.FMTextra, 2);
                        }
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                        CBitTwiddle.ClearBit(ref results.FMTextra, 2);
                    }
                    if (MessageBox.Show("Would you like box drawn around the tide table?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 3);
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 3);
                    } 
                }
                else
                {
                    CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                    CBitTwiddle.ClearBit(ref results.FMTextra, 2);
                    CBitTwiddle.ClearBit(ref results.FMTextra, 3);
                }
                output_window = new OutputWindow(results, 4, licence.LIC_Demo, MoonFontInstalled, null);
            }

            // Layout 5 uses bit 0 for slot filling and bit 1 for lines. Normal mode clears 0 and
            // sets 1.
            if (index == 5)
            {
                if (AdvancedMode == true)
                {
                    if (MessageBox.Show("Would you like empty slots on the tide table filled?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 0);
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                    }
                    if (MessageBox.Show("Would you like lines to be shown on the table?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 1);
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 1);
                    } 
                }
                else
                {
                    CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                    CBitTwiddle.SetBit(ref results.FMTextra, 1);
                }
                output_window = new OutputWindow(results, 5, licence.LIC_Demo, MoonFontInstalled, null);
            }

            // Layout 6 uses bit 0 for slot filling, bit 4 for a daylight saving statement and bit
            // 5 for the alternative summer-time wording. Normal mode clears bits 0 and 5 and sets
            // bit 4.
            if (index == 6)
            {
                extra = " -- Ensure printer is set to landscape orientation for this format";
                if (AdvancedMode == true)
                {
                    if (MessageBox.Show("Would you like empty slots on the tide table filled?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CBitTwiddle.SetBit(ref results.FMTextra, 0);
                    }
                    else
                    {
                        CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                    }
                    // The summer-time wording is offered only when the time zone is within 0.01 of
                    // zero. Any other zone clears bit 5.
                    if (results.META_timeZoneValue > -0.01 && results.META_timeZoneValue < 0.01)       // DST
                    {
                        if (MessageBox.Show("Would you like a daylight saving time statement added to the tide table?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            CBitTwiddle.SetBit(ref results.FMTextra, 4);
                            if (MessageBox.Show("Would you prefer the phrase \"British Summer Time\" over \"Daylight Saving Time\"?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                CBitTwiddle.SetBit(ref results.FMTextra, 5);
                            }
                            else
                            {
                                CBitTwiddle.ClearBit(ref results.FMTextra, 5);
                            }
                        }
                        else
                        {
                            CBitTwiddle.ClearBit(ref results.FMTextra, 4);
                            CBitTwiddle.ClearBit(ref results.FMTextra, 5);
                        }
                    }
                    else
                    {
                        if (MessageBox.Show("Would you like a daylight saving time statement added to the tide table?", "Formatting question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            CBitTwiddle.SetBit(ref results.FMTextra, 4);
                        }
                        else
                        {
                            CBitTwiddle.ClearBit(ref results.FMTextra, 4);
                        }
                        CBitTwiddle.ClearBit(ref results.FMTextra, 5);
                    }

                }
                else
                {
                    CBitTwiddle.ClearBit(ref results.FMTextra, 0);
                    CBitTwiddle.SetBit(ref results.FMTextra, 4);
                    CBitTwiddle.ClearBit(ref results.FMTextra, 5);
                }
                output_window = new OutputWindow(results, 6, licence.LIC_Demo, MoonFontInstalled, null);
            }

            if (index == 7)
            {
                output_window = new OutputWindow(results, 7, licence.LIC_Demo, MoonFontInstalled, null);
            }

            if (index == 8)
            {
                extra = " -- Ensure printer is set to landscape orientation for this format";
                output_window = new OutputWindow(results, 8, licence.LIC_Demo, MoonFontInstalled, null);
            }

            // The extra text adds the landscape reminder for layouts 6 and 8. The window is shown
            // only if its OKtoshow is true. When results reports slotDataAdjusted, the panel is
            // refreshed to match.
            output_window.Title = output_window.Title + extra;
            if (output_window.OKtoshow == true) output_window.Show();
            
            if (results.slotDataAdjusted == true) RefreshTextOutput();

        }


        /// <summary>
        /// Fills the whole current month, from day 1 to the month's last day, and marks the predict
        /// button stale. February becomes 29 days when CPredict.IsLeapYear is true.
        /// </summary>
        private void XThisMonth_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is unused so the 1-based month number indexes the table directly.
            int[] dayspermonth = { 0, 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            DateTime DT = DateTime.Now;

            int thismonth = DT.Month;
            int thisYear = DT.Year;

            if (CPredict.IsLeapYear(thisYear)) dayspermonth[2] = 29;

            xStartDate.Text = String.Format("{0:00}/{1:00}/{2:0000}", 1, DT.Month, DT.Year);
            xEndDate.Text   = String.Format("{0:00}/{1:00}/{2:0000}",dayspermonth[thismonth], thismonth, thisYear);

            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;

        }

        /// <summary>
        /// Fills the current calendar year, 1 January to 31 December, and marks the predict button
        /// stale.
        /// </summary>
        private void XThisYear_Click(object sender, RoutedEventArgs e)
        {
            DateTime DT = DateTime.Now;

            xStartDate.Text = String.Format("{0:00}/{1:00}/{2:0000}", 1, 1, DT.Year);
            xEndDate.Text = String.Format("{0:00}/{1:00}/{2:0000}", 31, 12, DT.Year);

            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// Same as XThisYear_Click, but for the year after the current one.
        /// </summary>
        private void XNextYear_Click(object sender, RoutedEventArgs e)
        {
            DateTime DT = DateTime.Now;

            xStartDate.Text = String.Format("{0:00}/{1:00}/{2:0000}", 1, 1, DT.Year + 1);
            xEndDate.Text = String.Format("{0:00}/{1:00}/{2:0000}", 31, 12, DT.Year + 1);

            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }


        /// <summary>
        /// Copies the title, a blank line and the body. The status confirmation appears only when
        /// the status bar is empty, so an active warning text is not overwritten.
        /// </summary>
        private void CopyPred_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(xOutputTitle.Text + "\n\n" + xOutputBlock.Text);
            if (StatusInfo.Text == "") StatusMessage("Data copied to clipboard", 3000);
        }


        /// <summary>
        /// Sets the status text and starts a one-shot System.Timers.Timer (AutoReset false) that
        /// clears it after duration milliseconds.
        /// </summary>
        private void StatusMessage(string txt, int duration)
        {
            StatusInfo.Text = "Data copied to clipboard";
            StatusInfo.InvalidateVisual();
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = duration;
            timer.AutoReset = false;
            timer.Elapsed += ClearStatus;
            timer.Start();
        }

        /// <summary>
        /// The timer fires on a thread-pool thread, so the clear is sent to the UI thread through
        /// the control's Dispatcher. WPF controls may only be changed on their own thread.
        /// </summary>
        private void ClearStatus(object sender, System.Timers.ElapsedEventArgs e)
        {
            StatusInfo.Dispatcher.Invoke(() => { StatusInfo.Text = ""; });
        }


        /// <summary>
        /// Keeps the interval and DST controls consistent with the selected type. The interval is
        /// enabled only for interval predictions, and DST only for high/low types and only when DST
        /// dates were loaded. Whenever DST is disabled it is also unticked, so a disabled box is
        /// never left ticked. Each case marks the predict button stale.
        /// </summary>
        private void OnTypeChanged(object sender, RoutedEventArgs e)
        {
            if (xType1.IsChecked == true)               // H/L - interval not aloowed
            {
                xInterval.IsEnabled = false;
                xIntervalLabel.IsEnabled = false;
                if (DST_dates.numdates > 0)    // enable DST only if calculations available for area
                {
                    xDST.IsEnabled = true;
                    xDST.Content = "Apply Daylight Saving Time";
                }
                else
                {
                    xDST.IsEnabled = false;
                    xDST.IsChecked = false;
                    xDST.Content = "Daylight Saving not available";
                }
            }
            else if (xType2.IsChecked == true)          // Interval - DST not allowed
            {
                xInterval.IsEnabled = true;
                xIntervalLabel.IsEnabled = true;
                xDST.IsChecked = false;
                xDST.IsEnabled = false;
                xDST.Content = "Daylight Saving not available";
            }
            else if (xType3.IsChecked == true || xType4.IsChecked == true)  // H or L only - interval not allowed
            {
                xInterval.IsEnabled = false;
                xIntervalLabel.IsEnabled = false;
                if (DST_dates.numdates > 0)    // enable DST only if calculations available for area
                {
                    xDST.IsEnabled = true;
                    xDST.Content = "Apply Daylight Saving Time";
                }
                else
                {
                    xDST.IsEnabled = false;
                    xDST.IsChecked = false;
                    xDST.Content = "Daylight Saving not available";
                }
            }
            else if (xType5.IsChecked == true)          // Stats - interval and DST not allowed
            {
                xInterval.IsEnabled = false;
                xIntervalLabel.IsEnabled = false;
                xDST.IsChecked = false;
                xDST.IsEnabled = false;
                xDST.Content = "Daylight Saving not available";
            }

            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// Allows up to WINDOWLIMIT graph windows normally, but only one in graph edit mode. The
        /// window receives the results object and the edit flag. Nothing opens when results is
        /// null.
        /// </summary>
        private void OnClickGraphWindow(object sender, RoutedEventArgs e)
        {
            if (GEditMode == false)
            {
                if (GraphWindow.HowManyWindows() >= WINDOWLIMIT)
                {
                    MessageBox.Show("A maximum of 3 graph windows can be open at once.");
                    return;
                }
            }
            else
            {
                if (GraphWindow.HowManyWindows() >= 1)
                {
                    MessageBox.Show("Only one graph windows can be open when in Graph Edit mode.");
                    return;
                }
            }
            if (results == null) return;
            graph_window = new GraphWindow(results, GEditMode);
            if (graph_window.OKtoshow == true) graph_window.Show();
        }

        /// <summary>
        /// The dialog starts from the current settings, which are copied back only when it returns
        /// true. Colours and font sizes are re-applied and the text rebuilt either way.
        /// </summary>
        private void Click_FormatTextOutput(object sender, RoutedEventArgs e)
        {
            OptionsTextOutput D = new OptionsTextOutput(TxtFmt_Layout, TxtFmt_Date, WhiteOnBlack, LargerText, TxtFmt_ShowMoons);
            D.Left = Left + 500;
            D.Top = Top + 120;
            D.Owner = this;
            bool? retval = D.ShowDialog();
            if (retval == true)
            {
                TxtFmt_Layout = D.layout;
                TxtFmt_Date = D.dateformat;
                WhiteOnBlack = D.whiteonblack;
                LargerText = D.largertext;
                TxtFmt_ShowMoons = D.showmoons;
            }
            if (WhiteOnBlack == true)
            {
                xOutputBlock.Background = System.Windows.Media.Brushes.Black;
                xOutputBlock.Foreground = System.Windows.Media.Brushes.White;
                xOutputTitle.Background = System.Windows.Media.Brushes.Black;
                xOutputTitle.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                xOutputBlock.Background = System.Windows.Media.Brushes.White;
                xOutputBlock.Foreground = System.Windows.Media.Brushes.Black;
                xOutputTitle.Background = System.Windows.Media.Brushes.White;
                xOutputTitle.Foreground = System.Windows.Media.Brushes.Black;
            }
            if (LargerText == true)
            {
                // Larger text uses 18 for the body and 16 for the title. Otherwise both are 14.
                xOutputBlock.FontSize = 18;
                xOutputTitle.FontSize = 16;
            }
            else
            {
                xOutputBlock.FontSize = 14;
                xOutputTitle.FontSize = 14;
            }

            RefreshTextOutput();
        }

        /// <summary>
        /// Loads the selected port and opens its position in the default browser on a satellite web
        /// map. Ports without HasGeoLocation only get a message.
        /// </summary>
        private void OnClickShowMap(object sender, RoutedEventArgs e)
        {
            if (xPortCombo.SelectedItem == null)
            {
                MessageBox.Show("No Port Selected", "Input Error");
                return;
            }
            cur_portname = this.allPorts.PortName[xPortCombo.SelectedIndex];

            int index = xPortCombo.SelectedIndex;

            if (index == -1)
            {
                MessageBox.Show("Port not found", "Error");
                Mouse.OverrideCursor = null;
                return;
            }
            if (index != xPortCombo.SelectedIndex)
            {
                MessageBox.Show("Port index does not match file", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            int retval = allPorts.GetPort(index, out myPort);
            if (retval != 0)
            {
                MessageBox.Show("Can't continue as problem getting port information (2)", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            if (myPort.HasGeoLocation == false)
            {
                MessageBox.Show("No location information for this port", "Data unavailable");
                return;
            }

            // Degrees and minutes become signed decimal degrees. For example, 51 degrees 30
            // minutes W gives 51.5, then -51.5.
            double decLat = myPort.LatDeg + myPort.LatMin / 60.0;
            double decLng = myPort.LngDeg + myPort.LngMin / 60.0;
            decLat *= (myPort.LatNS == 'N') ? 1.0 : -1.0;       // convert to decimal with N <-> +ve and S <-> -ve format
            decLng *= (myPort.LngEW == 'E') ? 1.0 : -1.0;       // convert to decimal with E <-> +ve and W <-> -ve format

            // InvariantCulture keeps a dot as the decimal separator in the address under any
            // locale.
            string sUrl = String.Format(CultureInfo.InvariantCulture, "http://www.google.com/maps/@?api=1&map_action=map&center={0}%2C{1}&zoom=13&basemap=satellite", decLat, decLng);
            try
            {
                // Opening a URL through Process.Start relies on the shell to launch the default
                // browser. Any exception only shows a message.
                Process.Start(sUrl);
            }
            catch
            {
                MessageBox.Show("Unable to launch browser application to view location on the map", "Valnevan Message");
            }
        }

        /// <summary>
        /// Shows port information text. For ports with Ntslf set, it inserts two buttons at
        /// positions 3 and 4 (site info and real time) and records NTSLF_PORT so both are removed
        /// together. RemoveExtraButtons runs first and resets ExtraButtonsShown, so the UNDEFINED
        /// test passes whenever the port qualifies.
        /// </summary>
        private void OnClickPortInfo(object sender, RoutedEventArgs e)
        {

            if (xPortCombo.SelectedItem == null)
            {
                MessageBox.Show("No Port Selected", "Input Error");
                return;
            }
            cur_portname = this.allPorts.PortName[xPortCombo.SelectedIndex];

            int index = xPortCombo.SelectedIndex;

            if (index == -1)
            {
                MessageBox.Show("Port not found", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            int retval = allPorts.GetPort(index, out myPort);
            if (retval != 0)
            {
                MessageBox.Show("Can't continue as problem getting port information (3)", "Error");
                Mouse.OverrideCursor = null;
                return;
            }

            string msg   = "Something went wrong if this is ever displayed";
            string title = "Something went wrong if this is ever displayed";
            CFormatting.PortInformation(myPort, out msg, out title);
            xOutputBlock.Text = msg;
            xOutputTitle.Text = title;

            RemoveExtraButtons();
            if (ExtraButtonsShown == EExtraButtons.UNDEFINED && myPort.Ntslf==true)
            {
                Button B = new Button();
                B.Content = "Site info";
                B.Background = System.Windows.Media.Brushes.LightSteelBlue;
                Thickness M = new Thickness(15, 0, 0, 0);
                B.Margin = M;
                Thickness P = new Thickness(5, 0, 5, 0);
                B.Padding = P;
                B.Click += Ntslf_Click;
                SP_ButtonArea.Children.Insert(3, B);

                Button B2 = new Button();
                B2.Content = "Real Time";
                B2.Background = System.Windows.Media.Brushes.LightSteelBlue;
                B2.Margin = M;
                B2.Padding = P;
                B2.Click += Ntslf2_Click;
                SP_ButtonArea.Children.Insert(4, B2);

                ExtraButtonsShown = EExtraButtons.NTSLF_PORT;
            }
        }

        /// <summary>
        /// Removes whatever ExtraButtonsShown says was inserted, then resets it. In the two-button
        /// case index 4 is removed before 3, because removing 3 first would shift the second button
        /// down to 3. The recorded state must match SP_ButtonArea, or RemoveAt takes out a fixed
        /// button or throws when the index is past the end.
        /// </summary>
        private void RemoveExtraButtons()
        {
            if (ExtraButtonsShown == EExtraButtons.NTSLF_PORT)
            {
                SP_ButtonArea.Children.RemoveAt(4);
                SP_ButtonArea.Children.RemoveAt(3);
            }
            if (ExtraButtonsShown == EExtraButtons.KINGSLYNN_CURVEFIT)
            {
                SP_ButtonArea.Children.RemoveAt(3);
            }
            if (ExtraButtonsShown == EExtraButtons.CLEAR_NOTIFICATIONS)
            {
                SP_ButtonArea.Children.RemoveAt(3);
            }

            ExtraButtonsShown = EExtraButtons.UNDEFINED;
        }


        /// <summary>
        /// Builds the remote port name by upper-casing the first character and every character
        /// after a space. For example, "river tyne (north shields)" becomes "River Tyne (North
        /// Shields)". Five names are then replaced outright with shorter forms before the real-time
        /// page is opened.
        /// </summary>
        private void Ntslf2_Click(object sender, RoutedEventArgs e)
        {
            string nName = myPort.PortName.ToLower();
            string sName = "";
            bool NewWord = true;
            for (int i = 0; i < nName.Length; i++)
            {
                if (NewWord == true)
                {
                    sName += nName.Substring(i, 1).ToUpper();
                    NewWord = false;
                }
                else
                {
                    sName += nName.Substring(i, 1);
                }
                if (nName.Substring(i, 1) == " ") NewWord = true;
            }
            if (nName == "liverpool (gladstone dock)") sName = "Liverpool";
            if (nName == "newport (gwent)") sName = "Newport";
            if (nName == "islay (port ellen)") sName = "Port Ellen";
            if (nName == "river tyne (north shields)") sName = "North Shields";
            if (nName == "moray firth (sheet pile wall)") sName = "Moray Firth";
            string realtimeSite = "http://www.ntslf.org/data/realtime?port=" + sName;

            try
            {
                Process.Start(realtimeSite);
            }
            catch
            {
                MessageBox.Show("Unable to launch browser application to view real-time port data", "Valnevan Message");
            }
        }


        /// <summary>
        /// Uses the same name conversion as Ntslf2_Click but opens the port information page. Both
        /// read myPort, so they act on the port most recently loaded by GetPort.
        /// </summary>
        private void Ntslf_Click(object sender, RoutedEventArgs e)
        {
            string nName = myPort.PortName.ToLower();
            string sName = "";
            bool NewWord = true;
            for (int i=0;i<nName.Length;i++)
            {
                if (NewWord == true)
                {
                    sName += nName.Substring(i, 1).ToUpper();
                    NewWord = false;
                }
                else
                {
                    sName += nName.Substring(i, 1);
                }
                if (nName.Substring(i, 1) == " ") NewWord = true;
            }
            if (nName == "liverpool (gladstone dock)") sName = "Liverpool";
            if (nName == "newport (gwent)") sName = "Newport";
            if (nName == "islay (port ellen)") sName = "Port Ellen";
            if (nName == "river tyne (north shields)") sName = "North Shields";
            if (nName == "moray firth (sheet pile wall)") sName = "Moray Firth";
            string nameSite = "http://www.ntslf.org/tgi/portinfo?port=" + sName;

            try
            {
                Process.Start(nameSite);
            }
            catch
            {
                MessageBox.Show("Unable to launch browser application to view the port information from NTSLF", "Valnevan Message");
            }
        }

        /// <summary>
        /// On confirmation, ApplyCurveFitting builds a new result set in TRES. results is replaced
        /// only when it returns 0, so a failure keeps the old data. The panel is refreshed even
        /// after No.
        /// </summary>
        private void CurveFitting_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("This will apply a special estuarine curve fitting algorithm " + 
                                "to the data you have just computed for King's Lynn."+
                                "\n\nAlso note that you must predict an extra day before and after the required period as these " + 
                                "are lost when the curve fitting is applied."+
                                "\n\nAre you sure you want to continue?", 
                                "Curve Fitting...", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CResults TRES;
                if (CPredict.ApplyCurveFitting(ref results, out TRES) == 0)
                {
                    results = TRES;
                }
                
            }
            RefreshTextOutput();
        }

        // Note - this is called by "xPortCombo_SelectionChanged" so need to make sure we don't step on ourselves...
        private int SetPredTypeRadio()
        {
            // Loads the selected port into myPort and enables one radio per bit of
            // PredTypesAvailable, unticking any radio whose type is unavailable. It returns the
            // bitmask, or -1 when GetPort fails. It never ticks a radio itself;
            // xPortCombo_SelectionChanged does that afterwards.
            int index = xPortCombo.SelectedIndex;

            int retval = allPorts.GetPort(index, out myPort);
            if (retval!=0)
            {
                xStatusText.Text = "No valid port currently selected";
                return -1;
            } 

            int Types = myPort.PredTypesAvailable();
            if ((Types & 16) > 0)
            {
                xType5.IsEnabled = true;                    // Major Stats
            }
            else
            {
                xType5.IsEnabled = false;
                if (xType5.IsChecked == true) xType5.IsChecked = false;
            }

            if ((Types & 8) > 0)
            {
                xType1.IsEnabled = true;                    // HLW
            }
            else
            {
                xType1.IsEnabled = false;
                if (xType1.IsChecked == true) xType1.IsChecked = false;
            }

            if ((Types & 4) > 0)
            {
                xType3.IsEnabled = true;                    // HW
            }
            else
            {
                xType3.IsEnabled = false;
                if (xType3.IsChecked == true) xType3.IsChecked = false;
            }

            if ((Types & 2) > 0)
            {
                xType4.IsEnabled = true;                    // LW
            }
            else
            {
                xType4.IsEnabled = false;
                if (xType4.IsChecked == true) xType4.IsChecked = false;
            }

            if ((Types & 1) > 0)
            {
                // The interval controls are enabled here only if interval is already the ticked
                // type. Otherwise OnTypeChanged decides later.
                xType2.IsEnabled = true;                    // Interval
                if (xType2.IsChecked == true)
                {
                    xInterval.IsEnabled = true;
                    xIntervalLabel.IsEnabled = true;
                }
            }
            else
            {
                xType2.IsEnabled = false;
                xInterval.IsEnabled = false;
                xIntervalLabel.IsEnabled = false;
                if (xType2.IsChecked == true) xType2.IsChecked = false;
            }

            // MainDatumName always labels the first datum radio. The "XXX" marker disables the
            // second.
            xDatum1.Content = myPort.MainDatumName;
            if (myPort.SecondaryDatumName == "XXX")
            {
                xDatum2.Content = "Not available";
                xDatum2.IsEnabled = false;
            }
            else
            {
                xDatum2.Content = myPort.SecondaryDatumName;
                xDatum2.IsEnabled = true;
            }

            xStatusText.Text = myPort.portStatusText;

            return Types;
        }

 
        /// <summary>
        /// Sets the combo text to the selected port's full name and refreshes the radios. Leaving
        /// the combo also resets ComplexTideLockOverride and marks the predict button stale.
        /// </summary>
        private void xPortCombo_LostFocus(object sender, RoutedEventArgs e)
        { 
            if (xPortCombo.SelectedItem != null)
            {
                int index = xPortCombo.SelectedIndex;
                xPortCombo.Text = allPorts.PortName[index];
                SetPredTypeRadio();
            }
            else
            {
                xStatusText.Text = "No port currently selected";
            }

            ComplexTideLockOverride = false;
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;

            // check if user replaced index.dat during this session //
            if (IndexModifiedMessageGiven == false)
            {
                string filename = ProgDataFolder + "index.dat";
                if (File.Exists(filename))
                {
                    var d = System.IO.File.GetLastWriteTime(filename);
                    if (d != IndexFileDateTimeModified)
                    { 
                        MessageBox.Show("The index.dat file has been modified by an external program. Close down Valnevan-4 and restart it to load the new index.", "Important Message");
                        IndexModifiedMessageGiven = true;
                    }
                }
            }

        }


        /// <summary>
        /// These focus handlers only restyle the predict button blue and bold, to show that the
        /// inputs may no longer match the displayed output.
        /// </summary>
        private void xStartDate_GotFocus(object sender, RoutedEventArgs e)
        {
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }

        private void xEndDate_GotFocus(object sender, RoutedEventArgs e)
        {
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }

        private void xStartDate_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }

        private void xEndDate_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }


        // this just allows the user to turn on/off certain predictions
        private void OnParamChanged(object sender, RoutedEventArgs e)
        {
            xPredictBtn.Background = System.Windows.Media.Brushes.DodgerBlue;
            xPredictBtn.FontWeight = FontWeights.Bold;
        }


        /// <summary>
        /// Opens the news page in the default browser. A failure only shows a message.
        /// </summary>
        private void OnClickNews(object sender, RoutedEventArgs e)
        {
            string newsSite = "https://apps.tidewise.example/news/valnevan-4/";
            try
            {
                Process.Start(newsSite);
            }
            catch
            {
                MessageBox.Show("Unable to launch browser application to view the Valnevan-4 news website", "Valnevan Message");
            }
        }

        /// <summary>
        /// Saves exactly what the panel shows: the title line, then the body. CSV is offered only
        /// when layout 1 or 2 is selected and results exist. Any exception while writing is
        /// reported and not rethrown.
        /// </summary>
        private void Click_SaveTextFile(object sender, RoutedEventArgs e)
        {
            string foldername = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Melvovia\\";


            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = cur_portname;        // default
            dlg.InitialDirectory = foldername;

            if (TxtFmt_Layout == 1 || TxtFmt_Layout == 2)
            {
                if (results != null)
                {
                    dlg.DefaultExt = ".csv";                                                            // Default file extension
                    dlg.Filter = "Comma Separated Values|*.csv|Text file|*.txt";                        // Filter files by extension
                }
                else
                {
                    dlg.DefaultExt = ".txt";                                                            // Default file extension
                    dlg.Filter = "Text file|*.txt";                                                     // Filter files by extension
                }
            }
            else
            {
                dlg.DefaultExt = ".txt";                                                                // Default file extension
                dlg.Filter = "Text file|*.txt";                                                         // Filter files by extension
            }


            // Show save file dialog box
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    StreamWriter SW = new StreamWriter(dlg.FileName);
                    SW.WriteLine(xOutputTitle.Text);
                    SW.WriteLine(xOutputBlock.Text);
                    SW.Close();
                }
                catch
                {
                    MessageBox.Show("Unable to write results to file.  Restart Valnevan-4 and try again.", "Valnevan message");
                }
                
            }
        }


        /// <summary>
        /// Two-step help. The first click shows brief instructions and sets the counter to 1. The
        /// next click appends a loading note and opens the user guide PDF from ProgramPath. Every
        /// outcome of the second step puts the counter back to 0, so the cycle starts again.
        /// </summary>
        private void OnClickHelp(object sender, RoutedEventArgs e)
        {

            if (HelpClickedCounter == 0)
            {
                xOutputBlock.Text =
                    "To make a prediction:\n\n" +
                    "1. Select your location of interest in the port name box. Either start typing the\n" +
                    "   name of the location or use the drop down list.\n" +
                    "2. Enter your start and end dates (manually or use the calendar)\n" +
                    "3. Specify the type of prediction you require. Default is high and low waters\n" +
                    "4. Select any additional options like datum, units, or number of decimal places\n" +
                    "5. Click the 'Compute Tides' button\n" +
                    "6. If you want a formatted tide table, select the layout in the drop down list next\n" +
                    "   to the 'Table' button, then click the button. The tide table appears in a new window.\n\n" +
                    "Click the help button again to see the user guide.\n\n";
                xHelp.Content = "Help";
                HelpClickedCounter = 1;
                return;
            }

            if (HelpClickedCounter == 1)
            {
                xOutputBlock.Text += "\n\n*** Attempting to load the user manual PDF file.  This may take a few seconds. ***\n\n";

                if (!File.Exists(ProgramPath + "Melvovia_UserGuide.pdf"))
                {
                    MessageBox.Show("Melvovia_UserGuide.pdf missing - try reinstalling the software.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    HelpClickedCounter = 0;
                    return;
                }

                try
                {
                    Process.Start(ProgramPath + "Melvovia_UserGuide.pdf");
                }
                catch
                {
                    MessageBox.Show("Unable to launch application to view User Guide PDF file", "Valnevan Message");
                    HelpClickedCounter = 0;
                }
                xHelp.Content = "Help";
                HelpClickedCounter = 0;
                
            }
        }


        /// <summary>
        /// Custom tables use layout code 99 with CTTparams. The first call creates the controls
        /// window at the screen corner and stops if it reports not OK. Later calls copy its
        /// controls into CTTparams through VisualsToParams, and a nonzero return cancels the table.
        /// </summary>
        private void OnClickCustomTT(object sender, RoutedEventArgs e)
        {
            if (OutputWindow.HowManyWindows() >= WINDOWLIMIT)
            {
                MessageBox.Show(String.Format("A maximum of {0} tide table windows can be open at once.", WINDOWLIMIT), "Message");
                return;
            }

            if (results == null) return;

            if (CustomControlsWindow.HowManyWindows() == 0)
            {
                CCwin = new CustomControlsWindow(CTTparams, this, CustomTTUserFont);
                CCwin.Left = 0;
                CCwin.Top = 0;
                if (CCwin.OKtoshow == true) CCwin.Show();
                else return;
            }
            else
            {
                if (CCwin.VisualsToParams() != 0) return;
            }

            output_window = new OutputWindow(results, 99, licence.LIC_Demo, MoonFontInstalled, CTTparams);
            if (output_window.OKtoshow == true) output_window.Show();

        }


        /// <summary>
        /// Opens another custom-layout table from the current results and CTTparams, subject only
        /// to the window limit. Unlike OnClickCustomTT, it does not refresh CTTparams from the
        /// controls window first.
        /// </summary>
        public void AnotherOutputWindow()
        {
            if (OutputWindow.HowManyWindows() >= WINDOWLIMIT)
            {
                MessageBox.Show(String.Format("Limited to {0} tide table windows open at one time.", WINDOWLIMIT), "Message");
                return;
            }

            output_window = new OutputWindow(results, 99, licence.LIC_Demo, MoonFontInstalled, CTTparams);
            if (output_window.OKtoshow == true) output_window.Show();
        }

        /// <summary>
        /// Advanced mode cannot change while any graph window is open: the checkbox is flipped back
        /// before AdvancedMode is read from it. Turning it on shows the third precision option,
        /// plus the graph edit controls when turning-point data exists. Turning it off moves a
        /// precision 3 choice to 2, leaves graph edit mode and re-enables the predict button.
        /// </summary>
        private void xAdvanced_Click(object sender, RoutedEventArgs e)
        {
            if (xAdvanced.IsChecked == true && GraphWindow.HowManyWindows() > 0)
            {
                MessageBox.Show("Close all graph windows before turning on advanced mode");
                xAdvanced.IsChecked = false;
            }
            else if (xAdvanced.IsChecked == false && GraphWindow.HowManyWindows() > 0)
            {
                MessageBox.Show("Close all graph windows before turning off advanced mode");
                xAdvanced.IsChecked = true;
            }
            AdvancedMode = xAdvanced.IsChecked == true;
            if (AdvancedMode == true)
            {
                xPrecision3.Visibility = Visibility.Visible;
                if (results != null && results.allHLWcount > 0 && results.allHLWdd != null)
                {
                    GEditCheckbox.Visibility = Visibility.Visible;
                    GEditInfoBtn.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (xPrecision3.IsChecked == true) xPrecision2.IsChecked = true;
                xPrecision3.Visibility = Visibility.Hidden;
                GEditCheckbox.IsChecked = false;
                GEditCheckbox.Visibility = Visibility.Hidden;
                GEditInfoBtn.Visibility = Visibility.Hidden;
                GEditMode = false;

                xPredictBtn.IsEnabled = true;                   // just incase switched on during graph edit
            }
        }

        /// <summary>
        /// Opens a real-time window for the selected port using the current units and datum choices
        /// (1 or 2 each). Only licensed harmonic ports (types 1 or 4) qualify, and only without
        /// shallow-water constituents and with a time zone within 0.001 of zero. A local CPort is
        /// used, so myPort is left unchanged.
        /// </summary>
        private void xRealTime_Click(object sender, RoutedEventArgs e)
        {
            if (RealTimeWindow.HowManyWindows() >= WINDOWLIMIT)
            {
                MessageBox.Show("Maximum of three real-time windows can be shown at a time.");
                return;
            }

            int index = xPortCombo.SelectedIndex;

            if (index == -1)
            {
                MessageBox.Show("Select a port from the drop down list before clicking the Real Time Window button", "Message");
                return;
            }

            CPort port;
            int retval = allPorts.GetPort(index, out port);

            if (port.isLicensed == false)
            {
                if (port.PortType == 4)
                { 
                    System.Windows.MessageBox.Show("You are not licenced to make predictions using your own harmonics. Please contact the RALDAVEX to purchase a licence extension (products@tidewise.example)", "Licence Message");
                }
                else
                { 
                    System.Windows.MessageBox.Show("You are not licenced to make predictions for that location. Please contact the RALDAVEX to purchase a licence extension (products@tidewise.example)", "Licence Message");
                }
                return;
            }

            // precaution - should never happen but just in case we fire it at some point out of sequence...
            if (retval != 0)
            {
                MessageBox.Show("Can't continue as problem getting port information (1)", "Error");
                return;
            }

            if (port.PortType != 1 && port.PortType != 4)
            {
                MessageBox.Show("Real Time display only available for ports based on harmonics (shown in Blue in drop down list)", "Message");
                return;
            }
            if (port.nswc > 0)
            {
                MessageBox.Show("Real Time display not available for ports based on shallow water corrections", "Message");
                return;
            }
            if (port.tzone > 0.001 || port.tzone < -0.001)
            {
                MessageBox.Show("Real Time display only available for ports to UTC time zone", "Message");
                return;
            }

            int vu = xUnits1.IsChecked == true ? 1 : 2;
            int z0 = xDatum1.IsChecked == true ? 1 : 2;
            RealTimeWindow RT = new RealTimeWindow(port, ProgramPath, vu, z0);
            if (RT.OKtoshow == true)
            {
                RT.Show();
            }

        }

        /// <summary>
        /// Copying LastRun.txt over LastNotify.txt records this session's start time as the clear
        /// time, so the notifications shown now count as cleared on the next run. The panel text is
        /// edited in place rather than rebuilt.
        /// </summary>
        private void ClearNotify_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear all notifications?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                string SourcePath = ProgDataFolder + "LastRun.txt";
                string DestinationPath = ProgDataFolder + "LastNotify.txt";
                System.IO.File.Copy(SourcePath, DestinationPath, true);


                string str = xOutputBlock.Text;
                // start + 23 is just past "Notifications cleared: " (22 characters plus the
                // space). Removing stop - start - 24 characters deletes the old value up to, but
                // not including, the newline before the first underscore line, and "Just Now" goes
                // in its place.
                int start = str.IndexOf("Notifications cleared:");
                int stop  = str.IndexOf("________");
                if (start > 0 && stop > 0 && stop > start)
                {
                    str = str.Remove(start + 23, stop - start - 24);
                    str = str.Insert(start + 23, "Just Now");
                }
                // If a critical notifications heading is present, everything from it up to the
                // next underscore run is replaced by a single line.
                start = str.IndexOf("CRITICAL NOTIFICATIONS");
                if (start > 0)
                {
                    stop = str.IndexOf("______",start);
                    if (start > 0 && stop > 0 && stop > start)
                    {
                        str = str.Remove(start, stop-start);
                        str = str.Insert(start, "NOTIFICATIONS have been cleared.\n");
                    }
                }
                xOutputBlock.Text = str;
            }


        }

        /// <summary>
        /// When graph or table windows are still open, Yes ends the whole process. No leaves those
        /// windows running after the main window has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (GraphWindow.HowManyWindows() > 0 || OutputWindow.HowManyWindows() > 0)
            {
                if (MessageBox.Show("There are some graph/tide table windows open. Do you want to close all windows?", "Closing...", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Environment.Exit(0);
                }
            }

        }

        /// <summary>
        /// In graph edit mode the text is rebuilt whenever this window regains focus, so it follows
        /// the results object that was also handed to the graph window.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (results != null && GEditMode == true)
            {
                RefreshTextOutput();
            }
        }

        /// <summary>
        /// Graph edit mode cannot change while a graph window is open, so the box is flipped back.
        /// While the mode is on, the predict button is disabled so results cannot be replaced
        /// during editing.
        /// </summary>
        private void GEditCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (GEditCheckbox.IsChecked == true && GraphWindow.HowManyWindows() > 0)
            {
                MessageBox.Show("Close all graph windows before enabling Graph Edit mode");
                GEditCheckbox.IsChecked = false;
            }
            else if (GEditCheckbox.IsChecked == false && GraphWindow.HowManyWindows() > 0)
            {
                MessageBox.Show("Close all graph windows before disabling Graph Edit mode");
                GEditCheckbox.IsChecked = true;
            }
            GEditMode = GEditCheckbox.IsChecked == true;
            if (GEditMode == true)
            {
                xPredictBtn.IsEnabled = false;
            }
            else
            {
                xPredictBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Compares index.dat's current write time with the value captured at startup and warns
        /// once per session if they differ. If reading the time throws, the check is skipped
        /// without a message.
        /// </summary>
        private void xPortCombo_GotFocus(object sender, RoutedEventArgs e)
        {
            // check if user replaced port data during this session //
            if (IndexModifiedMessageGiven == false)
            {
                string filename = ProgDataFolder + "index.dat";
                if (File.Exists(filename))
                {
                    DateTime dt;
                    try
                    {
                        dt = new DateTime();
                        dt = System.IO.File.GetLastWriteTime(filename);
                    }
                    catch { return; }
                    if (dt != IndexFileDateTimeModified)
                    {
                        MessageBox.Show("The index.dat file has been modified by an external program. Close down Valnevan-4 and restart it to load the new index.", "Important Message");
                        IndexModifiedMessageGiven = true;
                    }
                }
            }
        }

        private void GEditInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only shows an explanation. No state changes here.
            MessageBox.Show("The 'Graph-Edit' option appears when the tidal data you have just computed has a complex tidal pattern that lead " +
                "to more than 5 tides on one day and you elected to remove the extra tides. Valnevan will attempt to select the primary high " +
                "and low waters and remove others to leave no more than 5 tides on any given day.\n\nThe tides that are removed are shown as red " +
                "dots on the graph.\n\nSometimes the tides Valnevan elects to remove may not be the ones you want.  Therefore Valnevan will allow "+
                "you to swap two adjacent tides of the same type provided certain criteria are met.  To allow this kind of editing you must first "+
                "check this box which will temporarily disable predictions for other locations and time periods to be done while you are making " +
                "changes to the data.\n\nThis option should be used with extreme caution.", "Information box");
        }

        /// <summary>
        /// After SetPredTypeRadio enables the available types, ticks the first one in the order
        /// high/low, interval, high, low, stats. For example, bitmask 6 (high 4 plus low 2) ticks
        /// the high-only radio. OnTypeChanged is then called directly, so the interval and DST
        /// controls match even when the ticked radio did not change.
        /// </summary>
        private void xPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int Types = SetPredTypeRadio();
            if (Types == -1) { return; }
            if ((Types & 8) > 0)
            {
                xType1.IsChecked = true;                    // HLW
            }
            else if ((Types & 1) > 0)
            {
                xType2.IsChecked = true;                    // Interval
            }
            else if ((Types & 4) > 0)
            {
                xType3.IsChecked = true;                    // HW
            }
            else if ((Types & 2) > 0)
            {
                xType4.IsChecked = true;                    // LW
            }
            else if ((Types & 16) > 0)
            {
                xType5.IsChecked = true;                    // Major Stats
            }
            OnTypeChanged(this, new RoutedEventArgs());
        }
    }
}
