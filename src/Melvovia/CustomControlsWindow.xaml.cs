/*
 * Edits a set of custom tide table layout parameters through a WPF window. The constructor fills
 * the six font combo boxes, optionally adding a user font, and copies the parameter object into
 * the controls with ParamsToVisuals. VisualsToParams works the other way: it parses and
 * range-checks the controls, then returns 0 on success or 1 after showing a warning. The render,
 * reset, save and open buttons all go through these two methods, and save and open write and read
 * a fixed-order text file whose values start at column 21. A static counter lets callers tell
 * whether another instance is already open.
 */
using System;
using System.IO;
using System.Windows;

namespace Melvovia
{
    public partial class CustomControlsWindow : Window
    {
        /// <summary>
        /// Shared by all instances. The constructor raises it only from 0, so this code keeps it at
        /// 0 or 1, and Window_Closed lowers it again.
        /// </summary>
        public static int HowManyOpen = 0;                  // Count all instances
        /// <summary>
        /// Set in the constructor, and true only for the instance that found the shared count at 0.
        /// </summary>
        public bool OKtoshow = false;                    // Only open if none other open

        // We need to communicate with main screen. Pass a pointer
        public MainWindow mainwin;

        // This is where we store all the user's choices
        private CCustomTideTableParams CTTParams;

        // We need to add user's free font to the box
        public string CustomTTUserFont;

        /// <summary>
        /// Reads the shared counter so a caller can check it before constructing another window.
        /// </summary>
        public static int HowManyWindows()
        {
            return HowManyOpen;
        }
        /// <summary>
        /// _CTTParams is held for the window's lifetime and written by VisualsToParams, the reset
        /// button and the open button. When _userfont is not null, it is appended to every font
        /// list.
        /// </summary>
        public CustomControlsWindow(CCustomTideTableParams _CTTParams, MainWindow _mainwin, string _userfont = null)
        {
            // Must run first, because it creates the x-prefixed controls that the font lists and
            // ParamsToVisuals below write into.
            InitializeComponent();
            // Only the first instance increments. A second one built while the count is 1 gets
            // OKtoshow false and leaves the count unchanged.
            if (HowManyOpen == 0)
            {
                HowManyOpen++;
                OKtoshow = true;
            }
            else OKtoshow = false;

            CTTParams = _CTTParams;
            // Kept so the render button can ask the main window to produce output.
            mainwin = _mainwin;

            CustomTTUserFont = _userfont;
            // FontToIndex and IndexToFont treat combo index 7 as this appended user font entry.
            if(CustomTTUserFont!=null)
            {
                xTitFon.Items.Add(CustomTTUserFont);
                xSubFon.Items.Add(CustomTTUserFont);
                xDataFon.Items.Add(CustomTTUserFont);
                xDateFon.Items.Add(CustomTTUserFont);
                xFootFon.Items.Add(CustomTTUserFont);
                xMonFon.Items.Add(CustomTTUserFont);
            }
            // Runs after the user font is added, so a stored font equal to it can select index 7.
            ParamsToVisuals();
        }

        /// <summary>
        /// Lowers the shared count so that the next window constructed gets OKtoshow true.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            HowManyOpen--;
        }
        /// <summary>
        /// Maps a typeface name to a font combo index, comparing names exactly. The three Arial
        /// Narrow variants return 11 to 13, which are not combo positions; ParamsToVisuals turns
        /// them into index 1 plus the bold and italic boxes. Any unmatched name falls back to 0,
        /// the Arial entry.
        /// </summary>
        public int FontToIndex(string font)
        {
            if (font == "Arial") return 0;
            if (font == "Arial Narrow") return 1;
            if (font == "Arial Narrow Bold") return 11;
            if (font == "Arial Narrow Italic") return 12;
            if (font == "Arial Narrow Bold Italic") return 13;
            if (font == "Calibri") return 2;
            if (font == "Cambria") return 3;
            if (font == "Consolas") return 4;
            if (font == "Times New Roman") return 5;
            if (font == "Verdana") return 6;
            // Checked last, so a user font with the same name as a built-in one resolves to the
            // built-in index. With no user font, CustomTTUserFont is null and only a null font
            // matches here.
            if (font == CustomTTUserFont) return 7;
            return 0;
        }

        public string IndexToFont(int index, bool bold, bool italic)
        {
            if (index == 0) return "Arial";
            if (index == 1 && !bold && !italic) return "Arial Narrow";
            if (index == 1 && bold && !italic) return "Arial Narrow Bold";
            if (index == 1 && !bold && italic) return "Arial Narrow Italic";
            if (index == 1 && bold && italic) return "Arial Narrow Bold Italic";
            if (index == 2) return "Calibri";
            if (index == 3) return "Cambria";
            if (index == 4) return "Consolas";
            if (index == 5) return "Times New Roman";
            if (index == 6) return "Verdana";
            // Returns CustomTTUserFont, which is null when the window was built without a user
            // font.
            if (index ==7) return CustomTTUserFont;
            // Also reached for index -1, the SelectedIndex value when nothing is selected.
            return "Arial";
        }

        // Copy all values from CTTParams to the UI controls.
        public void ParamsToVisuals()
        {
            // TITLES AND HEADINGS
            xTitBld.IsChecked = CTTParams.TitleW == 3;
            xTitIta.IsChecked = CTTParams.TitleI == 1;
            xTitSiz.Text = CTTParams.TitleS.ToString();
            int z = FontToIndex(CTTParams.TitleF);
            if (z > 10)
            {
                xTitFon.SelectedIndex = 1;
                if (z == 11) xTitBld.IsChecked = true;
                if (z == 12) xTitIta.IsChecked = true;
                if (z == 13)
                {
                    xTitBld.IsChecked = true;
                    xTitIta.IsChecked = true;
                }
            }
            else xTitFon.SelectedIndex = z;

            // The same pattern repeats for subtitle, month, date, data and footer, so keep the six
            // blocks in step when changing one.
            xSubBld.IsChecked = CTTParams.SubtitleW == 3;
            xSubIta.IsChecked = CTTParams.SubtitleI == 1;
            xSubSiz.Text = CTTParams.SubtitleS.ToString();
            z = FontToIndex(CTTParams.SubtitleF);
            if (z > 10)
            {
                xSubFon.SelectedIndex = 1;
                if (z == 11) xSubBld.IsChecked = true;
                if (z == 12) xSubIta.IsChecked = true;
                if (z == 13)
                {
                    xSubBld.IsChecked = true;
                    xSubIta.IsChecked = true;
                }
            }
            else xSubFon.SelectedIndex = z;

            xMonBld.IsChecked = CTTParams.MonthW == 3;
            xMonIta.IsChecked = CTTParams.MonthI == 1;
            xMonSiz.Text = CTTParams.MonthS.ToString();
            z = FontToIndex(CTTParams.MonthF);
            if (z > 10)
            {
                xMonFon.SelectedIndex = 1;
                if (z == 11) xMonBld.IsChecked = true;
                if (z == 12) xMonIta.IsChecked = true;
                if (z == 13)
                {
                    xMonBld.IsChecked = true;
                    xMonIta.IsChecked = true;
                }
            }
            else xMonFon.SelectedIndex = z;

            xDateBld.IsChecked = CTTParams.DateW == 3;
            xDateIta.IsChecked = CTTParams.DateI == 1;
            xDateSiz.Text = CTTParams.DateS.ToString();
            z = FontToIndex(CTTParams.DateF);
            if (z > 10)
            {
                xDateFon.SelectedIndex = 1;
                if (z == 11) xDateBld.IsChecked = true;
                if (z == 12) xDateIta.IsChecked = true;
                if (z == 13)
                {
                    xDateBld.IsChecked = true;
                    xDateIta.IsChecked = true;
                }
            }
            else xDateFon.SelectedIndex = z;

            xDataBld.IsChecked = CTTParams.DataW == 3;
            xDataIta.IsChecked = CTTParams.DataI == 1;
            xDataSiz.Text = CTTParams.DataS.ToString();
            z = FontToIndex(CTTParams.DataF);
            if (z > 10)
            {
                xDataFon.SelectedIndex = 1;
                if (z == 11) xDataBld.IsChecked = true;
                if (z == 12) xDataIta.IsChecked = true;
                if (z == 13)
                {
                    xDataBld.IsChecked = true;
                    xDataIta.IsChecked = true;
                }
            }
            else xDataFon.SelectedIndex = z;

            xFootBld.IsChecked = CTTParams.FooterW == 3;
            xFootIta.IsChecked = CTTParams.FooterI == 1;
            xFootSiz.Text = CTTParams.FooterS.ToString();
            z = FontToIndex(CTTParams.FooterF);
            if (z > 10)
            {
                xFootFon.SelectedIndex = 1;
                if (z == 11) xFootBld.IsChecked = true;
                if (z == 12) xFootIta.IsChecked = true;
                if (z == 13)
                {
                    xFootBld.IsChecked = true;
                    xFootIta.IsChecked = true;
                }
            }
            else xFootFon.SelectedIndex = z;

            // PRESENTATION DETAILS
            xShowDay.IsChecked = CTTParams.ShowDays;
            xShowMoon.IsChecked = CTTParams.ShowMoons;
            xShowLocation.IsChecked = CTTParams.ShowLatLng;
            xShowUnits.IsChecked = CTTParams.ShowTimeHeight;
            xShowFooter.IsChecked = CTTParams.ShowFooter;

            // Values outside 1 to 4 check no button here, leaving the group as it already was.
            if (CTTParams.MonthsPerPage == 1) xMPP1.IsChecked = true;
            if (CTTParams.MonthsPerPage == 2) xMPP2.IsChecked = true;
            if (CTTParams.MonthsPerPage == 3) xMPP3.IsChecked = true;
            if (CTTParams.MonthsPerPage == 4) xMPP4.IsChecked = true;

            if (CTTParams.ColumnsPerMonth == 1) xCPM1.IsChecked = true;
            if (CTTParams.ColumnsPerMonth == 2) xCPM2.IsChecked = true;
            if (CTTParams.ColumnsPerMonth == 3) xCPM3.IsChecked = true;
            if (CTTParams.ColumnsPerMonth == 4) xCPM4.IsChecked = true;

            // Any value other than 0 selects the second option.
            if (CTTParams.PortnameSelect == 0) xPortNameSL1.IsChecked = true;
            else xPortNameSL2.IsChecked = true;

            // Values other than 2 and 3 select the first button, including the 0 that
            // VisualsToParams stores for that option.
            if (CTTParams.TitleLines == 2) xTLines2.IsChecked = true;
            else if (CTTParams.TitleLines == 3) xTLines3.IsChecked = true;
            else xTLines1.IsChecked = true;

            if (CTTParams.ColumnLines == 2) xCLines2.IsChecked = true;
            else if (CTTParams.ColumnLines == 3) xCLines3.IsChecked = true;
            else xCLines1.IsChecked = true;

            if (CTTParams.FooterLines == 2) xFLines2.IsChecked = true;
            else if (CTTParams.FooterLines == 3) xFLines3.IsChecked = true;
            else xFLines1.IsChecked = true;

            // LAYOUT

            xMarginLR.Text = CTTParams.XMarginOffset.ToString();
            // Offsets are shown as stored, because the allowed ranges are enforced only when
            // VisualsToParams reads them back.
            xMarginTB.Text = CTTParams.YMarginOffset.ToString();
            xPosDateH.Text = CTTParams.XDateOffset.ToString();
            xPosDateV.Text = CTTParams.YDateOffset.ToString();
            xPosTime.Text = CTTParams.XTimeOffset.ToString();
            xPosHeight.Text = CTTParams.XHeightOffset.ToString();

            if (CTTParams.DatumStmt == 0) xDatumSL1.IsChecked = true;
            else xDatumSL2.IsChecked = true;

            if (CTTParams.TimeZoneStmt == 0) xTimeZoneSL1.IsChecked = true;
            else xTimeZoneSL2.IsChecked = true;
            xFooterText.Text = CTTParams.Footer;
        }

        // Copy all the control values to CTTParams to be passed to main window.
        // First, check they are all sensible.
        public int VisualsToParams()
        {
            // Returns 0 when every control held a usable value and 1 after a warning. Fields are
            // written as they are read, so on a 1 the earlier fields are already changed in
            // CTTParams. When a range check fails, the out-of-range numbers themselves are also
            // already stored.
            CTTParams.TitleW = xTitBld.IsChecked == true ? 3 : 0;
            CTTParams.SubtitleW = xSubBld.IsChecked == true ? 3 : 0;
            CTTParams.MonthW = xMonBld.IsChecked == true ? 3 : 0;
            CTTParams.DateW = xDateBld.IsChecked == true ? 3 : 0;
            CTTParams.DataW = xDataBld.IsChecked == true ? 3 : 0;
            CTTParams.FooterW = xFootBld.IsChecked == true ? 3 : 0;

            CTTParams.TitleI = xTitIta.IsChecked == true ? 1 : 0;
            CTTParams.SubtitleI = xSubIta.IsChecked == true ? 1 : 0;
            CTTParams.MonthI = xMonIta.IsChecked == true ? 1 : 0;
            CTTParams.DateI = xDateIta.IsChecked == true ? 1 : 0;
            CTTParams.DataI = xDataIta.IsChecked == true ? 1 : 0;
            CTTParams.FooterI = xFootIta.IsChecked == true ? 1 : 0;

            // Non-digits, empty text or a value beyond the Int32 range all land in the catch.
            // Sizes parsed before the failing box keep their new values.
            try
            {
                CTTParams.TitleS = Convert.ToInt32(xTitSiz.Text);
                CTTParams.SubtitleS = Convert.ToInt32(xSubSiz.Text);
                CTTParams.MonthS = Convert.ToInt32(xMonSiz.Text);
                CTTParams.DateS = Convert.ToInt32(xDateSiz.Text);
                CTTParams.DataS = Convert.ToInt32(xDataSiz.Text);
                CTTParams.FooterS = Convert.ToInt32(xFootSiz.Text);
            }
            catch
            {
                // Returning 1 leaves the window open with the user's text untouched, so the box
                // can be corrected.
                MessageBox.Show("Please only enter whole numbers in the font size boxes", "Warning");
                return 1;
            }

            // Uses the bold and italic boxes so that Arial Narrow gets its variant name; for
            // example, index 1 with italic only gives "Arial Narrow Italic".
            CTTParams.TitleF = IndexToFont(xTitFon.SelectedIndex, xTitBld.IsChecked == true, xTitIta.IsChecked == true);
            CTTParams.SubtitleF = IndexToFont(xSubFon.SelectedIndex, xSubBld.IsChecked == true, xSubIta.IsChecked == true);
            CTTParams.MonthF = IndexToFont(xMonFon.SelectedIndex, xMonBld.IsChecked == true, xMonIta.IsChecked == true);
            CTTParams.DateF = IndexToFont(xDateFon.SelectedIndex, xDateBld.IsChecked == true, xDateIta.IsChecked == true);
            CTTParams.DataF = IndexToFont(xDataFon.SelectedIndex, xDataBld.IsChecked == true, xDataIta.IsChecked == true);
            CTTParams.FooterF = IndexToFont(xFootFon.SelectedIndex, xFootBld.IsChecked == true, xFootIta.IsChecked == true);

            // Compared with false, so an indeterminate (null) check box counts as shown.
            CTTParams.ShowDays = xShowDay.IsChecked != false;
            CTTParams.ShowMoons = xShowMoon.IsChecked != false;
            CTTParams.ShowLatLng = xShowLocation.IsChecked != false;
            CTTParams.ShowTimeHeight = xShowUnits.IsChecked != false;
            CTTParams.ShowFooter = xShowFooter.IsChecked != false;

            // Each radio group needs one checked button. If none is checked, a message is shown
            // and Environment.Exit ends the whole process instead of returning.
            if (xMPP1.IsChecked == true) CTTParams.MonthsPerPage = 1;
            else if (xMPP2.IsChecked == true) CTTParams.MonthsPerPage = 2;
            else if (xMPP3.IsChecked == true) CTTParams.MonthsPerPage = 3;
            else if (xMPP4.IsChecked == true) CTTParams.MonthsPerPage = 4;
            else
            {
                MessageBox.Show("Critital Error 1001 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            if (xCPM1.IsChecked == true) CTTParams.ColumnsPerMonth = 1;
            else if (xCPM2.IsChecked == true) CTTParams.ColumnsPerMonth = 2;
            else if (xCPM3.IsChecked == true) CTTParams.ColumnsPerMonth = 3;
            else if (xCPM4.IsChecked == true) CTTParams.ColumnsPerMonth = 4;
            else
            {
                MessageBox.Show("Critital Error 1002 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            if (xPortNameSL1.IsChecked == true) CTTParams.PortnameSelect = 0;
            else if (xPortNameSL2.IsChecked == true) CTTParams.PortnameSelect = 1;
            else
            {
                MessageBox.Show("Critital Error 1003 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            // The first option stores 0, not 1, and ParamsToVisuals maps 0 back to the first
            // button. A stored 1 therefore becomes 0 after one round trip through the controls.
            if (xTLines1.IsChecked == true) CTTParams.TitleLines = 0;
            else if (xTLines2.IsChecked == true) CTTParams.TitleLines = 2;
            else if (xTLines3.IsChecked == true) CTTParams.TitleLines = 3;
            else
            {
                MessageBox.Show("Critital Error 1004 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            if (xCLines1.IsChecked == true) CTTParams.ColumnLines = 0;
            else if (xCLines2.IsChecked == true) CTTParams.ColumnLines = 2;
            else if (xCLines3.IsChecked == true) CTTParams.ColumnLines = 3;
            else
            {
                MessageBox.Show("Critital Error 1005 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            if (xFLines1.IsChecked == true) CTTParams.FooterLines = 0;
            else if (xFLines2.IsChecked == true) CTTParams.FooterLines = 2;
            else if (xFLines3.IsChecked == true) CTTParams.FooterLines = 3;
            else
            {
                MessageBox.Show("Critital Error 1006 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            // Parsed in order, so a failure stops at that box with the earlier offsets already
            // stored.
            try
            {
                CTTParams.XMarginOffset = Convert.ToInt32(xMarginLR.Text);
                CTTParams.YMarginOffset = Convert.ToInt32(xMarginTB.Text);
                CTTParams.XDateOffset = Convert.ToInt32(xPosDateH.Text);
                CTTParams.YDateOffset = Convert.ToInt32(xPosDateV.Text);
                CTTParams.XTimeOffset = Convert.ToInt32(xPosTime.Text);
                CTTParams.XHeightOffset = Convert.ToInt32(xPosHeight.Text);
            }
            catch
            {
                MessageBox.Show("Please only enter whole numbers in the Margin Offset and Relative Positioning boxes", "Warning");
                return 1;
            }

            // Checked in this order: margins, horizontal date, time, height, then vertical date,
            // and only the first out-of-range value is reported. Bounds are inclusive; for
            // example, a margin of -250 passes and -251 fails.
            if (CTTParams.XMarginOffset < -250 || CTTParams.XMarginOffset > 1000)
            {
                MessageBox.Show("Left/Right margin offset must be in range -250 to 1000", "Warning");
                return 1;
            }
            if (CTTParams.YMarginOffset < -250 || CTTParams.YMarginOffset > 1000)
            {
                MessageBox.Show("Top/Bottom margin offset must be in range -250 to 1000", "Warning");
                return 1;
            }
            if (CTTParams.XDateOffset < 20 || CTTParams.XDateOffset > 100)
            {
                MessageBox.Show("Horizontal date offset must be in range 20 to 100", "Warning");
                return 1;
            }
            if (CTTParams.XTimeOffset < 30 || CTTParams.XTimeOffset > 100)
            {
                MessageBox.Show("Time offset must be in range 30 to 100", "Warning");
                return 1;
            }
            if (CTTParams.XHeightOffset < 30 || CTTParams.XHeightOffset > 100)
            {
                MessageBox.Show("Height offset must be in range 30 to 100", "Warning");
                return 1;
            }
            if (CTTParams.YDateOffset < -20 || CTTParams.YDateOffset > 60)
            {
                MessageBox.Show("Vertical date offset must be in range -20 to 60", "Warning");
                return 1;
            }

            // The datum and time-zone groups are read after the range checks, so they stay
            // unchanged when a check returns 1.
            if (xDatumSL1.IsChecked == true) CTTParams.DatumStmt = 0;
            else if (xDatumSL2.IsChecked == true) CTTParams.DatumStmt = 1;
            else
            {
                MessageBox.Show("Critital Error 1007 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }

            if (xTimeZoneSL1.IsChecked == true) CTTParams.TimeZoneStmt = 0;
            else if (xTimeZoneSL2.IsChecked == true) CTTParams.TimeZoneStmt = 1;
            else
            {
                MessageBox.Show("Critital Error 1008 in Custom Controls Window", "Should never happen");
                Environment.Exit(1);
            }
            CTTParams.Footer = xFooterText.Text;
            // Derived only on success; for example, 3 months per page with 2 columns per month
            // gives 6.
            CTTParams.NumColumns = CTTParams.ColumnsPerMonth * CTTParams.MonthsPerPage;
            return 0;
        }

        // All the button clicks
        private void xBtnRender_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is rendered if validation failed, because the warning has already been
            // shown.
            if (VisualsToParams() != 0) return;
            mainwin.AnotherOutputWindow();
        }

        private void xResetDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Resets the parameter object, then copies it into the controls so the window shows
            // the defaults.
            CTTParams.SetATTDefaults();
            ParamsToVisuals();
        }

        private void xBtnSaveFormat_Click(object sender, RoutedEventArgs e)
        {
            // Save in the shared application data folder
            string saveDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melvovia\\";

            // The dialog starts in the Melvovia folder under the common application data path and
            // offers only .ctt files.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = saveDir,
                DefaultExt = ".ctt",
                Filter = "Custom Tide Table Layout|*.ctt"
            };

            // Get file name from user
            if (dlg.ShowDialog() == true)
            {
                // Brings CTTParams up to date from the controls before anything is written.
                VisualsToParams();

                StreamWriter sw = new StreamWriter(dlg.FileName);
                // The embedded "\n" plus WriteLine's own line end produces an empty second line,
                // which the loader skips with one extra ReadLine.
                sw.WriteLine("Custom Tide Table Layout File for Valnevan-4\n");
                // Every label is padded to exactly 21 characters, counting the colon and trailing
                // spaces, so the loader can take each value with Substring(21). Changing a label's
                // width or the line order breaks files already saved.
                sw.WriteLine("Title Font Typeface: " + CTTParams.TitleF);
                sw.WriteLine("Title Font Size:     " + string.Format("{0}", CTTParams.TitleS));
                // Bold is saved as Y only for weight 3, and italic as Y only for 1, matching the
                // loader's mapping of Y to 3 and to 1.
                sw.WriteLine("Title Font Bold:     " + (CTTParams.TitleW == 3 ? "Y" : "N"));
                sw.WriteLine("Title Font Italic:   " + (CTTParams.TitleI == 1 ? "Y" : "N"));
                sw.WriteLine("Subti Font Typeface: " + CTTParams.SubtitleF);
                sw.WriteLine("Subti Font Size:     " + string.Format("{0}", CTTParams.SubtitleS));
                sw.WriteLine("Subti Font Bold:     " + (CTTParams.SubtitleW == 3 ? "Y" : "N"));
                sw.WriteLine("Subti Font Italic:   " + (CTTParams.SubtitleI == 1 ? "Y" : "N"));
                sw.WriteLine("Month Font Typeface: " + CTTParams.MonthF);
                sw.WriteLine("Month Font Size:     " + string.Format("{0}", CTTParams.MonthS));
                sw.WriteLine("Month Font Bold:     " + (CTTParams.MonthW == 3 ? "Y" : "N"));
                sw.WriteLine("Month Font Italic:   " + (CTTParams.MonthI == 1 ? "Y" : "N"));
                sw.WriteLine("Date  Font Typeface: " + CTTParams.DateF);
                sw.WriteLine("Date  Font Size:     " + string.Format("{0}", CTTParams.DateS));
                sw.WriteLine("Date  Font Bold:     " + (CTTParams.DateW == 3 ? "Y" : "N"));
                sw.WriteLine("Date  Font Italic:   " + (CTTParams.DateI == 1 ? "Y" : "N"));
                sw.WriteLine("Data  Font Typeface: " + CTTParams.DataF);
                sw.WriteLine("Data  Font Size:     " + string.Format("{0}", CTTParams.DataS));
                sw.WriteLine("Data  Font Bold:     " + (CTTParams.DataW == 3 ? "Y" : "N"));
                sw.WriteLine("Data  Font Italic:   " + (CTTParams.DataI == 1 ? "Y" : "N"));
                sw.WriteLine("Footr Font Typeface: " + CTTParams.FooterF);
                sw.WriteLine("Footr Font Size:     " + string.Format("{0}", CTTParams.FooterS));
                sw.WriteLine("Footr Font Bold:     " + (CTTParams.FooterW == 3 ? "Y" : "N"));
                sw.WriteLine("Footr Font Italic:   " + (CTTParams.FooterI == 1 ? "Y" : "N"));
                sw.WriteLine("Show days of week:   " + (CTTParams.ShowDays ? "Y" : "N"));
                sw.WriteLine("Show moon symbols:   " + (CTTParams.ShowMoons ? "Y" : "N"));
                sw.WriteLine("Show Location:       " + (CTTParams.ShowLatLng ? "Y" : "N"));
                sw.WriteLine("Show Units:          " + (CTTParams.ShowTimeHeight ? "Y" : "N"));
                sw.WriteLine("Show Footer:         " + (CTTParams.ShowFooter ? "Y" : "N"));
                sw.WriteLine("Months per page:     " + string.Format("{0}", CTTParams.MonthsPerPage));
                sw.WriteLine("Columns per month:   " + string.Format("{0}", CTTParams.ColumnsPerMonth));
                // Port name, datum and time-zone choices are written as L for 1 and S for anything
                // else.
                sw.WriteLine("Port name (S/L):     " + (CTTParams.PortnameSelect == 1 ? "L" : "S"));
                sw.WriteLine("Datum Stmt (S/L):    " + (CTTParams.DatumStmt == 1 ? "L" : "S"));
                sw.WriteLine("Time Zone Stmt (S/L):" + (CTTParams.TimeZoneStmt == 1 ? "L" : "S"));
                sw.WriteLine("Title Lines:         " + string.Format("{0}", CTTParams.TitleLines));
                sw.WriteLine("Column Lines:        " + string.Format("{0}", CTTParams.ColumnLines));
                sw.WriteLine("Footer Lines:        " + string.Format("{0}", CTTParams.FooterLines));
                sw.WriteLine("Margin offset LR:    " + string.Format("{0}", CTTParams.XMarginOffset));
                sw.WriteLine("Margin offset TB:    " + string.Format("{0}", CTTParams.YMarginOffset));
                sw.WriteLine("Position Date H:     " + string.Format("{0}", CTTParams.XDateOffset));
                sw.WriteLine("Position Date V:     " + string.Format("{0}", CTTParams.YDateOffset));
                sw.WriteLine("Position Times H:    " + string.Format("{0}", CTTParams.XTimeOffset));
                sw.WriteLine("Position Heights H:  " + string.Format("{0}", CTTParams.XHeightOffset));
                // The footer is the last line and is read back as a single line.
                sw.WriteLine("Footer text:         " + CTTParams.Footer);

                sw.Close();
            }
        }

        // It isn't very clever to load a whole set of file description values into a record, but
        // very convenient.
        // Must keep this loader code in step with the save code because we don't check.

        private void xBtnOpenFormat_Click(object sender, RoutedEventArgs e)
        {
            // Open file from the shared application data folder
            string saveDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melvovia\\";
            // Same folder and filter as the save dialog.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = saveDir,
                DefaultExt = ".ctt",
                Filter = "Custom Tide Table Layout|*.ctt"
            };
            // Any reading failure is caught and reported as an edited or corrupt file. Examples
            // are a missing line, a line shorter than 21 characters or a non-numeric size.
            try
            {
                // If the dialog is cancelled, nothing is read and control falls through to
                // ParamsToVisuals with the parameters unchanged.
                if (dlg.ShowDialog() == true)
                {
                    StreamReader sr = new StreamReader(dlg.FileName);

                    // Only the first 29 characters of the header are compared, so the rest of that
                    // line may differ. An empty file or a shorter first line throws and is caught
                    // below.
                    if (sr.ReadLine().Substring(0, 29) != "Custom Tide Table Layout File")
                    {
                        sr.Close();
                        MessageBox.Show("This is not a valid CTT file.");
                        return;
                    }
                    // Skips the empty line produced by the "\n" in the saved header.
                    sr.ReadLine();

                    // Lines are consumed strictly in save order with no label check, so a
                    // reordered file loads values into the wrong fields or fails to parse.
                    CTTParams.TitleF = sr.ReadLine().Substring(21);
                    // Convert.ToInt32 throws on an empty value, such as a line exactly 21
                    // characters long.
                    CTTParams.TitleS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.TitleW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.TitleI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    CTTParams.SubtitleF = sr.ReadLine().Substring(21);
                    CTTParams.SubtitleS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.SubtitleW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.SubtitleI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    CTTParams.MonthF = sr.ReadLine().Substring(21);
                    CTTParams.MonthS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.MonthW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.MonthI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    CTTParams.DateF = sr.ReadLine().Substring(21);
                    CTTParams.DateS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.DateW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.DateI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    CTTParams.DataF = sr.ReadLine().Substring(21);
                    CTTParams.DataS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.DataW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.DataI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    CTTParams.FooterF = sr.ReadLine().Substring(21);
                    CTTParams.FooterS = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.FooterW = sr.ReadLine().Substring(21) == "Y" ? 3 : 0;
                    CTTParams.FooterI = sr.ReadLine().Substring(21) == "Y" ? 1 : 0;
                    // Only the single character at column 21 is examined, and anything other than
                    // Y reads as false.
                    CTTParams.ShowDays = sr.ReadLine().Substring(21, 1) == "Y" ? true : false;
                    CTTParams.ShowMoons = sr.ReadLine().Substring(21, 1) == "Y" ? true : false;
                    CTTParams.ShowLatLng = sr.ReadLine().Substring(21, 1) == "Y" ? true : false;
                    CTTParams.ShowTimeHeight = sr.ReadLine().Substring(21, 1) == "Y" ? true : false;
                    CTTParams.ShowFooter = sr.ReadLine().Substring(21, 1) == "Y" ? true : false;
                    // Loaded numbers are not range-checked here. The limits in VisualsToParams
                    // apply only when the controls are next read back.
                    CTTParams.MonthsPerPage = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.ColumnsPerMonth = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.PortnameSelect = sr.ReadLine().Substring(21) == "L" ? 1 : 0;
                    CTTParams.DatumStmt = sr.ReadLine().Substring(21) == "L" ? 1 : 0;
                    CTTParams.TimeZoneStmt = sr.ReadLine().Substring(21) == "L" ? 1 : 0;
                    CTTParams.TitleLines = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.ColumnLines = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.FooterLines = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.XMarginOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.YMarginOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.XDateOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.YDateOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.XTimeOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.XHeightOffset = Convert.ToInt32(sr.ReadLine().Substring(21));
                    CTTParams.Footer = sr.ReadLine().Substring(21);
                    sr.Close();
                }
            }
            catch
            {
                // Fields read before the failure stay in CTTParams. Returning here skips
                // ParamsToVisuals, so the controls keep showing the earlier values.
                MessageBox.Show("Problem reading the Custom Tide Table layout file. It appears to have been manually edited or corrupted.", "Valnevan Message");
                return;
            }
            // Shows the loaded values, with Arial Narrow variant names turned back into index 1
            // plus bold and italic boxes.
            ParamsToVisuals();
            return;
        }
    }
}
