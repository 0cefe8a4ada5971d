/*
 * Turns a stored tide prediction into a multi-page printable document shown in a WPF window. The
 * constructor first asks HowManyPages how many pages the chosen layout code needs, where a
 * negative result is an error code. It then calls one layout builder, which checks the prediction
 * type and fills the shared layout field with fonts and with text and line elements, each tagged
 * with a page index. The builder returns 0 on success. Only then does SetupDocument put each page
 * index on an A4-sized FixedPage in fixedDoc, and static counters shared by all instances count
 * open windows and cascade each new window's position.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace Melvovia
{
    public partial class OutputWindow : Window
    {

        /// <summary>
        /// Count of windows whose document was built. It is raised at the end of a successful
        /// constructor, lowered in Window_Closed, and read by IsAlreadyOpen and HowManyWindows.
        /// </summary>
        static public int HowManyOpen = 0;
        /// <summary>
        /// Screen position for the next window, shared by all instances. The constructor reads it
        /// as it stands, then after a successful open moves it 30 right and 30 down, and wraps it
        /// back to 535,0 once yposition reaches positionreset * 30.
        /// </summary>
        static public int xposition = 535;
        static public int yposition = 0;
        /// <summary>
        /// Number of cascade steps before the position wraps. With 6, windows open at y = 0, 30,
        /// 60, 90, 120 and 150, and the seventh starts again at 0.
        /// </summary>
        static public int positionreset = 6;

        /// <summary>
        /// Cleared whenever the constructor gives up: a page-count error, a refused data adjustment
        /// or a builder returning non-zero. SetupDocument is only reached while it is still true.
        /// </summary>
        public bool OKtoshow;
        /// <summary>
        /// Moon-phase letters A to D in the day rows are only added while this is true, because
        /// they are drawn with the moon-symbol font. The legend letters in the footers are added
        /// either way.
        /// </summary>
        public bool MoonFontInstalled;
        public string OW_portname;
        /// <summary>
        /// The prediction being drawn. The builders read its HLW arrays (one entry per high or low
        /// water, in date order) or its IVL arrays (one height per interval step), plus its FMT
        /// format settings and META text.
        /// </summary>
        public CResults results;
        /// <summary>
        /// Replaced by whichever builder the constructor chose, then read once per page by
        /// SetupDocument through the CCanvas constructor.
        /// </summary>
        public CLayout layout;
        /// <summary>
        /// Reassigned to each page's canvas in turn inside SetupDocument, so after it finishes it
        /// holds the last page's canvas.
        /// </summary>
        public CCanvas draw_canvas;
        /// <summary>
        /// Set when the constructor's _demo argument is exactly 1. Each builder then adds one large
        /// banner element drawn with its last, largest font.
        /// </summary>
        public bool DemoOnly;

    
        /// <summary>
        /// Builds the window for one prediction and one layout code. Codes 0 to 3 and 7 are
        /// calendar tables, 4 and 5 morning/afternoon tables, 6 a four-month landscape table, 8 the
        /// interval-height table, 99 a custom table from CTTParams and 90 a test grid; anything
        /// else gets the error page. Callers should look at OKtoshow afterwards.
        /// </summary>
        public OutputWindow(CResults res, int selectLayout, int _demo, bool _moonfont, CCustomTideTableParams CTTParams = null)
        {
            // InitializeComponent creates the controls declared in the window's markup, including
            // fixedDoc, which SetupDocument fills later, so it must run before anything else here.
            InitializeComponent();

            results = res;
            OKtoshow = true;

            // The position is read from the shared cascade values before this window is counted,
            // so the first window opens at 535,0.
            this.Top = yposition;
            this.Left = xposition;
            MoonFontInstalled = _moonfont;

            // Only the value 1 turns the demo banner on; every other value gives the normal table.
            DemoOnly = (_demo == 1) ? true : false;

            // A custom layout cannot be sized without its parameters, so the constructor stops
            // before any message or page counting. HowManyPages would report -4 for this case, and
            // no message below handles that code.
            if ((selectLayout == 99) && (CTTParams == null))
            {
                // error in calling programme
                return;
            }

            // No table draws more than five tides a day, so when some day has six or more the
            // title warns that tides are missing. results may still be null here; that case is
            // caught by HowManyPages next, with code -3.
            if ((results != null) && (results.HLWmaxperday >= 6))
            {
                this.Title += "   ** Not all tides displayed as some days have more than five high or low waters **";
            }
                

            // pageMax is either the page count for this layout or a negative code: -1 for more
            // than 24 pages, -2 when the prediction type and layout do not match, -3 for no
            // prediction, -4 for a custom layout without parameters.
            int pageMax = HowManyPages(selectLayout, CTTParams);
            if (pageMax < 0)
            {
                if (pageMax == -1)
                {
                    MessageBox.Show("Error - too many pages needed.  Shorten prediction period.", "Error");
                }
                if (pageMax == -2)
                {
                    MessageBox.Show("Prediction type and tide table layout don't match.", "Error");
                }
                if (pageMax == -3)
                {
                    MessageBox.Show("No prediction has been made.", "Error");
                }
                // After any page-count error no builder runs and no page is created.
                OKtoshow = false;
                return;
            }

            // Adjusted data has been altered to fit the morning/afternoon slot formats. Layouts 4
            // to 6 go straight on, while every other layout first asks the user whether to show
            // the adjusted values; answering No leaves the window unbuilt.
            if (results.slotDataAdjusted)
            {
                if ((selectLayout < 4) || (selectLayout > 6))
                {
                    // no we don't want to continue
                    if (MessageBox.Show("Data was adjusted to fit with a previously selected tide table format.  Would you like to continue with the adjusted data?\n\nIf you select 'No' the tide table will not be shown, and you will need to recompute the data to get back to the original values.\n\nSee the user guide for more information on data adjustments.", "Intervention required...", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        OKtoshow = false;
                        return;
                    }
                }
            }

            // default is a tide table
            bool landscape = false;

            // Each builder returns 0 on success, and any other result clears OKtoshow. Layout 0
            // has its own builder, while 1 to 3 and 7 are presets passed to TideTableCustom. Only
            // layouts 6 and 8 set landscape pages.
            switch (selectLayout)
            {   
                case 90:
                    // Code 90 draws the test grid, which returns 0 in every case.
                    if (Test_CreateLayout() != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 0:
                    if (TideTable1(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 1:
                    if (TideTable2(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 2:
                    if (TideTable3(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 3:
                    if (TideTable4(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 4:
                    if (TideTableAMPM1(pageMax) != 0)
                    {
                        OKtoshow = false;
                        // The message depends on slotDataAdjustFail. False means the user can
                        // still accept an adjustment when prompted; true means an adjustment was
                        // tried and could not be made with minor changes, so this layout is
                        // unavailable for the data.
                        if (results.slotDataAdjustFail == false)
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. When prompted to adjust the data, you need to select yes before this tide table can be displayed for this location.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. The attempt to adjust the data to fit the format was unsuccessful as it would have involved more than just minor adjustments being made.  Therefore this tide table layout is not available for this location/time period.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    break;

                case 5:
                    if (TideTableAMPM2(pageMax) != 0)
                    {
                        OKtoshow = false;
                        if (results.slotDataAdjustFail == false)
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. When prompted to adjust the data, you need to select yes before this tide table can be displayed for this location.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. The attempt to adjust the data to fit the format was unsuccessful as it would have involved more than just minor adjustments being made.  Therefore this tide table layout is not available for this location/time period.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    break;

                case 6:
                    if (TideTableSecport(pageMax) != 0)
                    {
                        OKtoshow = false;
                        if (results.slotDataAdjustFail == false)
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. When prompted to adjust the data, you need to select yes before this tide table can be displayed for this location.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Unable to display this tide table format for the currently predicted data.\n\nThere are probably too many tides on one or more days, or there are multiple tides which require the same slot on the tide table. The attempt to adjust the data to fit the format was unsuccessful as it would have involved more than just minor adjustments being made.  Therefore this tide table layout is not available for this location/time period.", "This tide table format is not available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    // Landscape is set even when the builder failed; that is harmless, because the
                    // OKtoshow test below returns before the flag is used.
                    landscape = true;
                    break;

                case 7:
                    if (MiniATT(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                case 8:
                    if (HourlyHeightsTT(pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    landscape = true;
                    break;

                case 99:
                    // The parameters were already checked for null at the top of the constructor,
                    // so the custom builder always receives a parameter set.
                    if (TideTableCustom(CTTParams, pageMax) != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                // Code 999 and any unlisted code fall back to the error page, whose builder
                // returns 0, so a window still opens and shows that page.
                case 999:
                    if (ErrorMessage() != 0)
                    {
                        OKtoshow = false;
                    }
                    break;

                default:
                    if (ErrorMessage() != 0)
                    {
                        OKtoshow = false;
                    }
                    break;
            }

            // Stopping here after any failure means no page is built, the window is not counted,
            // and the cascade position does not move.
            if (false == OKtoshow)
            {
                return;
            }

            

            // Renders pageMax pages from the layout just built. The HLW builders check that their
            // own page grouping matches pageMax before adding elements, so the page indices line
            // up.
            SetupDocument(pageMax, landscape);

            // The window is counted only after a successful build, which matches the decrement in
            // Window_Closed.
            HowManyOpen++;
            xposition += 30;
            yposition += 30;
            // Worked example: starting at (535,0), later windows open at (565,30), (595,60), and
            // so on up to (685,150). After that sixth open, y becomes 180, which equals 6 * 30, so
            // both values wrap back to 535,0.
            if (yposition >= positionreset * 30)
            {
                xposition = 535;
                yposition = 0;
            }


        }


        // number of pages required for the tide table depending on date range (max 24) .. returns the page count, or a negative error code
        private int HowManyPages(int layout, CCustomTideTableParams CTTParams = null)
        {
            // Month indices are year * 12 + month, so subtracting two of them counts months across
            // year ends. For example, December 2024 is 24300 and January 2025 is 24301, one apart.
            int firstMonthIndex;
            int lastMonthIndex; 
            // pageCount stays 1 for prediction types that neither branch below handles, so such
            // data gets a single page.
            int pageCount = 1;
            

            // This is checked before results, so a custom layout without parameters reports -4
            // even when no prediction is loaded.
            if ((layout == 99) && (CTTParams == null))
            {
                return -4;
            }

            if (this.results == null)
            {
                return -3;   // no tide prediction loaded
            }
            // For HLW data the page count comes from the span of calendar months between the first
            // and last record. With n months per page, (last - first + n) / n equals the number of
            // months, last - first + 1, divided by n and rounded up. Example for n = 4 and data
            // from March to October of one year: (7 + 4) / 4 = 2 pages.
            if ((results.stored == EPredType.PRED_HLW) || (results.stored == EPredType.PRED_HW)  ||  (results.stored == EPredType.PRED_LW))
            {
                if (layout == 99)
                {
                    // The custom layout takes n from CTTParams.MonthsPerPage, which must be at
                    // least 1 here. Every branch reads the first and last record, so HLWcount must
                    // be at least 1.
                    lastMonthIndex = results.HLWcount - 1;

                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    pageCount = (results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + CTTParams.MonthsPerPage) / CTTParams.MonthsPerPage;
                }

                else if (layout == 0)
                {
                    lastMonthIndex = results.HLWcount - 1;
                    
                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    // Two months per page, the same grouping that TideTable1 uses for its pages.
                    pageCount = (results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 2) / 2;
                }
                else if ((layout == 1) || (layout == 2)) // this display has four months per page
                {
                    lastMonthIndex = results.HLWcount - 1;

                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    // Four months per page for layouts 1 and 2, matching MonthsPerPage = 4 in the
                    // TideTable2 and TideTable3 presets.
                    pageCount = (results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 4) / 4;

                }
                else if (layout == 3)
                {
                    lastMonthIndex = results.HLWcount - 1;
                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    // Three months per page, matching the MonthsPerPage = 3 preset in TideTable4.
                    pageCount = (results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 3) / 3;
                }
                else if ((layout == 4) || (layout == 5))
                {
                    // Layout 4 accepts only high-only or low-only predictions and layout 5 only
                    // combined high-and-low ones; either mismatch gives -2. Both show one month
                    // per page, so the count is simply the number of months spanned, last - first
                    // + 1.
                    if ((layout == 4) && (results.stored == EPredType.PRED_HLW))
                    {
                        return -2;
                    }

                    if ((layout == 5) && (results.stored != EPredType.PRED_HLW))
                    {
                        return -2;
                    }
                    lastMonthIndex = results.HLWcount - 1;
                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    pageCount = results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 1;
                }
                else if (layout == 6)
                {
                    // The landscape four-month table also refuses combined high-and-low
                    // predictions, since it has only a morning and an afternoon cell per day.
                    if (results.stored == EPredType.PRED_HLW)
                    {
                        return -2;
                    }

                    lastMonthIndex = results.HLWcount - 1;
                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    pageCount = (results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 4) / 4;   // 4 per page

                    // This warning is shown while counting pages, so it appears before the table
                    // is built, even if building later fails.
                    MessageBox.Show("Please make sure the printer is set to Landscape orientation\nbefore you print this tide table.", "Warning");
                }
                else if (layout == 7)
                {
                    // MiniATT shows one month per page, so the page count is the number of months
                    // spanned.
                    lastMonthIndex = results.HLWcount - 1;
                    firstMonthIndex = results.HLWyy[0] * 12 + results.HLWmm[0];
                    pageCount = results.HLWyy[lastMonthIndex] * 12 + results.HLWmm[lastMonthIndex] - firstMonthIndex + 1;
                }
                else
                {
                    // Any other code with HLW data, including 8 and 90, counts as a type and
                    // layout mismatch.
                    return -2;
                }

                // throw an error if page count is too big
                if (pageCount > 24)
                {
                    return -1;
                }
            }

            else if (results.stored == EPredType.PRED_INT)
            {
                // Interval data only fits the hourly table, and only at 60- or 30-minute spacing,
                // because HourlyHeightsTT lays out 24 values per row.
                if (layout == 8)
                {
                    if ((results.IVLinterval != 60) && (results.IVLinterval != 30))
                    {
                        return -2;
                    }

                    int dayStart = results.IVLdd;
                    int monthStart = results.IVLmm;
                    int yearStart = results.IVLyy;
                    int dayJunk = 0;
                    int monthJunk = 0;
                    // The last reading lies (count - 1) intervals after the first. Example: 744
                    // hourly values starting on 1 January end 743 hours later, at 23:00 on 31
                    // January.
                    int minutesToIncrement = (results.IVLcount - 1) * results.IVLinterval;

                    // This moves the start-date counters forward by that many minutes. The two
                    // junk counters only receive values that are not used here.
                    CPredict.IncrementDayCounters(ref yearStart, ref monthStart, ref dayStart, ref dayJunk, ref monthJunk, minutesToIncrement);
                    // dayStart, monthStart & yearStart will now hold the final date in the prediction

                    firstMonthIndex = results.IVLyy * 12 + results.IVLmm;
                    // One page for each calendar month the readings touch, from the start month to
                    // the end month inclusive.
                    pageCount = yearStart * 12 + monthStart - firstMonthIndex + 1;

                    // At 30 minutes each month is split into days 1-15 and 16-end, so the month
                    // count is doubled. The first half-month is dropped when the data starts after
                    // the 15th, and the last when it ends before the 16th. Example: 20 January to
                    // 10 March gives 3 * 2 - 1 - 1 = 4 pages.
                    if (results.IVLinterval == 30)
                    {
                        pageCount *= 2;
                        if (results.IVLdd > 15)
                        {
                            pageCount--;
                        }
                        if (dayStart < 16)
                        {
                            pageCount--;
                        }
                    }

                    // As with layout 6, the landscape reminder appears while the pages are being
                    // counted.
                    MessageBox.Show("Please make sure the printer is set to Landscape orientation\nbefore you print this tide table.", "Warning");    
                }
                else
                {
                    return -2;
                }
            }


            // A non-negative result is a page count; every error path has already returned a
            // negative code.
            return pageCount;
        }
    



#region "Test layout"
        /// <summary>
        /// Debug layout for code 90: a single page with a caption and, for interval predictions,
        /// every height in a grid 15 values wide. x runs 100, 220, ... 1780, and the next step to
        /// 1900 passes xmax, so x wraps to 100 and the row moves 50 lower.
        /// </summary>
        private int Test_CreateLayout()
        {
            layout = new CLayout(2000, 2828, 100, 100, 1.0, 1, false);  // 2000px x 2828px (A4 at 240dpi), 100px, 100px offset starting point for layout positit0ns, 240 dots per inch, fudgefactor 1.0

            CFont fontdefn = new CFont("calibri", 24.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("consolas", 12.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            // In text elements the final argument lines up with a position in layout.fonts: 0 for
            // the first font added, 1 for the second, and so on. The builders below follow this
            // throughout. 9999 in place of a page index marks items added once, outside the
            // per-page loops. Alignment code 2 is used at centre points, 0 at left edges and 1 at
            // right edges.
            CLayoutElement element = new CLayoutElement(9999, "Some interval data ...", (double)0, (double)0, 0, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            if (results.stored == EPredType.PRED_INT)
            {
                double x, y, xmax;

                x = 100;
                y = 200;
                xmax = 2000 - 200; 

                for (int k = 0; k < results.IVLcount; k++)
                {
                    element = new CLayoutElement(9999, string.Format("{0:0.00}", results.IVLz[k]), (double)x, (double)y, 1, 1);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    x = x + 120;
                    if (x > xmax)
                    {
                        x = 100;
                        y = y + 50;
                    }
                }
            }

            return 0;
        }
#endregion

#region "5 month .. three tide layout"
        /// <summary>
        /// Layout 0: two months per page, each split into a column for days 1-15 and a column for
        /// days 16 onwards, giving four 1250-wide columns across the 5000-wide drawing area. Each
        /// day shows its number, weekday, moon glyph and up to five times and heights stacked below
        /// one another. Returns -1 for interval data, -2 when its page grouping disagrees with
        /// pageMax and -3 past 24 pages.
        /// </summary>
        private int TideTable1(int pageMax)
        {
            // Only high/low lists can be drawn in this calendar, so interval data is refused with
            // -1.
            if ((results.stored != EPredType.PRED_HLW) && (results.stored != EPredType.PRED_HW) && (results.stored != EPredType.PRED_LW))
            {
                return -1;
            }

            // layoutXY dimension, upperleft offset, scale w,   pagecount, landscape )
            layout = new CLayout(6000, 8909, 500, 212, 0.1, pageMax, false);

            CFont fontdefn;
            CLayoutElement element;

            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string longDatum = "UNDEFINED";
            // Bit 1 of FMTextra adds double rules under the header and above the footer, plus
            // vertical rules between the columns.
            bool dayLines = CBitTwiddle.CheckBit(results.FMTextra, 1);  // vertical lines between days of tides tables

            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;

            // Unit code 1 keeps heights as stored, and code 2 multiplies by 3.2808399, the number
            // of feet in a metre. Any other unit or datum code shows a message and ends the whole
            // process with exit code 1.
            if (units == 1)
            {
                unit_conversion = 1.0f;
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            // The secondary datum adds META_secondaryDatumValue to every height before unit
            // conversion. Example: a stored 2.50 with an offset of 0.30, shown in feet, becomes
            // 2.80 * 3.2808 = 9.19.
            if (datum == 1)
            {
                datum_offset = 0.0f;
                longDatum = results.META_primaryDatumName;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
                longDatum = results.META_secondaryDatumName;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            // ----------

            string[] month_name = new string[] { "", "January", "February", "March", "April", 
                                                   "May", "June", "July", "August", 
                                                   "September", "October", "November", "December", "January" };

            // Days with five or more tides need tighter spacing. columns3 then switches the line
            // step from 103 to 91 and the day-number font size from 130 to 125.
            bool columns3 = false;
            int calendarYStart = 130;

            CMoonPhase moon = new CMoonPhase();

            if (results.HLWmaxperday >= 5)
            {
                columns3 = true;
                calendarYStart = 125;
                if (results.HLWmaxperday >= 6)
                {
                    MessageBox.Show("Some days have six or more tides.\nOnly the first five will be shown on this tide tables.", "Warning");
                }
            }

            // Records are grouped into pages by counting month changes: every second change starts
            // a new page, and startIndex and endIndex record each page's first and last record
            // index. Records must be in date order, since only the month number is compared.
            int monthCount = 0;
            int lastMonth = results.HLWmm[0];
            // Sized for the 24-page limit that HowManyPages enforces before this builder is
            // reached.
            int[] startIndex = new int[24];  // 24 years in statically declared array
            int[] endIndex = new int[24];
            startIndex[0] = 0;
            int pageCount = 1;

            
            for (int i = 1; i < results.HLWcount; i++)
            {
                if (results.HLWmm[i] != lastMonth)     // new month
                {
                    lastMonth = results.HLWmm[i];
                    monthCount++;
                    if (monthCount == 2)
                    {
                        monthCount = 0;
                        startIndex[pageCount] = i;    // start of new page
                        endIndex[pageCount - 1] = i - 1;    // end of just finished page
                        pageCount++;
                        if (pageCount > 24) // stop tide on not more than 24 pages
                        {
                            MessageBox.Show("Too many pages in tide table", "Error");
                            return -3;
                        }
                    }
                }
            }
            endIndex[pageCount - 1] = results.HLWcount - 1;  // last month is incomplete so store it here


            // HowManyPages counts calendar months, while the loop above counts month changes in
            // the data. The two disagree if a month inside the span has no records, and the table
            // is then refused.
            if (pageMax != pageCount)
            {
                MessageBox.Show("Error in tide table page count calculation", "Critical Error!");
                return -2;
            }

            // The order in which fonts are added fixes the indices used below. 0 is the title, 1 a
            // bold 150 size, 2 a plain 240 size, 3 the day numbers, 4 small text, 5 the moon
            // symbols and 6 the demo banner.
            fontdefn = new CFont("Arial", 240.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 150.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 240.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", calendarYStart, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 100.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 115.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 360.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)2500, (double)2500, 2, 6);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // The title is the port name, with the tide type appended for high-only or low-only
            // predictions.
            if (results.stored == EPredType.PRED_HW)
            {
                element = new CLayoutElement(9999, results.META_portname + " - HIGH WATERS", (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            else if (results.stored == EPredType.PRED_LW)
            {
                element = new CLayoutElement(9999, results.META_portname + " - LOW WATERS", (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            else
            {
                element = new CLayoutElement(9999, results.META_portname, (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }

            layout.elements.Add(element);

            // timezone
            string TZstatement;
            if (dayLines == false)
            {
                TZstatement = "Time Zone: " + results.META_timeZoneNameFull2;
            }
            else
            {
                TZstatement = "Time Zone: " + results.META_timeZoneNameFull2;
            }
            element = new CLayoutElement(9999, TZstatement, (double)0, (double)250, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Datum
            string DatumStatement;
            if (dayLines == false)
            {
                DatumStatement = "Datum: " + longDatum;
            }
            else
            {
                DatumStatement = "Datum: " + longDatum;
            }
            element = new CLayoutElement(9999, DatumStatement, (double)2500, (double)250, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            

            // year stmt
            for (int i = 0; i < pageMax; i++)
            {
                string stmt;
                int thispageyear, nextpageyear;
  
                // The year text covers the page's first and last record. The last record is the
                // one just before the next page's start, or the final record on the last page. A
                // page holding December 2024 and January 2025 reads "Years: 2024/2025".
                thispageyear = results.HLWyy[startIndex[i]];
                nextpageyear = (i < (pageMax - 1)) ? (results.HLWyy[startIndex[i + 1] - 1]) : (results.HLWyy[results.HLWcount - 1]);  // +1 and -1 to cater for possibility of a new year starting on the next page

                if (thispageyear == nextpageyear)
                {
                    stmt = string.Format("Year: {0}", thispageyear);
                }
                else
                {
                    stmt = string.Format("Years: {0}/{1}", thispageyear, nextpageyear);
                }

                element = new CLayoutElement(i, stmt, (double)5000, (double)250, 1, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // Two rules 20 apart under the header give a double line.
            if (dayLines == true)
            {
                // extra line below header
                element = new CLayoutElement(9999, (double)0, (double)460, (double)5000, (double)460, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, (double)0, (double)480, (double)5000, (double)480, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            

            // Months
            for (int i = 0; i < pageMax; i++)
            {
                // Each page names its first month at 1250, the centre of the left half, and the
                // following month at 3750, the centre of the right half.
                int allign = results.HLWmm[startIndex[i]];

                element = new CLayoutElement(i, month_name[allign], (double)1250, (double)500, 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                // The month array's 13th entry repeats January, so a page starting in December can
                // name January as its second month without reading past the end.
                element = new CLayoutElement(i, month_name[allign+1], (double)3750, (double)500, 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // Rules at 1250 and 3750 split the half-month columns and start below the month names.
            // The rule at 2500 splits the two months and starts higher, at the month-name line.
            if (dayLines == true)
            {
                element = new CLayoutElement(9999, (double)1250, (double)700, (double)1250, (double)8192, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)2500, (double)500, (double)2500, (double)8192, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)3750, (double)700, (double)3750, (double)8192, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // Calendar
            for (int j = 0; j < pageMax; j++)
            {
                int alignment = 0;
                int baseOffsetX = 0;
                int baseOffsetY = 780;
                int colOffset = 1250;
                // Each day takes a 460-high row, rows start at y 780, and columns are 1250 wide.
                int rowOffset = 460;

                int text_dy;

                // text_dy is the vertical step between stacked tides within a day row.
                if (columns3 == true)
                {
                    text_dy = 91;
                }
                else
                {
                    text_dy = 103;
                }

                // note this is jsut for generating calendar text, the hit/ht table has different day routines
                int day = startIndex[j];
                int currentDay = results.HLWdd[day];

                // Sets the starting position so that the first new-day step below lands on the
                // right row. Days 1-15 start at x 0 and days 16 onwards at x 1250, with y set one
                // row above. Example: a page starting on the 3rd gives 780 + (3 - 2) * 460 = 1240,
                // and the step adds 460, placing it at 1700, the third row.
                int rowOffsetX = (currentDay > 15) ? (baseOffsetX + colOffset) : (baseOffsetX);
                int rowOffsetY = (currentDay > 15) ? (baseOffsetY + (currentDay - 17) * rowOffset) : (baseOffsetY + (currentDay - 2) * rowOffset);

                int last_day = 0;
                bool first_time = true;

                string teststring = "Xx";
                int thisday = 0;


                // Walks every record on the page. A change of day number opens a new row;
                // otherwise the record is another tide of the same day, stacked text_dy lower.
                do
                {
                    if (results.HLWdd[day] != last_day)
                    {
                        thisday = moon.MoonPhaseCheck(results.HLWdd[day], results.HLWmm[day], results.HLWyy[day]);
                        alignment = 0;

                        rowOffsetY += rowOffset;

                        // Days 1 and 16 begin a column. On any record except the page's first, y
                        // returns to the top and x moves one column right. Reaching x 5000 means
                        // all four columns are used, so the loop ends. The "Time" and unit
                        // headings are added at y 650 for every column that begins.
                        if ((results.HLWdd[day] == 1) || (results.HLWdd[day] == 16))
                        {
                            if (first_time == false)
                            {
                                rowOffsetY = baseOffsetY;
                                rowOffsetX += colOffset;


                                if (rowOffsetX == 5000)
                                {
                                    break;
                                }
                            }

                            element = new CLayoutElement(j, "Time", (double)(rowOffsetX + 700), (double)650, 1, 3);  // name, x,y halign, valign   1,3 = (y,x)
                            layout.elements.Add(element);

                            if (units == 1)
                            {
                                element = new CLayoutElement(j, "m  ", (double)(rowOffsetX + 1030), (double)650, 1, 3);  // name, x,y halign, valign   1,3 = (y,x)
                            }
                            else
                            {
                                element = new CLayoutElement(j, "ft ", (double)(rowOffsetX + 980), (double)650, 1, 3);  // name, x,y halign, valign   1,3 = (y,x)
                            }
                            layout.elements.Add(element);
                        }

                        // The day number goes 300 into the column and the tides go at 700 and
                        // 1050, so each column reads date, time, height.
                        element = new CLayoutElement(j, string.Format("{0}", results.HLWdd[day]), (double)(rowOffsetX + 300), (double)rowOffsetY, 1, 2);  // name, x,y halign, valign   1,3 = (y,x)
                        layout.elements.Add(element);

                        // The moon glyph sits text_dy * 3.25 (or 3.15) below the row top and the
                        // weekday text_dy * 2.1 (or 2.0). With five-tide spacing that is 91 * 3.25
                        // = 295.75 below the top.
                        double fudgeMoonCal;
                        if (columns3 == true)
                        {
                            fudgeMoonCal = 3.25;
                        }
                        else
                        {
                            fudgeMoonCal = 3.15;
                        }

                        if (MoonFontInstalled == true)
                        {
                            // MoonPhaseCheck gives 1 to 4 on days with a phase change, drawn as A
                            // to D. These match the footer legend: new moon, first quarter, full
                            // moon and last quarter. Any other value draws nothing.
                            switch (thisday)
                            {
                                case 1:
                                    element = new CLayoutElement(j, "A", (double)rowOffsetX + 290, rowOffsetY + text_dy * fudgeMoonCal, 1, 5);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 2:
                                    element = new CLayoutElement(j, "B", (double)rowOffsetX + 290, rowOffsetY + text_dy * fudgeMoonCal, 1, 5);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 3:
                                    element = new CLayoutElement(j, "C", (double)rowOffsetX + 290, rowOffsetY + text_dy * fudgeMoonCal, 1, 5);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 4:
                                    element = new CLayoutElement(j, "D", (double)rowOffsetX + 290, rowOffsetY + text_dy * fudgeMoonCal, 1, 5);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;
                            }
                        }

                        // day of the week
                        CPredict.DayOfTheWeek(results.HLWdd[day], results.HLWmm[day], results.HLWyy[day], ref teststring);

                        if (columns3 == true)
                        {
                            element = new CLayoutElement(j, teststring, (double)rowOffsetX + 290, (double)(int)(rowOffsetY + text_dy * 2.1), 1, 3);  // name, x,y halign, valign
                        }
                        else
                        {
                            element = new CLayoutElement(j, teststring, (double)rowOffsetX + 290, (double)(int)(rowOffsetY + text_dy * 2.0), 1, 3);  // name, x,y halign, valign
                        }
                        layout.elements.Add(element);

                        // The first tide of a day is drawn at alignment 0, on the row's top line.
                        // Times are hhmm with no separator, so 3:05 prints as 0305.
                        element = new CLayoutElement(j, string.Format("{0:00}{1:00}", results.HLWhr[day], results.HLWmn[day]), (double)(rowOffsetX + 700), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        // Precision 2 and 1 give two and one decimal places; any other value falls
                        // back to three.
                        double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                        if (precision == 2)
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.00}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                        }
                        else if (precision == 1)
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.0}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                        }
                        else
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.000}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                        }
                        layout.elements.Add(element);

                        last_day = results.HLWdd[day];
                    }
                    else
                    {
                        // alignment counts the tides after the first, and only positions 1 to 4
                        // are drawn. The sixth and later tides of a day are skipped, which is what
                        // the warning above announces.
                        alignment++;

                        if (alignment < 5) // only print max 5 tides
                        {
                            element = new CLayoutElement(j, string.Format("{0:00}{1:00}", results.HLWhr[day], results.HLWmn[day]), (double)(rowOffsetX + 700), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                            layout.elements.Add(element);

                            double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                            if (precision == 2)
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.00}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                            }
                            else if (precision == 1)
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.0}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                            }
                            else
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.000}", temp_d), (double)(rowOffsetX + 1050), (double)(rowOffsetY + alignment * text_dy), 1, 3);  // name, x,y halign, valign
                            }
                            layout.elements.Add(element);
                        }
                    }

                    day++;
                    // first_time is cleared after the first record, so only later records can
                    // trigger the move to the next column.
                    first_time = false;
                }
                while (day <= endIndex[j]);
            }

            

            // The double rule above the footer mirrors the one under the header.
            if (dayLines == true)
            {
                // extra line below data
                element = new CLayoutElement(9999, (double)0, (double)8212, (double)5000, (double)8212, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, (double)0, (double)8232, (double)5000, (double)8232, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // moon phases stmt
            element = new CLayoutElement(9999, "Data computed by Valnevan-4 (Tidewise Labs)", (double)2500, (double)8350, 2, 4);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Legend pairs, each a glyph in the moon-symbol font (index 5) with its label in font
            // 4, start every 890 units: 900, 1790, 2680, 3570.
            element = new CLayoutElement(9999, "A", (double)900, (double)8252, 0, 5);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "New Moon", (double)1050, (double)8252, 0, 4);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "B", (double)1790, (double)8252, 0, 5);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "First Quarter", (double)1940, (double)8252, 0, 4);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "C", (double)2680, (double)8252, 0, 5);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Full Moon", (double)2830, (double)8252, 0, 4);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "D", (double)3570, (double)8252, 0, 5);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Last Quarter", (double)3720, (double)8252, 0, 4);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            return 0;
        }
#endregion

#region "AMPM1"
        /// <summary>
        /// Layout 4: one month per page, with a row per day holding one morning slot and one
        /// afternoon slot, each a time and a height. Only high-only or low-only predictions with at
        /// most three tides a day are accepted. Returns -1 for wrong data or a refused or failed
        /// adjustment, -2 or -3 for page-count errors, otherwise 0.
        /// </summary>
        private int TideTableAMPM1(int pageMax)
        {
            int i;

            if ((results.stored != EPredType.PRED_HW) && (results.stored != EPredType.PRED_LW))
            {
                return -1;
            }

            // Any day with more than three tides makes the table unavailable straight away,
            // without offering an adjustment.
            if (results.HLWmaxperday > 3)
            {
                return -1;
            }

            // slotIssueIndex lists records that compete for a slot. If such a conflict stayed,
            // only the later tide of that half-day would reach the row, because the slot text is
            // overwritten. The user may let FudgeAMPM change the data; refusing, or a non-zero
            // result from it, returns -1.
            if (results.slotIssueIndex.Count > 0)
            {
                if (MessageBox.Show( "This tide table splits tides into morning and afternoon.\n" +
                                     "At least one day contains two tides that conflict for the same\n" +
                                     "slot on the tide table.  Would you like the data to be adjusted\nso that this format can be selected?",
                                     "Intervention needed...",
                                     MessageBoxButton.YesNo,
                                     MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    i = this.results.FudgeAMPM();
                    if (i != 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }

            // No offset here; the layout below places its own margins, with the table running from
            // x 1000 to 5000.
            layout = new CLayout(6000, 8909, 0, 0, 0.1, pageMax, false);

            CFont fontdefn;
            CLayoutElement element;
            CMoonPhase moon = new CMoonPhase();

            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string unit_name = "UNDEFINED";
            string longDatum = "UNDEFINED";

            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;

            // FMTextra bits used here: 3 draws a frame round the table, 0 fills empty slots with
            // asterisks, and 2 adds the asterisk note to the footer and tightens the footer
            // spacing.
            bool colLines = CBitTwiddle.CheckBit(results.FMTextra, 3);
            bool spacingLines = CBitTwiddle.CheckBit(results.FMTextra, 0);
            bool dayLines = CBitTwiddle.CheckBit(results.FMTextra, 2);

            string bl1_s = "";
            string bl2_s = "";

            // With bit 0 set, the time placeholder is "** **" and the height placeholder is one
            // asterisk, a space and one asterisk per decimal place. Without it both stay empty, so
            // empty slots print nothing.
            if (spacingLines == true)
            {
                bl1_s = "** **";

                if (precision == 1)
                {
                    bl2_s = "* *";
                }
                if (precision == 2)
                {
                    bl2_s = "* **";
                }
                if (precision == 3)
                {
                    bl2_s = "* ***";
                }
            }


            if (units == 1)
            {
                unit_conversion = 1.0f;
                unit_name = "metres";
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
                unit_name = "feet";
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            if (datum == 1)
            {
                datum_offset = 0.0f;
                longDatum = results.META_primaryDatumName;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
                longDatum = results.META_secondaryDatumName;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            // ----------

            string[] month_name = new string[] { "", "JANUARY", "FEBRUARY", "MARCH", "APRIL", 
                                                   "MAY", "JUNE", "JULY", "AUGUST", 
                                                   "SEPTEMBER", "OCTOBER", "NOVEMBER", "DECEMBER", "JANUARY" };

            // With one month per page, every month change starts a new page.
            int monthCount = 0;
            int lastMonth = results.HLWmm[0];
            int[] startIndex = new int[24];  // 24 years in statically declared array
            int[] endIndex = new int[24];
            startIndex[0] = 0;
            int pageCount = 1;

            for (i = 1; i < results.HLWcount; i++)
            {
                if (results.HLWmm[i] != lastMonth)     // new month
                {
                    lastMonth = results.HLWmm[i];
                    monthCount++;
                    if (monthCount == 1)
                    {
                        monthCount = 0;
                        startIndex[pageCount] = i;    // start of new page
                        endIndex[pageCount - 1] = i - 1;    // end of just finished page
                        pageCount++;
                        if (pageCount > 24) // stop tide on not more than 24 pages
                        {
                            MessageBox.Show("Too many pages in tide table", "Error");
                            return -3;
                        }
                    }
                }
            }

            endIndex[pageCount - 1] = results.HLWcount - 1;  // last month is incomplete so store it here

         
            if (pageMax != pageCount)
            {
                MessageBox.Show("Error in tide table page count calculation", "Critical Error!");
                return -2;
            }

            // Font indices used below: 0 bold title, 1 row and heading text, 2 empty-slot
            // placeholders, 3 moon symbols, 4 demo banner.
            fontdefn = new CFont("Arial", 160.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 136.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 180.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 110.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 320.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);


            // Title1
            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)3000, (double)3000, 2, 4);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            if (results.stored == EPredType.PRED_HW)
            {
                element = new CLayoutElement(9999, "HIGH WATERS AT " + results.META_portname, (double)3000, (double)1115, 2, 0);   // x, y, hzalign, vzalign
            }
            else if (results.stored == EPredType.PRED_LW)
            {
                element = new CLayoutElement(9999, "LOW WATERS AT " + results.META_portname, (double)3000, (double)1115, 2, 0);   // x, y, hzalign, vzalign
            }
            else
            {
                element = new CLayoutElement(9999, "THIS SHOULD NEVER BE SEEN", (double)3000, (double)1115, 2, 0);   // x, y, hzalign, vzalign
            }
            layout.elements.Add(element);


            // need to work out Y offset to start of footer
            int tmpOffsetY = 7100;
            // The footer is built downwards from y 7100 in steps of footerspacing. With bit 2 set:
            // time zone at 7100, note at 7270, moon legend at 7440 and the credit line at 7610.
            // Without it: 7100, 7310 and 7520.
            int footerspacing;

            if (dayLines == true)
            {
                footerspacing = 170;
            }
            else
            {
                footerspacing = 210;
            }

            string TZstatement = "Time Zone: " + results.META_timeZoneNameFull2;
            element = new CLayoutElement(9999, TZstatement, (double)1245, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            string DatumStatement = "Datum: " + longDatum;
            element = new CLayoutElement(9999, DatumStatement, (double)4755, tmpOffsetY, 1, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);



            // for big years
            for (i = 0; i < pageMax; i++)
            {
                // Each page is titled with the month and year of its first record, for example
                // "MARCH 2025".
                string yeartext = string.Format("{0} {1}", month_name[results.HLWmm[startIndex[i]]], results.HLWyy[startIndex[i]]);
                element = new CLayoutElement(i, yeartext, (double)3000, (double)1390, 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            tmpOffsetY += footerspacing;

            if (dayLines == true)
            {
                element = new CLayoutElement(9999, "Asterisks indicate there is no tide on that morning or afternoon", (double)1245, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                tmpOffsetY += footerspacing;
            }
            
            // moon footer stmt


            element = new CLayoutElement(9999, "A", (double)1245, tmpOffsetY + 20, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "New Moon", (double)(1245 + 100), tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "B", (double)2195, tmpOffsetY + 20, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "First Quarter", (double)2295, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "C", (double)3145, tmpOffsetY + 20, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Full Moon", (double)3245, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "D", (double)4095, tmpOffsetY + 20, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Last Quarter", (double)4195, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            tmpOffsetY += footerspacing;
            element = new CLayoutElement(9999, "Data computed by Valnevan-4 (Tidewise Labs)", (double)1245, tmpOffsetY, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Headers
            element = new CLayoutElement(9999, "Date", (double)1340, (double)1665, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Morning", (double)2420, (double)1665, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Height", (double)3040, (double)1665, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Afternoon", (double)3980, (double)1665, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Height", (double)4606, (double)1665, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "hr  mn", (double)2420, (double)1810, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "hr  mn", (double)3980, (double)1810, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)3040, (double)1810, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)4606, (double)1810, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // column lines

            if (colLines == true)
            {
                // Frame corners are (1000,1000) and (5000,7909). Line elements take x1, y1, x2, y2
                // and a thickness.
                element = new CLayoutElement(9999, 1000.0, 1000, 5000, 1000, 1.0);  // x1,y1  x2,y2   (height)
                layout.elements.Add(element);

                element = new CLayoutElement(9999, 1000.0, 7909, 5000, 7909, 1.0);  // x1,y1  x2,y2   (height)
                layout.elements.Add(element);

                element = new CLayoutElement(9999, 1000.0, 1000, 1000, 7909, 1.0);  // x1,y1  x2,y2   (height)
                layout.elements.Add(element);

                element = new CLayoutElement(9999, 5000.0, 1000, 5000, 7909, 1.0);  // x1,y1  x2,y2   (height)
                layout.elements.Add(element);
            }

            // data

            string teststring = "Xx";

            // These flags record whether a real tide filled each slot of the current row. They are
            // declared outside the page loop and cleared after every row is written.
            bool asterisktest_morn = false;
            bool asterisktest_aftn = false;

            for (int p = 0; p < pageMax; p++)
            {
                // Every page starts its first row at y 2000.
                int rowOffsetY = 2000;
                int thisday = 0;

                // The slot texts start as placeholders and are replaced as tides arrive, so an
                // untouched slot shows the placeholder.
                string morning_hr = bl1_s;
                string afternoon_hr = bl1_s;
                string morning_ht = bl2_s;
                string afternoon_ht = bl2_s;

                int day = startIndex[p];
                int currentMonth = results.HLWmm[day];

                // Collects the tides of one day into the slot strings, then writes the row once
                // the next record is on another day or there is no next record.
                do
                {
                    int current_day = results.HLWdd[day];
                    // Hours 0-11 go to the morning slot and 12-23 to the afternoon slot.
                    char current_amorpm = (results.HLWhr[day] < 12) ? 'a' : 'p';
                    // For the last record this is -1, which never matches a day number, so the
                    // final row is still written.
                    int next_tide_day = (day < results.HLWcount - 1) ? results.HLWdd[day + 1] : -1;

                    if (current_amorpm == 'a')
                    {
                        double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                        morning_hr = string.Format("{0:00} {1:00}", results.HLWhr[day], results.HLWmn[day]);

                        if (precision == 1)
                        {
                            // Heights are right-aligned in fields of 4, 5 or 6 characters for 1, 2
                            // or 3 decimals. Any other precision leaves the placeholder text in
                            // the slot.
                            morning_ht = string.Format("{0,4:0.0}", temp_d);
                        }
                        else if (precision == 2)
                        {
                            morning_ht = string.Format("{0,5:0.00}", temp_d);
                        }
                        else if (precision == 3)
                        {
                            morning_ht = string.Format("{0,6:0.000}", temp_d);
                        }

                        asterisktest_morn = true;
                    }

                    if (current_amorpm == 'p')
                    {
                        double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                        afternoon_hr = string.Format("{0:00} {1:00}", results.HLWhr[day], results.HLWmn[day]);

                        if (precision == 1)
                        {
                            afternoon_ht = string.Format("{0,4:0.0}", temp_d);
                        }
                        else if (precision == 2)
                        {
                            afternoon_ht = string.Format("{0,5:0.00}", temp_d);
                        }
                        else if (precision == 3)
                        {
                            afternoon_ht = string.Format("{0,6:0.000}", temp_d);
                        }

                        asterisktest_aftn = true;
                    }


                    // the next tide falls on another day, so this day's row is complete
                    if (next_tide_day != current_day)
                    {
                        thisday = moon.MoonPhaseCheck(results.HLWdd[day], results.HLWmm[day], results.HLWyy[day]);

                        if (MoonFontInstalled == true)
                        {
                            switch (thisday)
                            {
                                case 1:
                                    // Moon glyphs sit at x 1890, between the day number and the
                                    // weekday, 25 lower than the row text.
                                    element = new CLayoutElement(p, "A", (double)1890, (double)(rowOffsetY + 25), 0, 3);  // name, x,y halign, valign   1,3 = (y,x)
                                    layout.elements.Add(element);
                                    break;

                                case 2:
                                    element = new CLayoutElement(p, "B", (double)1890, (double)(rowOffsetY + 25), 0, 3);  // name, x,y halign, valign   1,3 = (y,x)
                                    layout.elements.Add(element);
                                    break;

                                case 3:
                                    element = new CLayoutElement(p, "C", (double)1890, (double)(rowOffsetY + 25), 0, 3);  // name, x,y halign, valign   1,3 = (y,x)
                                    layout.elements.Add(element);
                                    break;

                                case 4:
                                    element = new CLayoutElement(p, "D", (double)1890, (double)(rowOffsetY + 25), 0, 3);  // name, x,y halign, valign   1,3 = (y,x)
                                    layout.elements.Add(element);
                                    break;
                            }
                        }


                        element = new CLayoutElement(p, string.Format("{0,2}", current_day), (double)1350, (double)rowOffsetY, 1, 1);  // name, x,y halign, valign   1,3 = (y,x)
                        layout.elements.Add(element);

                        // day of the week
                        CPredict.DayOfTheWeek(results.HLWdd[day], results.HLWmm[day], results.HLWyy[day], ref teststring);
                        element = new CLayoutElement(p, teststring, (double)1530, (double)rowOffsetY, 0, 1);  // name, x,y halign, valign   1,3 = (y,x)
                        layout.elements.Add(element);

                        // morning data

                        element = new CLayoutElement(p, morning_hr, (double)2270, rowOffsetY, 0, (asterisktest_morn == true) ? 1 : 2);  // name, x,y halign, valign
                        layout.elements.Add(element);                          

                        element = new CLayoutElement(p, morning_ht, (double)3185, rowOffsetY, 1, (asterisktest_morn == true) ? 1 : 2);  // name, x,y halign, valign
                        layout.elements.Add(element);                          


                        // afternoon data
                        element = new CLayoutElement(p, afternoon_hr, (double)3840, rowOffsetY, 0, (asterisktest_aftn == true) ? 1 : 2);  // name, x,y halign, valign
                        layout.elements.Add(element);                          

                        element = new CLayoutElement(p, afternoon_ht, (double)4755, rowOffsetY, 1, (asterisktest_aftn == true) ? 1 : 2);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        // Clearing the slots to placeholders here keeps one day's tides from
                        // leaking into the next row.
                        morning_hr = bl1_s;
                        afternoon_hr = bl1_s;
                        morning_ht = bl2_s;
                        afternoon_ht = bl2_s;
                        asterisktest_morn = false;
                        asterisktest_aftn = false;

                        // Rows are 140 apart, but the row after a Sunday is 260 lower, so weeks
                        // are visibly separated. The test reads the first two letters of the
                        // weekday text.
                        rowOffsetY += (teststring[0] == 'S') && (teststring[1] == 'u') ? 260 : 140;
                    }

                    // The row loop ends at the end of the data or when the month changes; with one
                    // month per page, that is the end of the page.
                    day++;
                }
                while ((day < results.HLWcount) && (results.HLWmm[day] == currentMonth));

            }

            return 0;
        }
#endregion

#region "AMPM2"
        /// <summary>
        /// Layout 5: one month per page for combined high-and-low predictions with up to five tides
        /// a day. Each day gets a row with four slots: high morning, high afternoon, low morning
        /// and low afternoon, each a time and a height. Slot conflicts are offered to FudgeAMPM in
        /// the same way as in TideTableAMPM1.
        /// </summary>
        private int TideTableAMPM2(int pageMax)
        {
            int i;

            if (results.stored != EPredType.PRED_HLW)
            {
                return -1;
            }

            // Days with more than five tides make the table unavailable without asking the user.
            if (results.HLWmaxperday > 5)
            {
                return -1;
            }


            if (results.slotIssueIndex.Count > 0)
            {
                if (MessageBox.Show( "This tide table splits tides into morning and afternoon.\n" +
                                     "At least one day contains two tides that conflict for the same\n" +
                                     "slot on the tide table.  Would you like the data to be adjusted\nso that this format can be selected?",
                                     "Intervention needed...",
                                     MessageBoxButton.YesNo,
                                     MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    i = this.results.FudgeAMPM();
                    if (i != 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }

            

            layout = new CLayout(6000, 8485, 0, 0, 0.1, pageMax, false);  // make text bigger fudge factor

            CFont fontdefn;
            CLayoutElement element;
            CMoonPhase moon = new CMoonPhase();

            // Bit 1 draws the grid of ruled lines; bit 0 writes the ##:## and #### placeholders
            // into slots left empty.
            bool spacingLines = CBitTwiddle.CheckBit(results.FMTextra, 1);
            bool columnLines = CBitTwiddle.CheckBit(results.FMTextra, 0);

            string tmpstr = "##:##";
            string tmpstr2 = "####";


            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string unit_name = "UNDEFINED";
            string longDatum = "UNDEFINED";

            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;


            if (units == 1)
            {
                unit_conversion = 1.0f;
                unit_name = "m";
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
                unit_name = "ft";
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            if (datum == 1)
            {
                datum_offset = 0.0f;
                longDatum = results.META_primaryDatumName;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
                longDatum = results.META_secondaryDatumName;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }


            // ----------

            string[] month_name = new string[] { "", "JANUARY", "FEBRUARY", "MARCH", "APRIL", 
                                                   "MAY", "JUNE", "JULY", "AUGUST", 
                                                   "SEPTEMBER", "OCTOBER", "NOVEMBER", "DECEMBER", "JANUARY" };

  
            int monthCount = 0;
            int lastMonth = results.HLWmm[0];
            int[] startIndex = new int[24];  // 24 years in statically declared array
            int[] endIndex = new int[24];
            startIndex[0] = 0;
            int pageCount = 1;

            for (i = 1; i < results.HLWcount; i++)
            {
                if (results.HLWmm[i] != lastMonth)     // new month
                {
                    lastMonth = results.HLWmm[i];
                    monthCount++;
                    if (monthCount == 1)
                    {
                        monthCount = 0;
                        startIndex[pageCount] = i;    // start of new page
                        endIndex[pageCount - 1] = i - 1;    // end of just finished page
                        pageCount++;
                        if (pageCount > 24) // stop tide on not more than 24 pages
                        {
                            MessageBox.Show("Too many pages in tide table", "Error");
                            return -3;
                        }
                    }
                }
            }

            endIndex[pageCount - 1] = results.HLWcount - 1;  // last month is incomplete so store it here

         
            if (pageMax != pageCount)
            {
                MessageBox.Show("Error in tide table page count calculation", "Critical Error!");
                return -2;
            }

            // Font indices used below: 0 bold headings, 1 text, 2 moon glyphs in rows, 3 legend
            // glyphs, 4 demo banner.
            fontdefn = new CFont("Arial", 140.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 130.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 95.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 120.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 300.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)3000, (double)2500, 2, 4);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // PORTNAME
            element = new CLayoutElement(9999, results.META_portname, (double)1000, (double)1000, 0, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            for (i = 0; i < pageMax; i++)
            {
                // Month and year of the page's first record, right-aligned at x 5000 opposite the
                // port name.
                string yeartext = string.Format("{0} {1}", month_name[results.HLWmm[startIndex[i]]], results.HLWyy[startIndex[i]]);
                element = new CLayoutElement(i, yeartext, (double)5000, (double)1000, 1, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }


            // timezone
            string TZstatement = "Time Zone: " + results.META_timeZoneNameFull2;
            element = new CLayoutElement(9999, TZstatement, (double)1000, (double)7080, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Datum
            string DatumStatement = "Datum = " + longDatum;
            element = new CLayoutElement(9999, DatumStatement, (double)5000, (double)7080, 1, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // moon footer stmt

            element = new CLayoutElement(9999, "Data computed by Valnevan-4 (Tidewise Labs)", (double)1000, (double)7420, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Legend letters use font 3 and sit 15 lower than their labels in font 1.
            element = new CLayoutElement(9999, "A", (double)1000, (double)7285, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "New Moon", (double)(1000 + 150), (double)(7270), 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "B", (double)1950, (double)7285, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "First Quarter", (double)(1000 + 1100), (double)7270, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "C", (double)2950, (double)7285, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Full Moon", (double)(2000 + 1100), (double)7270, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "D", (double)3900, (double)7285, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Last Quarter", (double)(3000 + 1050), (double)7270, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            // Grid x positions. The date area runs from 1000 to 1800, and eight 400-wide cells run
            // from 1800 to 5000. sect4 and sect8 are the centres of the high and low halves, and
            // sect3, sect5, sect7 and sect9 the centres of the morning and afternoon pairs.
            int sect1 = 1000;
            int sect2 = 1800;
            int sect3 = 2200;
            int sect4 = 2600;
            int sect5 = 3000;
            int sect6 = 3400;
            int sect7 = 3800;
            int sect8 = 4200;
            int sect9 = 4600;
            int sect10 = 5000;

            // These are y positions of the heading rules, at 1200, 1450, 1700 and 1950; the grid
            // ends at fudge7 = 7000.
            int morning1 = 1200;
            int afternoon1 = 1450;
            int morning2 = 1700;
            int afternoon2 = 1950;

            int fudge7 = 7000;

            // Centres of the eight cells: time then height for high morning, high afternoon, low
            // morning and low afternoon.
            int time1 = 2000;
            int time2 = 2400;
            int time3 = 2800;
            int time4 = 3200;
            int time5 = 3600;
            int time6 = 4000;
            int time7 = 4400;
            int time8 = 4800;



            // Draws the outer box first, then the date divider, the heading rules and the cell
            // dividers. Each divider starts at the heading level it belongs under.
            if (spacingLines == true)
            {
                element = new CLayoutElement(9999, (double)sect1, (double)morning1, (double)sect10, (double)morning1, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect10, (double)morning1, (double)sect10, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect10, (double)fudge7, (double)sect1, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect1, (double)fudge7, (double)sect1, (double)morning1, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect2, (double)morning1, (double)sect2, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect1, (double)morning2, (double)sect10, (double)morning2, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect2, (double)afternoon1, (double)sect10, (double)afternoon1, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect2, (double)afternoon2, (double)sect10, (double)afternoon2, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect3, (double)morning2, (double)sect3, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect4, (double)afternoon1, (double)sect4, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect5, (double)morning2, (double)sect5, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect6, (double)morning1, (double)sect6, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect7, (double)morning2, (double)sect7, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect8, (double)afternoon1, (double)sect8, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, (double)sect9, (double)morning2, (double)sect9, (double)fudge7, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // Heading text sits 65 below the rule above it.
            int column_text_offset = 65;

            // Headers
            element = new CLayoutElement(9999, "High Water", (double)sect4, (double)(morning1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Low Water", (double)sect8, (double)(morning1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Morning", (double)sect3, (double)(afternoon1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Afternoon", (double)sect5, (double)(afternoon1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Morning", (double)sect7, (double)(afternoon1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Afternoon", (double)sect9, (double)(afternoon1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Time", (double)time1, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Time", (double)time3, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Time", (double)time5, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Time", (double)time7, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Date", (double)1400, (double)(afternoon1 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)time2, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)time4, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)time6, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, unit_name, (double)time8, (double)(morning2 + column_text_offset), 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);



            // data
            // tides alternate high/low, so the first two heights decide which indices are high waters
            bool firstIsHigh = false;
            // Tides are taken to alternate high and low through the whole list, so comparing the
            // first two heights fixes every record's type by the parity of its index. At least two
            // records are needed. Example: heights 4.1 then 0.9 make the even indices high, so
            // record 7 is low.
            if (results.HLWz[0] > results.HLWz[1])
            {
                firstIsHigh = true;
            }

            for (int p = 0; p < pageMax; p++)
            {
                // newDay starts true so that the page's first record opens a row.
                bool newDay = true;
                // The first row of each page lands 140 below this, at 2030.
                int m_dayY = 1890;
                int thisday = 0;
                string teststring = "XX";
                string text_hr;
                string text_ht;

                // Per-day counts of tides placed in each slot. They are reset to 0 when a day
                // opens and tested once it closes.
                int highMorningCount = 1;
                int highAfternoonCount = 1;
                int lowMorningCount = 1;
                int lowAfternoonCount = 1;

                int day = startIndex[p];

                do
                {
                    int current_day = results.HLWdd[day];
                    int current_mm = results.HLWmm[day];
                    int current_yy = results.HLWyy[day];
                    int current_hr = results.HLWhr[day];
                    int current_mn = results.HLWmn[day];
                    double current_z = results.HLWz[day];
                    char highOrLow;

                    if (newDay == true)
                    {
                        m_dayY += 140;

                        // day of the week
                        CPredict.DayOfTheWeek(current_day, current_mm, current_yy, ref teststring);
                        // An extra 100 goes before each Monday except the 1st to separate weeks. A
                        // Monday 8th therefore sits 240 below Sunday 7th.
                        if ((teststring[0] == 'M') && (current_day != 1))
                        {
                            m_dayY += 100;   // gap before each new week
                        }

                        highMorningCount = 0;
                        highAfternoonCount = 0;
                        lowMorningCount = 0;
                        lowAfternoonCount = 0;

                        element = new CLayoutElement(p, current_day.ToString(), (double)1400, (double)m_dayY, 1, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        thisday = moon.MoonPhaseCheck(current_day, current_mm, current_yy);

                        if (MoonFontInstalled == true)
                        {
                            switch (thisday)
                            {
                                case 1:
                                    element = new CLayoutElement(p, "A", (double)1050, (double)(m_dayY + 25), 0, 2);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 2:
                                    element = new CLayoutElement(p, "B", (double)1050, (double)(m_dayY + 25), 0, 2);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 3:
                                    element = new CLayoutElement(p, "C", (double)1050, (double)(m_dayY + 25), 0, 2);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 4:
                                    element = new CLayoutElement(p, "D", (double)1050, (double)(m_dayY + 25), 0, 2);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;
                            }
                        }

                        element = new CLayoutElement(p, teststring, (double)1550, (double)m_dayY, 0, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                    }

                    // Times here carry a colon, for example 07:45.
                    text_hr = string.Format("{0,2:00}:{1,2:00}", current_hr, current_mn);

                    current_z = (current_z + datum_offset) * unit_conversion;
                    // Precision 1 and 3 are handled explicitly; every other value gets two
                    // decimals.
                    if (precision == 1)
                    {
                        text_ht = string.Format("{0,4:0.0}", current_z);
                    }
                    else if (precision == 3)
                    {
                        text_ht = string.Format("{0,6:0.000}", current_z);
                    }
                    else
                    {
                        text_ht = string.Format("{0,5:0.00}", current_z);
                    }

                    // An index of the same parity as record 0 has the first record's type; the
                    // other parity has the opposite type.
                    if ((day % 2) == 1)
                    {
                        highOrLow = (firstIsHigh == true) ? 'L' : 'H';
                    }
                    else
                    {
                        highOrLow = (firstIsHigh == true) ? 'H' : 'L';
                    }

                    // Each tide lands in one of four cells by its type and half of the day. A
                    // second tide in an occupied cell is drawn at the same spot.
                    if ((highOrLow == 'H') && (current_hr < 12))
                    {
                        highMorningCount++;
                        element = new CLayoutElement(p, text_hr, (double)time1, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                        element = new CLayoutElement(p, text_ht, (double)time2, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                    }

                    if ((highOrLow == 'H') && (current_hr >= 12))
                    {
                        highAfternoonCount++;
                        element = new CLayoutElement(p, text_hr, (double)time3, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                        element = new CLayoutElement(p, text_ht, (double)time4, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                    }

                    if ((highOrLow == 'L') && (current_hr < 12))
                    {
                        lowMorningCount++;
                        element = new CLayoutElement(p, text_hr, (double)time5, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                        element = new CLayoutElement(p, text_ht, (double)time6, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                    }

                    if ((highOrLow == 'L') && (current_hr >= 12))
                    {
                        lowAfternoonCount++;
                        element = new CLayoutElement(p, text_hr, (double)time7, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                        element = new CLayoutElement(p, text_ht, (double)time8, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);
                    }

                    // newDay is worked out from the next record; on the last record it keeps the
                    // value it had before.
                    if (day < results.HLWcount - 1)
                    {
                        newDay = (results.HLWdd[day] != results.HLWdd[day + 1]);
                    }

                    day++;

                    // mark the empty slots of the finished day
                    if (newDay & columnLines)
                    {
                        // After a day's last tide, each slot whose count is still 0 receives the
                        // placeholders, but only when bit 0 is set.
                        if (highMorningCount == 0)
                        {
                            element = new CLayoutElement(p, tmpstr, (double)time1, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                            element = new CLayoutElement(p, tmpstr2, (double)time2, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                        if (highAfternoonCount == 0)
                        {
                            element = new CLayoutElement(p, tmpstr, (double)time3, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                            element = new CLayoutElement(p, tmpstr2, (double)time4, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                        if (lowMorningCount == 0)
                        {
                            element = new CLayoutElement(p, tmpstr, (double)time5, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                            element = new CLayoutElement(p, tmpstr2, (double)time6, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                        if (lowAfternoonCount == 0)
                        {
                            element = new CLayoutElement(p, tmpstr, (double)time7, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                            element = new CLayoutElement(p, tmpstr2, (double)time8, (double)m_dayY, 2, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                    }
                }
                while (day <= endIndex[p]);
            }

            return 0;
        }
        #endregion

#region "SecPort"
        /// <summary>
        /// Layout 6: a landscape page holding four months side by side, 2000 units per month, with
        /// each day a row of one morning and one afternoon time and height. Only high-only or
        /// low-only predictions with at most three tides a day are accepted. When two tides fall in
        /// the same half of a day, one moves into the free half, is marked with an asterisk, and a
        /// footnote is added to that page.
        /// </summary>
        private int TideTableSecport(int pageMax)
        {
            if ((results.stored != EPredType.PRED_HW) && (results.stored != EPredType.PRED_LW))
            {
                return -1;
            }



            if (results.HLWmaxperday > 3)
            {
                return -1;
            }


            // scale layout..(6000x8485, scale hvzpix wxh)
            layout = new CLayout(8485, 6000, 242, 250, 0.11, pageMax, true);

            CFont fontdefn;
            CLayoutElement element;
            CMoonPhase moon = new CMoonPhase();

            bool iserial, addPortnumber, spacingLines;    // tide table flags .. bit 5, bit 4, bit 0

            // Bit 5 picks the alternative time-zone name and the form of the DST statement. Bit 4
            // adds a DST statement to each page. Bit 0 fills empty half-days with placeholders.
            iserial = CBitTwiddle.CheckBit(results.FMTextra, 5);
            addPortnumber = CBitTwiddle.CheckBit(results.FMTextra, 4);
            spacingLines = CBitTwiddle.CheckBit(results.FMTextra, 0);


            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string longDatum = "UNDEFINED", unit_name = "UNDEFINED";
            string tmpstr = "##:##";
            string tmpstr2;


            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;

            // The height placeholder has one # per decimal place after "#.", matching the
            // precision used for the heights.
            if (precision == 1)
            {
                tmpstr2 = "#.#";
            }
            else if (precision == 3)
            {
                tmpstr2 = "#.###";
            }
            else // default to 2
            {
                tmpstr2 = "#.##";
            }   



            // In this method longDatum holds the unit word for the "Units:" heading, not a datum
            // name.
            if (units == 1)
            {
                unit_conversion = 1.0f;
                unit_name = "m";
                longDatum = "METRES";
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
                unit_name = "ft";
                longDatum = "FEET";
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            // Only the datum offset is needed here; the datum text comes from
            // results.CreateLongDatumStatement.
            if (datum == 1)
            {
                datum_offset = 0.0f;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }


            // ----------
            string[] monthName = new string[] { "", "January", "February", "March", "April", 
                                                   "May", "June", "July", "August", 
                                                   "September", "October", "November", "December",
                                                   "January", "February", "March" };


            // Every fourth month change starts a new page, giving four months per page.
            int monthCount = 0;
            int lastMonth = results.HLWmm[0];
            int[] startIndex = new int[24];  // 24 years in statically declared array
            int[] endIndex = new int[24];
            startIndex[0] = 0;
            int pageCount = 1;

            for (int i = 1; i < results.HLWcount; i++)
            {
                if (results.HLWmm[i] != lastMonth)     // new month
                {
                    lastMonth = results.HLWmm[i];
                    monthCount++;
                    if (monthCount == 4)
                    {
                        monthCount = 0;
                        startIndex[pageCount] = i;    // start of new page
                        endIndex[pageCount - 1] = i - 1;    // end of just finished page
                        pageCount++;
                        if (pageCount > 24) // stop tide on not more than 24 pages
                        {
                            MessageBox.Show("Too many pages in tide table", "Error");
                            return -3;
                        }
                    }
                }
            }

            endIndex[pageCount - 1] = results.HLWcount - 1;  // last month is incomplete so store it here

         
            if (pageMax != pageCount)
            {
                MessageBox.Show("Error in tide table page count calculation", "Critical Error!");
                return -2;
            }

            fontdefn = new CFont("Arial", 130.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 110.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 110.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 95.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 300.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)4200, (double)1500, 2, 4);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // The port name heads each of the four month columns, centred at 1200, 3200, 5200 and
            // 7200.
            element = new CLayoutElement(9999, results.META_portname, (double)1200, (double)700, 2, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, results.META_portname, (double)3200, (double)700, 2, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, results.META_portname, (double)5200, (double)700, 2, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, results.META_portname, (double)7200, (double)700, 2, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // timezone
            string TZstatement;
            if (iserial == false)
            {
                TZstatement = "Time Zone: " + results.META_timeZoneNameFull2;
            }
            else
            {
                TZstatement = "Time Zone: " + results.META_timeZoneNameFull2b;
            }
            element = new CLayoutElement(9999, TZstatement, (double)0, (double)00, 0, 2);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            element = new CLayoutElement(9999, "Units: " + longDatum, (double)8000, (double)00, 1, 2);   // x, y, hzalign, vzalign
            layout.elements.Add(element);



            // Datum
            string DatumStatement = "Datum of Predictions = " + results.CreateLongDatumStatement();
            element = new CLayoutElement(9999, DatumStatement, (double)4000, (double)190, 2, 2);   // x, y, hzalign, vzalign
            layout.elements.Add(element);



            // g1 is the x of the first legend glyph. The four entries are 1000 apart, with each
            // label 150 to the right of its glyph.
            int g1 = 2180;
            

            element = new CLayoutElement(9999, "A", (double)(g1), (double)5280, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "New Moon", (double)(g1 + 150), (double)5260, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "B", (double)(1000 + g1), (double)5280, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "First Quarter", (double)(1000 + 150 + g1), (double)5260, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "C", (double)(2000 + g1), (double)5280, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Full Moon", (double)(2000 + 150 + g1), (double)5260, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "D", (double)(3000 + g1), (double)5280, 0, 3);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Last Quarter", (double)(3000 + 150 + g1), (double)5260, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Data computed by Valnevan-4 (Tidewise Labs)", (double)4000, (double)5380, 2, 2);   // x, y, hzalign, vzalign
            layout.elements.Add(element);



            // Runs for x = 0, 2000, 4000 and 6000, repeating the column headings over each month.
            for (int x = 0; x <= 6000; x = x + 2000)
            {
                // Headers
                element = new CLayoutElement(9999, "Morning", (double)(x + 870), (double)(1060), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "Afternoon", (double)(x + 1585), (double)(1060), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "time", (double)(x + 755), (double)(1200), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "time", (double)(x + 1455), (double)(1200), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, unit_name, (double)(x + 1050), (double)(1200), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, unit_name, (double)(x + 1750), (double)(1200), 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }


            string yearmax;
            yearmax = (results.stored == EPredType.PRED_HW) ? ("HIGH WATERS") : ("LOW WATERS");



            // CDstDates is built with empty strings; only CreateDstStatement is called on it
            // below.
            CDstDates dst_struct = new CDstDates("","");

            int endYear, startYear;
            for (int i = 0; i < pageMax; i++)
            {
                string yeartext;
                // endYear holds the year of the page's first record and startYear that of its
                // last. When they differ both are printed, for example "2024 / 2025".
                endYear = results.HLWyy[startIndex[i]];
                startYear = results.HLWyy[endIndex[i]];

                if (endYear == startYear)
                {
                    yeartext = string.Format("{0}", endYear);
                }
                else
                {
                    yeartext = string.Format("{0} / {1}", endYear, startYear);
                }

                element = new CLayoutElement(i, string.Format("Tidal Predictions : {0} {1}", yearmax, yeartext), (double)4000, (double)0, 2, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);


                // dst change over footer
                if (addPortnumber == true)
                {
                    // The DST statement uses the year of the page's first record. Its second
                    // argument is 0 when bit 5 is set and 1 otherwise.
                    string adjusted_stmt = dst_struct.CreateDstStatement(results.HLWyy[startIndex[i]], (iserial == true)?0:1, results.META_adjustedforBST);
                    element = new CLayoutElement(i, adjusted_stmt, (double)4000, (double)360, 2, 1);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);
                }

                // month stmt
                int day = startIndex[i];
                // The four column names are the first record's month plus 0 to 3. The array runs
                // on to March at index 15, so a page starting in December or later wraps into the
                // next year's month names.
                int m = results.HLWmm[day];
                element = new CLayoutElement(i, monthName[m], (double)(1200), (double)900, 2, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(i, monthName[m + 1], (double)(3200), (double)900, 2, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(i, monthName[m + 2], (double)(5200), (double)900, 2, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(i, monthName[m + 3], (double)(7200), (double)900, 2, 0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);



                // hr_start_x starts one column to the left, so the month change on the first
                // record moves it to 0.
                int hr_start_x = -2000;
                // m_dayY restarts at 1290 for each column; the first day adds 110 and lands at
                // 1400.
                int m_dayY = 1290;
                int oldDay = -1;
                int oldMonth = -1;

                string teststring = "Xx";
                string repositionMark = "*";

                // The counts start at 1, so the placeholder check on the page's first record draws
                // nothing for a day that does not exist.
                int morningCount = 1;
                int afternoonCount = 1;

                int starHtcounter;
                starHtcounter = 0;

                // flip_test marks the current record as moved to the other half of the day;
                // flipNext carries a move decided while handling the previous record.
                bool flip_test;
                bool flipNext = false;

                do
                {
                    flip_test = flipNext;
                    flipNext = false;

                    int current_day = results.HLWdd[day];
                    int current_mm = results.HLWmm[day];
                    int current_yy = results.HLWyy[day];
                    int current_hr = results.HLWhr[day];
                    int current_mn = results.HLWmn[day];
                    double current_z = results.HLWz[day];

                    // fill the empty half of the previous day
                    if ((spacingLines == true) && (current_day != oldDay))
                    {
                        // The counts still describe the previous day here, because they are only
                        // reset further down. This check also runs before a month change moves x,
                        // so the last day of a month is filled in within its own column.
                        if (morningCount == 0)
                        {
                            element = new CLayoutElement(i, tmpstr, (double)(hr_start_x + 864), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);

                            element = new CLayoutElement(i, tmpstr2, (double)(hr_start_x + 1125), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                        if (afternoonCount == 0)
                        {
                            element = new CLayoutElement(i, tmpstr, (double)(hr_start_x + 1564), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);

                            element = new CLayoutElement(i, tmpstr2, (double)(hr_start_x + 1825), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                    }

                    // each month starts a new column
                    if (current_mm != oldMonth)
                    {
                        // A fifth month change would push x past 6000, beyond the four columns on
                        // the page, so the page loop stops.
                        hr_start_x += 2000;
                        if (hr_start_x > 6000)
                        {
                            break;
                        }
                        m_dayY = 1290;
                        oldMonth = current_mm;
                    }

                    if (current_day != oldDay)
                    {
                        m_dayY += 110;

                        // day of the week
                        CPredict.DayOfTheWeek(current_day, current_mm, current_yy, ref teststring);
                        // An extra 70 goes before each Monday except the 1st to separate weeks.
                        if ((teststring[0] == 'M') && (current_day != 1))
                        {
                            m_dayY += 70;   // gap before each new week
                        }

                        // Day numbers are right-aligned at 210, weekdays start at 250 and moon
                        // glyphs at 500 within the month's column.
                        element = new CLayoutElement(i, current_day.ToString(), (double)(hr_start_x + 210), (double)m_dayY, 1, 2);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        oldDay = current_day;

                        element = new CLayoutElement(i, teststring, (double)(hr_start_x + 250), (double)m_dayY, 0, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        morningCount = 0;
                        afternoonCount = 0;

                        int thisday = moon.MoonPhaseCheck(current_day, current_mm, current_yy);

                        if (MoonFontInstalled == true)
                        {
                            switch (thisday)
                            {
                                case 1:
                                    element = new CLayoutElement(i, "A", (double)(hr_start_x + 500), (double)(m_dayY + 25), 0, 3);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 2:
                                    element = new CLayoutElement(i, "B", (double)(hr_start_x + 500), (double)(m_dayY + 25), 0, 3);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 3:
                                    element = new CLayoutElement(i, "C", (double)(hr_start_x + 500), (double)(m_dayY + 25), 0, 3);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;

                                case 4:
                                    element = new CLayoutElement(i, "D", (double)(hr_start_x + 500), (double)(m_dayY + 25), 0, 3);  // name, x,y halign, valign
                                    layout.elements.Add(element);
                                    break;
                            }
                        }
                    }

                    // two afternoon tides on a day with no morning tide: move the first into the morning slot
                    if ((current_hr >= 12) && (day < results.HLWcount - 1) && (results.HLWhr[day + 1] >= 12) && (results.HLWdd[day + 1] == current_day) && (morningCount == 0))
                    {
                        // Applies to the current record, which is drawn in the morning cell.
                        // morningCount is raised now and afternoonCount lowered, so the afternoon
                        // increment below nets to zero. Example: tides at 13:10 and 19:40 on a day
                        // without a morning tide end with both counts at 1, and 13:10 appears in
                        // the morning cell with an asterisk.
                        flip_test = true;
                        starHtcounter++;
                        morningCount++;
                        afternoonCount--;
                    }

                    // two morning tides ending the day: move the second into the afternoon slot
                    if ((current_hr < 12) && (day < results.HLWcount - 1) && (results.HLWhr[day + 1] < 12) && (results.HLWdd[day + 1] == current_day))
                    {
                        // This applies only when the second morning tide is the day's last,
                        // meaning another day follows it or it is the final record. The counts are
                        // pre-adjusted for the next record's move. With tides at 00:30 and 11:50,
                        // after the first record morning is 0 and afternoon 1, and the second
                        // record then raises morning to 1.
                        if (((day < results.HLWcount - 2) && (results.HLWdd[day + 2] != current_day)) || (day == results.HLWcount - 2))
                        {
                            flipNext = true;
                            starHtcounter++;
                            morningCount--;
                            afternoonCount++;
                        }
                    }

                    string text_hr, text_ht;

                    // Times carry a colon and two-digit fields, for example 06:05.
                    text_hr = string.Format("{0,2:00}:{1,2:00}", current_hr, current_mn);

                    current_z = (current_z + datum_offset) * unit_conversion;
                    if (precision == 1)
                    {
                        text_ht = string.Format("{0,4:0.0}", current_z);
                    }
                    else if (precision == 3)
                    {
                        text_ht = string.Format("{0,6:0.000}", current_z);
                    }
                    else // default to 2
                    {
                        text_ht = string.Format("{0,5:0.00}", current_z);
                    }

                    if (current_hr < 12)
                    {
                        morningCount++;

                        // A moved tide swaps cells: a flagged morning tide goes to the afternoon
                        // position and a flagged afternoon tide to the morning position. The
                        // asterisk is drawn just right of the cell's start.
                        element = new CLayoutElement(i, text_hr, (double)((flip_test == true) ? hr_start_x + 1564 : hr_start_x + 864), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        element = new CLayoutElement(i, text_ht, (double)((flip_test == true) ? hr_start_x + 1820 : hr_start_x + 1120), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        if (flip_test == true)
                        {
                            element = new CLayoutElement(i, repositionMark, (double)(hr_start_x + 1574), (double)m_dayY, 0, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                    }

                    if (current_hr >= 12)
                    {
                        afternoonCount++;

                        element = new CLayoutElement(i, text_hr, (double)((flip_test == true) ? hr_start_x + 864 : hr_start_x + 1564), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        element = new CLayoutElement(i, text_ht, (double)((flip_test == true) ? hr_start_x + 1120 : hr_start_x + 1820), (double)m_dayY, 1, 1);  // name, x,y halign, valign
                        layout.elements.Add(element);

                        if (flip_test == true)
                        {
                            element = new CLayoutElement(i, repositionMark, (double)(hr_start_x + 874), (double)m_dayY, 0, 1);  // name, x,y halign, valign
                            layout.elements.Add(element);
                        }
                    }

                    day++;
                }
                while (day <= endIndex[i]);

                // The footnote appears only on pages where at least one tide was moved, because
                // starHtcounter is reset for each page.
                if (starHtcounter > 0)
                {
                    element = new CLayoutElement(i, "* indicates this tide has been repositioned in the tide table as two tides occurred in the same half (morning or afternoon) of the day", (double)4000, (double)5500, 2, 1);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);
                }

            }

            return 0;
        }
#endregion

#region "HourlyHeights"
        /// <summary>
        /// Layout 8: a landscape table of interval heights, one page per month at 60 minutes or per
        /// half month at 30 minutes. Each day row shows the date, weekday, moon glyph and 24 values
        /// 314 units apart. At 30 minutes a day takes two rows, 00:00-11:30 and 12:00-23:30.
        /// Returns -1 for HLW data, -2 for any other interval, otherwise 0.
        /// </summary>
        private int HourlyHeightsTT(int pageMax)
        {
            bool y60 = false;
            bool y30 = false;

            int valuesPerDay = 0;
            int dayStartY = 0;
            int dayRowSpacing = 0;
            int secondRowOffset = 0;
            // sundayGap is added after each Sunday row to separate weeks.
            int sundayGap = 98;

            if (results.stored != EPredType.PRED_INT)
            {
                return -1;
            }

            // Row geometry. At 60 minutes rows start at 900 and days are 108 apart. At 30 minutes
            // rows start at 1000, the second row of a day sits 98 lower, and days are 124 + 98 =
            // 222 apart.
            if (results.IVLinterval == 60)
            {
                y60 = true;
                valuesPerDay = 24;
                dayStartY = 900;
                dayRowSpacing = 108;
            }
            else if (results.IVLinterval == 30)
            {
                y30 = true;
                valuesPerDay = 48;
                dayStartY = 1000;
                dayRowSpacing = 124;
                secondRowOffset = 98;
            }
            else
            {
                return -2;
            }



            // scale layout..(6000x8485, scale hvzpix wxh)
            layout = new CLayout(8485, 6000, 242, 250, 0.11, pageMax, true);

            CFont fontdefn;
            CLayoutElement element;
            CMoonPhase moon = new CMoonPhase();


            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string tmpPstr = "UNDEFINED";

            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;


            if (units == 1)
            {
                unit_conversion = 1.0f;
                tmpPstr = "METRES";
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
                tmpPstr = "FEET";
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            if (datum == 1)
            {
                datum_offset = 0.0f;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }


            string[] monthstr = new string[] { "", "JANUARY", "FEBRUARY", "MARCH", "APRIL", "MAY", "JUNE", "JULY", "AUGUST", "SEPTEMBER", "OCTOBER", "NOVEMBER", "DECEMBER", "JANUARY", "FEBUARY", "MARCH" };

            
            // Font indices used below: 0 title, 1 header, footer and legend text, 2 month heading,
            // 3 hour headings and day numbers, 4 values and weekdays, 5 moon glyphs in rows, 6
            // legend glyphs, 7 demo banner.
            fontdefn = new CFont("Arial", 150.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 113.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 125.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 99.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 99.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 92.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", 110.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 330.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine  // 80
            layout.fonts.Add(fontdefn);

            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)4200, (double)1500, 2, 7);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }


            // The long port name is used when present; otherwise the short one.
            bool portnametest = true;
            if (results.META_longportname == "")
            {
                portnametest = false;
            }


            if (portnametest == true)
            {
                element = new CLayoutElement(9999, results.META_longportname, (double)4000, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            else
            {
                element = new CLayoutElement(9999, results.META_portname, (double)4000, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            layout.elements.Add(element);

            // timezone
            string TZstatement = "TIME ZONE: " + results.META_timeZoneNameFull2;
            element = new CLayoutElement(9999, TZstatement, (double)0, (double)250, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            element = new CLayoutElement(9999, "UNITS: " + tmpPstr, (double)7990, (double)250, 1, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            // location
            element = new CLayoutElement(9999, results.META_location2, (double)4000, (double)250, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            

            // m and y follow the month shown on each page, starting from the first reading's date.
            int m = results.IVLmm;
            int y = results.IVLyy;
            string tmpImonth;
            
            // month headers
            if (y60 == true)
            {
                // At 60 minutes, page i gets the month i months after the start, with December
                // rolling over to January of the next year.
                for (int i = 0; i < pageMax; i++)
                {
                    tmpImonth = string.Format("{0} {1}", monthstr[m], y);
                    element = new CLayoutElement(i, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    m++;
                    if (m == 13)
                    {
                        m = 1;
                        y++;
                    }
                }
            }

            // At 30 minutes with a start in the first half of the month, pages 0 and 1 share the
            // first month, pages 2 and 3 the next, and so on.
            if ((y30 == true) && (results.IVLdd < 16))
            {
                for (int i = 0; i < pageMax; i+=2)
                {
                    tmpImonth = string.Format("{0} {1}", monthstr[m], y);
                    element = new CLayoutElement(i, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);
                    element = new CLayoutElement(i+1, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    m++;
                    if (m == 13)
                    {
                        m = 1;
                        y++;
                    }
                }
            }

            // With a start after the 15th, page 0 holds only the second half of the first month,
            // so the pairing shifts to pages 1 and 2, then 3 and 4.
            if ((y30 == true) && (results.IVLdd > 15))
            {
                tmpImonth = string.Format("{0} {1}", monthstr[m], y);
                element = new CLayoutElement(0, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                m++;
                if (m == 13)
                {
                    m = 1;
                    y++;
                }
                for (int i = 1; i < pageMax; i+=2)
                {
                    tmpImonth = string.Format("{0} {1}", monthstr[m], y);
                    element = new CLayoutElement(i, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);
                    element = new CLayoutElement(i+1, tmpImonth, (double)4000, (double)475, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    m++;
                    if (m == 13)
                    {
                        m = 1;
                        y++;
                    }
                }
            }


            // hours  766 ...............314
            int start_x;
            // Hour headings start at x 766 and step 314, the same spacing as the values below
            // them.
            start_x = 766;
            if (y60  == true)
            {
                for (int i = 0; i < 24; i++)
                {
                    tmpImonth = string.Format("{0:00}00", i);
                    element = new CLayoutElement(9999, tmpImonth, (double)start_x, (double)700, 1, 3);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    start_x += 314;
                }
            }
            if (y30 == true)
            {
                int k;
                k = 0;
                // For 30 minutes, i / 2 gives the hour and k toggles between 0 and 30. The first
                // row reads 0000, 0030 ... 1130, and the second row, continuing the toggle, reads
                // 1200, 1230 ... 2330.
                for (int i = 0; i < 24; i++)
                {
                    tmpImonth = string.Format("{0:00}{1:00}", i/2, k);
                    element = new CLayoutElement(9999, tmpImonth, (double)start_x, (double)700, 1, 3);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    start_x += 314;
                    k = (k == 0) ? 30 : 0;
                }
                start_x = 766;
                for (int i = 24; i < 48; i++)
                {
                    tmpImonth = string.Format("{0:00}{1:00}", (i /2), k);
                    element = new CLayoutElement(9999, tmpImonth, (double)start_x, (double)(700 + secondRowOffset), 1, 3);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    start_x += 314;
                    k = (k == 0) ? 30 : 0;
                }
            }



            int day_start_y = dayStartY;
            int day = results.IVLdd;
            int month = results.IVLmm;
            int year = results.IVLyy;
            string tmpstr = "XX";
            int thisday = 0;

            // startPos is the index in IVLz of the current day's first value; allignPos is the
            // page being filled.
            int startPos = 0;
            bool outerExit;
            int allignPos = 0;
            outerExit = false;


            do
            {
                string tmpIMONTH;
                tmpIMONTH = string.Format("{0}", day);
                // Day number at x 123, weekday at 322 and moon glyph at 460, all to the left of
                // the first value at 766.
                element = new CLayoutElement(allignPos, tmpIMONTH, (double)123, (double)day_start_y, 1, 3);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                // day of the week
                CPredict.DayOfTheWeek(day, month, year, ref tmpstr);
                element = new CLayoutElement(allignPos, tmpstr, (double)322, (double)day_start_y, 1, 4);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                thisday = moon.MoonPhaseCheck(day, month, year);
                if (MoonFontInstalled == true)
                {
                
                    if (thisday == 1)
                    {
                        element = new CLayoutElement(allignPos, "A", (double)460, (double)(day_start_y+5), 1, 5);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    else if (thisday == 2)
                    {
                        element = new CLayoutElement(allignPos, "B", (double)460, (double)(day_start_y+5), 1, 5);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    else  if (thisday == 3)
                    {
                        element = new CLayoutElement(allignPos, "C", (double)460, (double)(day_start_y+5), 1, 5);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    else if (thisday == 4)
                    {
                        element = new CLayoutElement(allignPos, "D", (double)460, (double)(day_start_y+5), 1, 5);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                }

    


                // Each of the day's values goes at 766 + i * 314; for example, the value for 05:00
                // is at 2336.
                if (y60 == true)
                {
                    for (int i = 0; i < 24; i++)
                    {
                        double tmpDouble;
                        tmpDouble = (results.IVLz[startPos + i] + datum_offset) * unit_conversion;
                        if (precision == 2)
                        {
                            tmpIMONTH = string.Format("{0,5:0.00}", tmpDouble);
                        }
                        else if (precision == 1)
                        {
                            tmpIMONTH = string.Format("{0,4:0.0}", tmpDouble);
                        }
                        else if (precision == 3)
                        {
                            tmpIMONTH = string.Format("{0,6:0.000}", tmpDouble);
                        }
                        element = new CLayoutElement(allignPos, tmpIMONTH, (double)(766 + i * 314), (double)day_start_y, 1, 4);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                }
                if (y30 == true)
                {
                    for (int i = 0; i < 24; i++)
                    {
                        double tmpDouble;
                        tmpDouble = (results.IVLz[startPos + i] + datum_offset) * unit_conversion;

                        if (precision == 2)
                        {
                            tmpIMONTH = string.Format("{0,5:0.00}", tmpDouble);
                        }
                        else if (precision == 1)
                        {
                            tmpIMONTH = string.Format("{0,4:0.0}", tmpDouble);
                        }
                        else if (precision == 3)
                        {
                            tmpIMONTH = string.Format("{0,6:0.000}", tmpDouble);
                        }
                        element = new CLayoutElement(allignPos, tmpIMONTH, (double)(766 + i * 314), (double)day_start_y, 1, 4);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    // The second half of the day goes one row lower. This shift also counts toward
                    // the spacing before the next day.
                    day_start_y += secondRowOffset;

                    for (int i = 24; i < 48; i++)
                    {
                        double tmpDouble;
                        tmpDouble = (results.IVLz[startPos + i] + datum_offset) * unit_conversion;

                        if (precision == 2)
                        {
                            tmpIMONTH = string.Format("{0,5:0.00}", tmpDouble);
                        }
                        else if (precision == 1)
                        {
                            tmpIMONTH = string.Format("{0,4:0.0}", tmpDouble);
                        }
                        else if (precision == 3)
                        {
                            tmpIMONTH = string.Format("{0,6:0.000}", tmpDouble);
                        }
                        element = new CLayoutElement(allignPos, tmpIMONTH, (double)(766 + (i-24) * 314), (double)day_start_y, 1, 4);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                }

                

                // The loop is flagged to exit once every reading has been placed; the row step and
                // date advance below still run for this day.
                startPos += valuesPerDay;
                if (startPos >= results.IVLcount)
                {
                    outerExit = true;
                }
                
                day_start_y += dayRowSpacing;
                // tmpstr holds the weekday just drawn, so the Sunday gap falls after Sunday's row.
                if (tmpstr == "Su")
                {
                    day_start_y += sundayGap;
                }


                // Advances the date counters by one calendar day.
                CPredict.IncrementDateByOne(ref year, ref month, ref day);

                


                // Day 1, and at 30 minutes day 16, begins a new page: y returns to the top and
                // allignPos moves on. Reaching pageMax ends the loop even if readings remain.
                if ((day == 1) || ((day == 16) && (y30 == true)))  // close column and pad for next column
                {
                    day_start_y = dayStartY;

                    allignPos++;
                    
                    if (allignPos == pageMax)
                    outerExit = true;
                }
            }
            while (outerExit == false);

            // The datum statement built by results goes at the foot of the table, above the
            // legend.
            tmpImonth = results.CreateLongDatumStatement();
            element = new CLayoutElement(9999, tmpImonth, (double)4000, (double)5000, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            // Legend glyphs use font 6 and sit 20 lower than their labels, 1000 apart from x 2140.
            int g1 = 2140;

            element = new CLayoutElement(9999, "A", (double)(g1), (double)(5170), 0, 6);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "New Moon", (double)(150 + g1), (double)(5150), 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "B", (double)(1000 + g1), (double)(5170), 0, 6);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "First Quarter", (double)(1000 + 150 + g1), (double)(5150), 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "C", (double)(2000 + g1), (double)(5170), 0, 6);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Full Moon", (double)(2000 + 150 + g1), (double)(5150), 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "D", (double)(3000 + g1), (double)(5170), 0 , 6);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Last Quarter", (double)(3000 + 150 + g1), (double)(5150), 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            element = new CLayoutElement(9999, "Data computed by Valnevan-4 (Tidewise Labs)", (double)4000, (double)5300, 2, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            return 0;
        }
#endregion

        /// <summary>
        /// Layout 1: a preset for TideTableCustom with four months per page, two columns per month
        /// and no ruled lines.
        /// </summary>
        private int TideTable2(int pageMax)
        {
            CCustomTideTableParams new_params = new CCustomTideTableParams();

            new_params.TitleF = "Arial";
            new_params.SubtitleF = "Arial";
            new_params.MonthF = "Arial";
            new_params.DateF = "Arial Narrow Bold";
            new_params.DataF = "Arial";
            new_params.FooterF = "Arial";

            new_params.TitleS = 160;
            new_params.SubtitleS = 110;
            new_params.MonthS = 130;
            new_params.DateS = 160;
            new_params.DataS = 95;
            new_params.FooterS = 100;

            // Weight is 3 for the title, subtitle and month fonts and 0 for the rest.
            new_params.TitleW = 3;
            new_params.SubtitleW = 3;
            new_params.MonthW = 3;
            new_params.DateW = 0;
            new_params.DataW = 0;
            new_params.FooterW = 0;

            new_params.TitleI = 0;
            new_params.SubtitleI = 0;
            new_params.MonthI = 0;
            new_params.DateI = 0;
            new_params.DataI = 0;
            new_params.FooterI = 0;

            // A value of 0 draws no title, column or footer rules; TideTableCustom draws rules
            // only for 2 or 3.
            new_params.TitleLines = 0;
            new_params.ColumnLines = 0;
            new_params.FooterLines = 0;

            new_params.ShowDays = true;
            new_params.ShowMoons = true;
            new_params.ShowLatLng = true;
            new_params.ShowFooter = true;
            new_params.ShowTimeHeight = true;
            new_params.Footer = "Data computed by Valnevan-4 (Tidewise Labs)";

            // PortnameSelect 1 uses the long port name when results has one, TimeZoneStmt 1
            // prefixes "Time Zone: ", and DatumStmt 1 takes the datum text from
            // results.CreateLongDatumStatement.
            new_params.PortnameSelect = 1;
            new_params.TimeZoneStmt = 1;
            new_params.DatumStmt = 1;

            // This gives eight day columns of 625 units. Each month column holds 15 days, with the
            // 31st going into a 16th row of the second column.
            new_params.MonthsPerPage = 4;
            new_params.ColumnsPerMonth = 2;
            new_params.NumColumns = new_params.MonthsPerPage * new_params.ColumnsPerMonth;

            // Positions inside each 625-wide column: date at 26% (162 units), time at 60% (375)
            // and height at 94% (587).
            new_params.XDateOffset = 26;  // % of column to print at (25.6% = old offset of 31)
            new_params.XTimeOffset = 60;
            new_params.XHeightOffset = 94;

            new_params.YDateOffset = 0;  // percentage of block
            new_params.XMarginOffset = 0;
            new_params.YMarginOffset = 0;

            TideTableCustom(new_params, pageMax);
            
            return 0;
        }


        /// <summary>
        /// Layout 2: the same preset as TideTable2 except that title, column and footer lines are
        /// 2, which draws single rules under the header, between columns and above the footer.
        /// </summary>
        private int TideTable3(int pageMax)
        {
            CCustomTideTableParams new_params = new CCustomTideTableParams();

            new_params.TitleF = "Arial";
            new_params.SubtitleF = "Arial";
            new_params.MonthF = "Arial";
            new_params.DateF = "Arial Narrow Bold";
            new_params.DataF = "Arial";
            new_params.FooterF = "Arial";

            new_params.TitleS = 160;
            new_params.SubtitleS = 110;
            new_params.MonthS = 130;
            new_params.DateS = 160;
            new_params.DataS = 95;
            new_params.FooterS = 100;

            new_params.TitleW = 3;
            new_params.SubtitleW = 3;
            new_params.MonthW = 3;
            new_params.DateW = 0;
            new_params.DataW = 0;
            new_params.FooterW = 0;

            new_params.TitleI = 0;
            new_params.SubtitleI = 0;
            new_params.MonthI = 0;
            new_params.DateI = 0;
            new_params.DataI = 0;
            new_params.FooterI = 0;

            new_params.TitleLines = 2;
            new_params.ColumnLines = 2;
            new_params.FooterLines = 2;

            new_params.ShowDays = true;
            new_params.ShowMoons = true;
            new_params.ShowLatLng = true;
            new_params.ShowFooter = true;
            new_params.ShowTimeHeight = true;
            new_params.Footer = "Data computed by Valnevan-4 (Tidewise Labs)";

            new_params.PortnameSelect = 1;
            new_params.TimeZoneStmt = 1;
            new_params.DatumStmt = 1;

            new_params.MonthsPerPage = 4;
            new_params.ColumnsPerMonth = 2;
            new_params.NumColumns = new_params.MonthsPerPage * new_params.ColumnsPerMonth;

            new_params.XDateOffset = 26;  // % of column to print at (25.6% = old offset of 31)
            new_params.XTimeOffset = 60;
            new_params.XHeightOffset = 94;

            new_params.YDateOffset = 0;  // percentage of block
            new_params.XMarginOffset = 0;
            new_params.YMarginOffset = 0;

            TideTableCustom(new_params, pageMax);
            return 0;
        }

        /// <summary>
        /// Layout 3: three months per page, two columns each, with month names at size 140.
        /// </summary>
        private int TideTable4(int pageMax)
        {
            CCustomTideTableParams new_params = new CCustomTideTableParams();

            new_params.TitleF = "Arial";
            new_params.SubtitleF = "Arial";
            new_params.MonthF = "Arial";
            new_params.DateF = "Arial Narrow Bold";
            new_params.DataF = "Arial";
            new_params.FooterF = "Arial";

            new_params.TitleS = 160;
            new_params.SubtitleS = 110;
            new_params.MonthS = 140;
            new_params.DateS = 160;
            new_params.DataS = 95;
            new_params.FooterS = 100;

            new_params.TitleW = 3;
            new_params.SubtitleW = 3;
            new_params.MonthW = 3;
            new_params.DateW = 0;
            new_params.DataW = 0;
            new_params.FooterW = 0;

            new_params.TitleI = 0;
            new_params.SubtitleI = 0;
            new_params.MonthI = 0;
            new_params.DateI = 0;
            new_params.DataI = 0;
            new_params.FooterI = 0;

            new_params.TitleLines = 0;
            new_params.ColumnLines = 0;
            new_params.FooterLines = 0;

            new_params.ShowDays = true;
            new_params.ShowMoons = true;
            new_params.ShowLatLng = true;
            new_params.ShowFooter = true;
            new_params.ShowTimeHeight = true;
            new_params.Footer = "Data computed by Valnevan-4 (Tidewise Labs)";

            new_params.PortnameSelect = 1;
            new_params.TimeZoneStmt = 1;
            new_params.DatumStmt = 1;

            new_params.MonthsPerPage = 3;
            new_params.ColumnsPerMonth = 2;
            new_params.NumColumns = new_params.MonthsPerPage * new_params.ColumnsPerMonth;

            // In each 833-wide column the date, time and height sit at 30, 62 and 93 percent
            // across.
            new_params.XDateOffset = 30;  // % of column to print at
            new_params.XTimeOffset = 62;
            new_params.XHeightOffset = 93;

            new_params.YDateOffset = 0;  // percentage of block
            new_params.XMarginOffset = 0;
            new_params.YMarginOffset = 0;

            TideTableCustom(new_params, pageMax);
            return 0;
        }

        /// <summary>
        /// Layout 7: one month per page in four columns, with larger text, always the short port
        /// name (PortnameSelect 0), and a 3% margin above and below.
        /// </summary>
        private int MiniATT(int pageMax)
        {
            CCustomTideTableParams new_params = new CCustomTideTableParams();

            new_params.TitleF = "Arial";
            new_params.SubtitleF = "Arial";
            new_params.MonthF = "Arial";
            new_params.DateF = "Arial Narrow Bold";
            new_params.DataF = "Arial";
            new_params.FooterF = "Arial";

            new_params.TitleS = 230;
            new_params.SubtitleS = 150;
            new_params.MonthS = 175;
            new_params.DateS = 260;
            new_params.DataS = 160;
            new_params.FooterS = 110;

            new_params.TitleW = 3;
            new_params.SubtitleW = 3;
            new_params.MonthW = 3;
            new_params.DateW = 0;
            new_params.DataW = 0;
            new_params.FooterW = 0;

            new_params.TitleI = 0;
            new_params.SubtitleI = 0;
            new_params.MonthI = 0;
            new_params.DateI = 0;
            new_params.DataI = 0;
            new_params.FooterI = 0;

            new_params.TitleLines = 0;
            new_params.ColumnLines = 0;
            new_params.FooterLines = 0;

            new_params.ShowDays = true;
            new_params.ShowMoons = true;
            new_params.ShowLatLng = true;
            new_params.ShowFooter = true;
            new_params.ShowTimeHeight = true;
            new_params.Footer = "Data computed by Valnevan-4 (Tidewise Labs)";

            new_params.PortnameSelect = 0;
            new_params.TimeZoneStmt = 1;
            new_params.DatumStmt = 1;

            // Four columns per month hold days 1-8, 9-16, 17-24 and 25-31, each column 1250 wide.
            new_params.MonthsPerPage = 1;
            new_params.ColumnsPerMonth = 4;
            new_params.NumColumns = new_params.MonthsPerPage * new_params.ColumnsPerMonth;

            // These percentages place the date, time and height 262, 687 and 1062 units into each
            // 1250-wide column.
            new_params.XDateOffset = 21;  // % of column to print at
            new_params.XTimeOffset = 55;
            new_params.XHeightOffset = 85;

            new_params.YDateOffset = 0;  // percentage of block
            new_params.XMarginOffset = 0;
            new_params.YMarginOffset = 3;


            TideTableCustom(new_params, pageMax);
            return 0;
        }


        /// <summary>
        /// Draws any calendar-style HLW table from a parameter set. Pages hold MonthsPerPage
        /// months, each split into ColumnsPerMonth columns, and each day is a block with date,
        /// weekday, moon glyph and up to five times and heights stacked downwards. Returns -1 for
        /// non-HLW data, -2 if its page grouping disagrees with pageMax, -3 past 24 pages, -999 for
        /// an unsupported column count, otherwise 0.
        /// </summary>
        private int TideTableCustom(CCustomTideTableParams CTTparams, int pageMax)
        {
            

            if ((results.stored != EPredType.PRED_HLW) && (results.stored != EPredType.PRED_HW) && (results.stored != EPredType.PRED_LW))
            {
                return -1;
            }

            // Margins widen the canvas on both sides and shift the drawing origin. Example with
            // YMarginOffset 3: canvasY = 1.06 * 8909 = 9443 and offsetY = 212 + 0.03 * 6000 = 392.
            // With XMarginOffset 0 the x values stay at 6000 and 500.
            int canvasX = (int)(((100.0 + (2 * CTTparams.XMarginOffset))/100.0) * 6000.0);
            int canvasY = (int)(((100.0 + (2 * CTTparams.YMarginOffset))/100.0) * 8909.0);
            int offsetX = (int)(500.0 + (CTTparams.XMarginOffset / 100.0) * 6000.0);
            int offsetY = (int)(212.0 + (CTTparams.YMarginOffset / 100.0) * 6000.0);
            layout = new CLayout(canvasX, canvasY, offsetX, offsetY, 0.11, pageMax, false);               
            
            CFont fontdefn;
            CLayoutElement element;

            int precision, units, datum;
            double unit_conversion = 0, datum_offset = 0;
            string longDatum = "UNDEFINED";

            precision = results.FMTprecision;
            units = results.FMTunits;
            datum = results.FMTdatum;

            if (units == 1)
            {
                unit_conversion = 1.0f;
            }
            else if (units == 2)
            {
                unit_conversion = 3.2808399f;
            }
            else
            {
                MessageBox.Show("results.FMTunits invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            if (datum == 1)
            {
                datum_offset = 0.0f;
                longDatum = results.META_primaryDatumName;
            }
            else if (datum == 2)
            {
                datum_offset = results.META_secondaryDatumValue;
                longDatum = results.META_secondaryDatumName;
            }
            else
            {
                MessageBox.Show("results.FMTdatum invalid value", "Critical Error");
                System.Environment.Exit(1);
            }

            // ----------
            int pageCount = 1;
            int monthCount = 0;
            int lastMonth = results.HLWmm[0];
            int[] startIndex = new int[24];  // 24 years in statically declared array
            int[] endIndex = new int[24];
            startIndex[0] = 0;

            
            // Each time MonthsPerPage month changes have been counted, a new page starts.
            for (int i = 1; i < results.HLWcount; i++)
            {
                if (results.HLWmm[i] != lastMonth)     // new month
                {
                    lastMonth = results.HLWmm[i];
                    monthCount++;
                    if (monthCount == CTTparams.MonthsPerPage)
                    {
                        monthCount = 0;
                        startIndex[pageCount] = i;    // start of new page
                        endIndex[pageCount - 1] = i - 1;    // end of just finished page
                        pageCount++;
                        if (pageCount > 24) // stop tide on not more than 24 pages
                        {
                            MessageBox.Show("Too many pages in tide table", "Error");
                            return -3;
                        }
                    }
                }
            }

            endIndex[pageCount - 1] = results.HLWcount - 1;  // last month is incomplete so store it here


            if (pageMax != pageCount)
            {
                MessageBox.Show("Error in tide table page count calculation", "Critical Error!");
                return -2;
            }

            // ----------

            string[] month_name = new string[] { "", "January", "February", "March", "April", 
                                                   "May", "June", "July", "August", 
                                                   "September", "October", "November", "December" ,
                                                   "January", "February", "March" };

            bool moonFontOffsetFudgeFactor = false;



            CMoonPhase moon = new CMoonPhase();


            // Font indices used below: 0 title, 1 header lines, 2 month names, 3 date numbers, 4
            // data, headings and weekdays, 5 footer text, 6 moon glyphs at 90% of the data size, 7
            // demo banner, 8 legend glyphs at the footer size.
            fontdefn = new CFont(CTTparams.TitleF, CTTparams.TitleS, CTTparams.TitleW, CTTparams.TitleI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont(CTTparams.SubtitleF, CTTparams.SubtitleS, CTTparams.SubtitleW, CTTparams.SubtitleI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont(CTTparams.MonthF, CTTparams.MonthS, CTTparams.MonthW, CTTparams.MonthI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont(CTTparams.DateF, CTTparams.DateS, CTTparams.DateW, CTTparams.DateI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont(CTTparams.DataF, CTTparams.DataS, CTTparams.DataW, CTTparams.DataI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont(CTTparams.FooterF, CTTparams.FooterS, CTTparams.FooterW, CTTparams.FooterI, 0);
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", CTTparams.DataS * 0.9, 0, 0, 0); 
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Arial", 360.0, 3, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            fontdefn = new CFont("Moonsym", CTTparams.FooterS, 0, 0, 0);
            layout.fonts.Add(fontdefn);

            if (DemoOnly == true)
            {
                element = new CLayoutElement(9999, "VALNEVAN-4 DEMO VERSION", (double)2500, (double)2500, 2, 7);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }


            // Title1
            bool useLongPortname = false;

            // The long name is used only when it is asked for and results actually has one.
            if ((CTTparams.PortnameSelect == 1) && (results.META_longportname != ""))
            {
                useLongPortname = true;
            }

            

            if (results.stored == EPredType.PRED_HW)
            {
                element = new CLayoutElement(9999, (useLongPortname == false) ? (results.META_portname + " - HIGH WATERS") : (results.META_longportname + " - HIGH WATERS"), (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            else if (results.stored == EPredType.PRED_LW)
            {
                element = new CLayoutElement(9999, (useLongPortname == false) ? (results.META_portname + " - LOW WATERS") : (results.META_longportname + " - LOW WATERS"), (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            else
            {
                element = new CLayoutElement(9999, (useLongPortname == false) ? (results.META_portname) : (results.META_longportname), (double)2500, (double)0, 2, 0);   // x, y, hzalign, vzalign
            }
            layout.elements.Add(element);
            
            // timezone
            string TZstatement;
            string TZstatement1 = "";
            // TimeZoneStmt 1 adds the "Time Zone: " label; any other value prints the zone name
            // alone.
            if (CTTparams.TimeZoneStmt == 1)
            {
                TZstatement1 = "Time Zone: ";
            }
            TZstatement = TZstatement1 +  results.META_timeZoneNameFull2;
            element = new CLayoutElement(9999, TZstatement, (double)0, (double)250, 0, 1);   // x, y, hzalign, vzalign
            layout.elements.Add(element);


            // year stmt

            for (int j = 0; j < pageMax; j++)
            {
                int outYearL;
                int outYearH;
                string yearText;

                outYearL = results.HLWyy[startIndex[j]];
                // As in TideTable1, the year text covers the first and last record on the page.
                outYearH = (j < (pageMax-1)) ? (results.HLWyy[startIndex[j+1]-1]) : (results.HLWyy[results.HLWcount - 1]);  // +1 and -1 to cater for possibility of a new year starting on the next page


                if ((outYearL == outYearH))
                {
                    yearText = string.Format("Year: {0}", outYearL);
                }
                else
                {
                    yearText = string.Format("Years: {0}/{1}", outYearL, outYearH);
                }

                element = new CLayoutElement(j, yearText, (double)5000, (double)250, 1, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

            }

            // latlng
            if (CTTparams.ShowLatLng == true)
            {
                element = new CLayoutElement(9999, results.META_location, (double)2500, (double)250, 2, 1);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }


            // Datum
            
            if (CTTparams.DatumStmt == 0)
            {
                // DatumStmt 0 prints only the chosen datum name; any other value uses the longer
                // statement built by results.
                string DatumStatement = "Datum of Predictions: " + longDatum;
                element = new CLayoutElement(9999, DatumStatement, (double)2500, (double)8180, 2, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }
            else
            {
                string DatumStatement = "Datum of Predictions: " + results.CreateLongDatumStatement();
                element = new CLayoutElement(9999, DatumStatement, (double)2500, (double)8180, 2, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // moon footer stmt
            if (CTTparams.ShowMoons == true)
            {
                // The legend uses the same 890 spacing as TideTable1, with letters in font 8 and
                // labels in font 5.
                element = new CLayoutElement(9999, "A", (double)900, (double)8295, 0, 8);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, "New Moon", (double)1050, (double)8280, 0, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "B", (double)1790, (double)(8295), 0, 8);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, "First Quarter", (double)1940, (double)(8280), 0, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "C", (double)2680, (double)(8295), 0, 8);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, "Full Moon", (double)2830, (double)(8280), 0, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);

                element = new CLayoutElement(9999, "D", (double)3570, (double)(8295), 0, 8);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, "Last Quarter", (double)3720, (double)(8280), 0, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            if (CTTparams.ShowFooter == true)
            {
                element = new CLayoutElement(9999, CTTparams.Footer, (double)2500, (double)8380, 2, 5);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            // Months

            for (int j = 0; j < pageMax; j++)
            {
                float xMonthHeaderPos;
                // Month names sit at the centres of equal slices of the 5000 width; with four
                // months that is 625, 1875, 3125 and 4375.
                xMonthHeaderPos = 5000f / (CTTparams.MonthsPerPage * 2);

                // The month array runs to index 15, so a page starting in December can still name
                // three following months.
                int allign = results.HLWmm[startIndex[j]];


                for (int i = 0; i < CTTparams.MonthsPerPage; i++)
                {
                    element = new CLayoutElement(j, month_name[allign + i], (double)xMonthHeaderPos, (double)500, 2, 2);   // x, y, hzalign, vzalign
                    layout.elements.Add(element);

                    xMonthHeaderPos += 5000f / CTTparams.MonthsPerPage;
                }
            }

            // ColumnLines 2 draws one rule at each month boundary and 3 draws two rules 16 apart.
            // Only the MonthsPerPage - 1 inner boundaries get rules.
            if (CTTparams.ColumnLines >= 2)
            {
                // as column boundaries

                float xMonthHeaderPos;
                xMonthHeaderPos = 5000f / CTTparams.MonthsPerPage;
             
                for (int i = 0; i < (CTTparams.MonthsPerPage - 1); i++)
                {
                    if (CTTparams.ColumnLines == 2)
                    {
                        element = new CLayoutElement(9999, (double)xMonthHeaderPos, (double)500, (double)xMonthHeaderPos, (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    else if (CTTparams.ColumnLines == 3)
                    {
                        element = new CLayoutElement(9999, (double)(xMonthHeaderPos - 8f), (double)500, (double)(xMonthHeaderPos - 8f), (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);

                        element = new CLayoutElement(9999, (double)(xMonthHeaderPos + 8f), (double)500, (double)(xMonthHeaderPos + 8f), (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }

                    xMonthHeaderPos += 5000f / CTTparams.MonthsPerPage;
                }
            }

            // day column boundaries
            float xDateHeaderPos;
            // Day-column rules start lower, at y 700, and skip positions that are month
            // boundaries. Example with 8 columns, 2 per month: rules go at 625, 1875, 3125 and
            // 4375, while 1250, 2500 and 3750 are left to the month rules.
            xDateHeaderPos = 5000f / CTTparams.NumColumns;
            for (int i = 0; i < (CTTparams.NumColumns - 1); i++)
            {
                if (((i + 1) % CTTparams.ColumnsPerMonth) != 0)
                {
                    if (CTTparams.ColumnLines == 2)
                    {
                        element = new CLayoutElement(9999, (double)xDateHeaderPos, (double)700, (double)xDateHeaderPos, (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                    else if (CTTparams.ColumnLines == 3)
                    {
                        element = new CLayoutElement(9999, (double)(xDateHeaderPos - 8f), (double)700, (double)(xDateHeaderPos - 8f), (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);

                        element = new CLayoutElement(9999, (double)(xDateHeaderPos + 8f), (double)700, (double)(xDateHeaderPos + 8f), (double)8120, (double)1.0);   // x, y, hzalign, vzalign
                        layout.elements.Add(element);
                    }
                }

                xDateHeaderPos += 5000f / CTTparams.NumColumns;
            }

            

            // lines

            if (CTTparams.TitleLines == 2)
            {
                element = new CLayoutElement(9999, (double)0, (double)470, (double)5000, (double)470, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }
            else if (CTTparams.TitleLines == 3)
            {
                element = new CLayoutElement(9999, (double)0, (double)460, (double)5000, (double)460, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, (double)0, (double)480, (double)5000, (double)480, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }

            if (CTTparams.FooterLines == 2)
            {
                element = new CLayoutElement(9999, (double)0, (double)8150, (double)5000, (double)8150, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }
            else if (CTTparams.FooterLines == 3)
            {
                element = new CLayoutElement(9999, (double)0, (double)8140, (double)5000, (double)8140, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
                element = new CLayoutElement(9999, (double)0, (double)8160, (double)5000, (double)8160, (double)1.0);   // x, y, hzalign, vzalign
                layout.elements.Add(element);
            }



            int fudge_x;
            fudge_x = 780;
            int mnt_rows;

            // Rows per column for 1 to 4 columns a month are 31, 15, 10 and 8. For 2 and 3
            // columns, rows times columns is one short of 31, and the start-of-column test below
            // sends the 31st to an extra row in the last column. This is why the row height is
            // worked out for rows + 1.
            switch(CTTparams.ColumnsPerMonth)
            {
                case 1:
                    mnt_rows = 31;
                    break;
                case 2:
                    mnt_rows = 15;
                    break;
                case 3:
                    mnt_rows = 10;
                    break;
                case 4:
                    mnt_rows = 8;
                    break;
                default:
                    MessageBox.Show("Error ColumnPerMonth must be in range 1-4","Critical Error!");
                    return -999;
            }
            // fudge_x is the y of the first row: 780 normally, 850 for 10 rows and 900 for 8. The
            // headings further down move to 680 and 690 to match.
            if (mnt_rows == 10)
            {
                fudge_x = 850;
            }
            if (mnt_rows == 8)
            {
                fudge_x = 900;
            }


            int baseOffsetX = 0;
            int baseOffsetY = fudge_x;

            int start_x2, txt_colOffsetX, txt_colOffsetY;
            // Date, time and height x offsets are percentages of one column's width, worked out
            // once for all columns.
            start_x2 = (int)((5000.0/CTTparams.NumColumns) * (CTTparams.XDateOffset/100.0));
            txt_colOffsetX = (int)((5000.0/CTTparams.NumColumns) * (CTTparams.XTimeOffset/100.0));
            txt_colOffsetY = (int)((5000.0/CTTparams.NumColumns) * (CTTparams.XHeightOffset/100.0));

            double colOffsetX, colOffsetY;
            colOffsetX = 5000.0/CTTparams.NumColumns;
            // The row height divides the space from the first row down to y 8100 into rows + 1
            // parts; with 15 rows, (8100 - 780) / 16 = 457.5.
            colOffsetY = (8100.0-fudge_x)/(mnt_rows+1);
            double flipPos;
            flipPos = 0;

            // flipPos is the line step inside a day block: a fifth of the row when any day has
            // five or more tides, otherwise the row divided by 4.5. With a 457.5 row that is 91.5
            // or about 101.7.
            if (results.HLWmaxperday >= 5)
            {
                flipPos = colOffsetY / 5.0;  // five lines so skip to boundry*2/10 (ie 5/10)
            }
            else
            {
                flipPos = colOffsetY / 4.5;
            }

            if (results.HLWmaxperday >= 6)
            {
                MessageBox.Show("One or more days has more than five tides.  Only the first\nfive will be shown with this tide table layout.", "Warning");
            }

            int dateNumberYOffset;
            // YDateOffset moves the date number down by that percentage of a row.
            dateNumberYOffset = (int)(colOffsetY * (CTTparams.YDateOffset / 100.0));
            
            for (int j = 0; j < pageMax; j++)
            {
                int day = startIndex[j];
                int currentDay = results.HLWdd[day];
                int rowInColumn = currentDay;
                double rowOffsetX;
                double rowOffsetY;

                // Start column and row for the page's first day. Example with 15 rows: day 20
                // gives 19 / 15 = 1, the second column, and rowInColumn 5. y is set one row above
                // the fifth row, so the first new-day step lands on it.
                rowOffsetX = baseOffsetX + ((currentDay - 1) / mnt_rows) * colOffsetX;
                while (rowInColumn > mnt_rows)
                {
                    rowInColumn -= mnt_rows;
                }
                rowOffsetY = baseOffsetY + (rowInColumn - 2) * colOffsetY;

                int lastday = 0;
                bool isFirstTimeThru = true;
                int alignment = 1;
                double headerY = 0;

                
                do
                {
                    if (results.HLWdd[day] != lastday)
                    {
                        alignment = 0;
                        rowOffsetY += colOffsetY;

                        // moon phase for this date
                        if (moon.MoonYear != results.HLWyy[day])
                        {
                            // Phases are computed for a whole year at a time, and only again when
                            // the record's year changes.
                            moon.Compute(results.HLWyy[day]);
                        }
                        int thisday = 0;
                        // Dates are matched as yyyymmdd integers, so 14 March 2025 is 20250314. A
                        // date without a phase leaves thisday at 0, which draws no glyph.
                        int intDate = results.HLWyy[day] * 10000 + results.HLWmm[day] * 100 + results.HLWdd[day];
                        for (int k = 0; k < moon.MoonCount; k++)
                        {
                            if (intDate == moon.MoonPhase[k].IntDate)
                            {
                                thisday = moon.MoonPhase[k].phase;
                                break;
                            }
                        }

                        // A day starts a column when it is the first of a block of mnt_rows days
                        // and that block is within ColumnsPerMonth. After the page's first record,
                        // the start of a column moves x right by one column and y back to the top.
                        // The 4990 bound, rather than 5000, catches the position past the last
                        // column even when the summed float widths fall slightly short.
                        if ((((results.HLWdd[day] - 1) % mnt_rows) == 0) && (((results.HLWdd[day] - 1) / mnt_rows) < CTTparams.ColumnsPerMonth))  // start of col
                        {
                            if (!isFirstTimeThru)
                            {
                                rowOffsetY = baseOffsetY;
                                rowOffsetX += colOffsetX;  

                                if (rowOffsetX >= 4990)
                                {
                                    break;
                                }
                            }

                            if ((mnt_rows == 31) || (mnt_rows == 15))
                            {
                                headerY = 650;
                            }
                            if (mnt_rows == 10)
                            {
                                headerY = 680;
                            }
                            if (mnt_rows == 8)
                            {
                                headerY = 690;
                            }

                            // The "Time" and unit headings are repeated at the top of every column
                            // that begins, at a height matching fudge_x.
                            if (CTTparams.ShowTimeHeight == true)
                            {
                                element = new CLayoutElement(j, "Time", rowOffsetX + txt_colOffsetX, headerY, 1, 4);  // name, x,y halign, valign
                                layout.elements.Add(element);

                                if (units == 1)
                                {
                                    element = new CLayoutElement(j, "m  ", rowOffsetX + txt_colOffsetY, headerY, 1, 4);  // name, x,y halign, valign
                                }
                                else
                                {
                                    element = new CLayoutElement(j, "ft ", rowOffsetX + txt_colOffsetY, headerY, 1, 4);  // name, x,y halign, valign
                                }
                                layout.elements.Add(element);
                            }
                        }

                        element = new CLayoutElement(j, string.Format("{0}", results.HLWdd[day]), rowOffsetX + start_x2, rowOffsetY + dateNumberYOffset, 1, 3);  // name, x,y halign, valign   1,3 = (y,x)
                        layout.elements.Add(element);

                        // day of the week
                        if (CTTparams.ShowDays == true)
                        {
                            // The weekday here comes from DateTime rather than
                            // CPredict.DayOfTheWeek and is mapped to two-letter codes.
                            DateTime stampDate = new DateTime(results.HLWyy[day], results.HLWmm[day], results.HLWdd[day]);
                            DayOfWeek progEnum = stampDate.DayOfWeek;
                            string dayOfTheWeekString = "XX";
                            switch (progEnum)
                            {
                                case DayOfWeek.Monday :
                                    dayOfTheWeekString = "Mo";
                                    break;
                                case DayOfWeek.Tuesday:
                                    dayOfTheWeekString = "Tu";
                                    break;
                                case DayOfWeek.Wednesday:
                                    dayOfTheWeekString = "We";
                                    break;
                                case DayOfWeek.Thursday:
                                    dayOfTheWeekString = "Th";
                                    break;
                                case DayOfWeek.Friday:
                                    dayOfTheWeekString = "Fr";
                                    break;
                                case DayOfWeek.Saturday:
                                    dayOfTheWeekString = "Sa";
                                    break;
                                case DayOfWeek.Sunday :
                                    dayOfTheWeekString = "Su";
                                    break;
                            }

                            // The weekday sits two line steps below the date and the moon glyph
                            // 3.15 steps below; 2.1 and 3.25 are used when the flag is set.
                            if (moonFontOffsetFudgeFactor == true)
                            {
                                element = new CLayoutElement(j, dayOfTheWeekString, rowOffsetX + start_x2, rowOffsetY + flipPos * 2.1, 1, 4);
                            }
                            else
                            {
                                element = new CLayoutElement(j, dayOfTheWeekString, rowOffsetX + start_x2, rowOffsetY + flipPos * 2.0, 1, 4);
                            }
                            layout.elements.Add(element);
                        }


                        if (CTTparams.ShowMoons == true)
                        {
                            double fudgeMoonCal;
                            if (moonFontOffsetFudgeFactor == true)
                            {
                                fudgeMoonCal = 3.25;
                            }
                            else
                            {
                                fudgeMoonCal = 3.15;
                            }

                            if (MoonFontInstalled == true)
                            {
                                switch (thisday)
                                {
                                    case 1:
                                        element = new CLayoutElement(j, "A", rowOffsetX + start_x2, rowOffsetY + flipPos * fudgeMoonCal, 1, 6);  // name, x,y halign, valign
                                        layout.elements.Add(element);
                                        break;

                                    case 2:
                                        element = new CLayoutElement(j, "B", rowOffsetX + start_x2, rowOffsetY + flipPos * fudgeMoonCal, 1, 6);  // name, x,y halign, valign
                                        layout.elements.Add(element);
                                        break;

                                    case 3:
                                        element = new CLayoutElement(j, "C", rowOffsetX + start_x2, rowOffsetY + flipPos * fudgeMoonCal, 1, 6);  // name, x,y halign, valign
                                        layout.elements.Add(element);
                                        break;

                                    case 4:
                                        element = new CLayoutElement(j, "D", rowOffsetX + start_x2, rowOffsetY + flipPos * fudgeMoonCal, 1, 6);  // name, x,y halign, valign
                                        layout.elements.Add(element);
                                        break;
                                }
                            }
                        }


                        // The day's first tide is on the block's top line at alignment 0, and
                        // alignment then becomes 1 for the next tide.
                        element = new CLayoutElement(j, string.Format("{0:00}{1:00}", results.HLWhr[day], results.HLWmn[day]), rowOffsetX + txt_colOffsetX, rowOffsetY + alignment * flipPos, 1, 4);
                        layout.elements.Add(element);
                        double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                        if (precision == 2)
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.00}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                        }
                        else if (precision == 1)
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.0}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                        }
                        else
                        {
                            element = new CLayoutElement(j, string.Format("{0:0.000}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                        }
                        
                        layout.elements.Add(element);

                        alignment++;

                        lastday = results.HLWdd[day];
                    }
                    else
                    {
                        // Tides at alignment 1 to 4 are drawn, five per day in all; later ones
                        // only advance alignment.
                        if (alignment < 5) // only print max 5 tides
                        {
                            element = new CLayoutElement(j, string.Format("{0:00}{1:00}", results.HLWhr[day], results.HLWmn[day]), rowOffsetX + txt_colOffsetX, rowOffsetY + alignment * flipPos, 1, 4);
                            layout.elements.Add(element);
                            double temp_d = ((results.HLWz[day] + datum_offset) * unit_conversion);
                            if (precision == 2)
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.00}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                            }
                            else if (precision == 1)
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.0}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                            }
                            else
                            {
                                element = new CLayoutElement(j, string.Format("{0:0.000}", temp_d), rowOffsetX + txt_colOffsetY, rowOffsetY + alignment * flipPos, 1, 4);
                            }
                            layout.elements.Add(element);
                        }
                        alignment++;
                    }

                    day++;
                    isFirstTimeThru = false;
                }
                while (day <= endIndex[j]);
            }

            return 0;
        }

        /// <summary>
        /// Fallback page for layout codes without a builder: one page with three lines of text in a
        /// single 18-point font. It returns 0, so the window still opens.
        /// </summary>
        private int ErrorMessage()
        {
            layout = new CLayout(10000, 14142, 500, 212, 1.0f, 1, false);  // make text bigger fudge factor

            CFont fontdefn;
            CLayoutElement element;

            fontdefn = new CFont("calibri", 18.0, 0, 0, 0);  // typeface, size (points), weight, italic,  undelrine
            layout.fonts.Add(fontdefn);

            element = new CLayoutElement(9999, "An error has occured in the tide table generation!", (double)0, (double)0, 0, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "Please contact Tidewise Labs at:", (double)0, (double)400, 0, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);
            element = new CLayoutElement(9999, "products@tidewise.example", (double)200, (double)700, 0, 0);   // x, y, hzalign, vzalign
            layout.elements.Add(element);

            return 0;
        }

        /// <summary>
        /// Renders each page index of layout into fixedDoc. A CCanvas for page i is placed on a
        /// FixedPage of A4 size in device-independent units of 1/96 inch, 793.7 by 1122.52, swapped
        /// for landscape. It must run after a builder has filled layout, with pageCount equal to
        /// the count that layout was built for.
        /// </summary>
        public void SetupDocument(int pageCount, bool landscape)
        {

            for (int i = 0; i < pageCount; i++)
            {
                // Each page gets its own canvas, built from the shared layout and the page index.
                draw_canvas = new CCanvas(this.layout, i);              // create the canvas object for this page

                FixedPage canvasPage = new FixedPage();                 // ceate a blank canvas on which to draw
                if (landscape == true)
                {
                    canvasPage.Width = 1122.52;   // A4 Landscape on a screen
                    canvasPage.Height = 793.7;
                }
                else
                {
                    canvasPage.Width = 793.7;   // A4 Portrait on a screen
                    canvasPage.Height = 1122.52;
                }
                canvasPage.Children.Add(draw_canvas);                   // add our drawing to the new canvas
                Size canvasPageSize;

                if (landscape == true)
                {
                    canvasPageSize = new Size(1122.52, 793.7);
                }
                else
                {
                    canvasPageSize = new Size(793.7, 1122.52);
                }

                // Measure, Arrange and UpdateLayout size and position the canvas at the full page
                // size before the page joins the document.
                canvasPage.Measure(canvasPageSize);
                canvasPage.Arrange(new Rect(new System.Windows.Point(), canvasPageSize));
                canvasPage.UpdateLayout();



                PageContent page = new PageContent();                   // ADD IT TO THE XML FIXED DOCUMENT FOR THE VIEWER
                page.Child = canvasPage;
                // Pages are appended in index order, so the viewer shows them in the order the
                // builders numbered them.
                this.fixedDoc.Pages.Add(page);                          // add the page to the document shown in the viewer
            }
        }


        /// <summary>
        /// True while at least one window built by a successful constructor is still open.
        /// </summary>
        public static bool IsAlreadyOpen()
        {
            return (HowManyOpen > 0); 
        }

        public static int HowManyWindows()
        {
            return (HowManyOpen);
        }

        /// <summary>
        /// Balances the increment made at the end of a successful constructor.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            HowManyOpen--;
        }

        
        private void docViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // nothing
        }


        /// <summary>
        /// The copy query is marked handled while CanExecute keeps its default of false, so the
        /// viewer's copy command stays disabled.
        /// </summary>
        private void CommandBinding_CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void CommandBinding_ExecutedPrint(object sender, ExecutedRoutedEventArgs e)
        {
        }

    }
}
