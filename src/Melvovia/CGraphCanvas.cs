/*
 * Draws stored tide predictions on a WPF canvas: a filled tidal curve for interval predictions, or
 * dots for high and low waters, with removed points, highlighted entries, a crosshair, date and
 * hour ticks, height gridlines and a legend. OnRender derives a logical window (hours along x,
 * height in metres or feet along y) and a device plot rectangle from RenderSize and stores both in
 * fields. MapPoint and MapPointD2L convert between the two using those fields, so their results
 * only mean something after a render has run. Callers set the index range, highlight indices,
 * crosshair and view flags before the canvas renders. CLayout, CLayoutElement and CFont are plain
 * data holders describing pages of text and lines scaled against fixed A4 logical sizes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Globalization;

namespace Melvovia
{
    /// <summary>
    /// Everything is drawn in OnRender from the public fields below, so a change to them shows once
    /// WPF renders the canvas again.
    /// </summary>
    public class CGraphCanvas : Canvas
    {
        /// <summary>
        /// Dereferenced on every render without a null check, so it must be set to a populated
        /// result set before the canvas is shown.
        /// </summary>
        public CResults results;
        /// <summary>
        /// Used for date, hour and height labels, and also as the vertical offset for the date
        /// labels and for centring height labels on their gridlines.
        /// </summary>
        public double AxisFontSize = 13;
        
        /// <summary>
        /// Canvas extents in device pixels, reset on every render from RenderSize; xmin and ymin
        /// are always 0.
        /// </summary>
        private double xmin, ymin, xmax, ymax;
        private double midx, midy;
        /// <summary>
        /// Logical window shared by MapPoint and MapPointD2L: x in hours (from the start of the
        /// predictions for a curve, or counted by day from the first listed day for high/low
        /// waters), y in displayed height units.
        /// </summary>
        private double logixmin, logiymin, logixmax, logiymax;
        /// <summary>
        /// Device plot rectangle, set from the OFFSET fractions on each render.
        /// </summary>
        private double devxmin, devymin, devxmax, devymax;

        /// <summary>
        /// Fractions of the canvas that bound the plot: for an 800x600 canvas the plot spans x 40
        /// to 776 and y 30 to 558, leaving room for the legend above and labels below and to the
        /// left.
        /// </summary>
        public const double OFFSET_LEFT = 0.05;
        public const double OFFSET_TOP = 0.05;
        public const double OFFSET_RIGHT = 0.97;
        public const double OFFSET_BOTTOM = 0.93;
        /// <summary>
        /// Crosshair position in logical units; it is drawn only when xcross is at least 0 and
        /// strictly inside logixmin..logixmax, so the -999.9 set in the constructor keeps it
        /// hidden.
        /// </summary>
        public double xcross;
        public double ycross;
        public bool ShowDataValue;
        public bool ShowRemoved;
        public bool SimpleView;
        /// <summary>
        /// Inclusive index range into the interval or high/low arrays that is plotted; -1 makes
        /// OnRender pick a default. The constructor leaves both at 0, so a caller must set -1 to
        /// get the defaults.
        /// </summary>
        public int IdxStart;
        public int IdxEnd;
        /// <summary>
        /// Set to the full list bounds only when OnRender picks a default IdxEnd; not read in this
        /// class.
        /// </summary>
        public int IdxMinimum;
        public int IdxMaximum;
        /// <summary>
        /// Index range into the allHLW arrays covering the displayed days, filled by Dates2Indices;
        /// left at -1 when there is no all-list.
        /// </summary>
        public int IdxStartAll;
        public int IdxEndAll;
        /// <summary>
        /// Index into the HLW arrays of an entry drawn with a green ring; -1 means none.
        /// </summary>
        public int IdxSelected;
        /// <summary>
        /// Indices into the allHLW arrays of entries drawn with yellow rings; -1 means none.
        /// </summary>
        public int IdxSwapL;
        public int IdxSwapR;
        public CGraphCanvas(CResults res)
        {
            results = res;
            xcross = -999.9;
            ycross = -999.9;
            IdxSelected = -1;
            IdxSwapL = -1;
            IdxSwapR = -1;
            ShowRemoved = true;
            ShowDataValue = true;
            SimpleView = false;
            // A transparent brush rather than a null background lets the canvas receive mouse hit
            // tests over its whole area.
            this.Background = Brushes.Transparent;
        }

        // start date/time of the stored predictions
        public void GetT0 (out int yy, out int mm, out int dd, out int hr, out int mn)
        {
            // Interval predictions carry their own start date and time.
            if ( results.stored == EPredType.PRED_INT)
            {
                dd = results.IVLdd; mm = results.IVLmm; yy = results.IVLyy; hr = results.IVLhr; mn = results.IVLmn;
                return;
            }

            // High/low lists are anchored to midnight of the first entry's day, so HLWdd, HLWmm
            // and HLWyy must hold at least one entry.
            if (results.stored == EPredType.PRED_HLW || results.stored == EPredType.PRED_HW || results.stored == EPredType.PRED_LW)
            {
                // first day is midnight on the first day of the list. Just for the convenience of plotting.
                dd = results.HLWdd[0]; mm = results.HLWmm[0]; yy = results.HLWyy[0];
                hr = 0; mn = 0;
                return;
            }

            // Any other stored type yields all zeros.
            dd = mm = yy = hr = mn = 0;
        }

        /// <summary>
        /// Scans every stored height of the active list, converted with the selected datum and
        /// units, and returns the extremes; the ±9.9999999E06 seeds remain when the list is empty.
        /// </summary>
        private void FindMaxMin(CResults results, out double mindata, out double maxdata)
        {
            double temp;

            mindata = 9.9999999E06;
            maxdata = -9.9999999E06;

            double unitmult;
            // 3.2808399 is feet per metre; the datum is added before scaling, so datum values are
            // in metres. Example: z 2.0, datum 0.5, feet gives 2.5 * 3.2808399 ≈ 8.20.
            if (results.FMTunits == 1)
                unitmult = 1;        //Metres
            else if (results.FMTunits == 2)
                unitmult = 3.2808399;   //Feet
            else
            {
                // An unknown units code shows a message box and scales every height to 0.
                MessageBox.Show("Should not happen. Graphing Issue 001");
                unitmult = 0;
            }

            double datum;
            if (results.FMTdatum == 1)     //Chart
                datum = 0;
            else if (results.FMTdatum == 2)   //National datum
                datum = results.META_secondaryDatumValue;
            else
            {
                MessageBox.Show("Should not happen. Graphing Issue 002");
                datum = 0;
            }

            // The whole list is scanned, not just IdxStart..IdxEnd, so the height axis stays fixed
            // while the visible window moves.
            if ( results.stored == EPredType.PRED_INT )
            {
                for (int i = 0; i < results.IVLcount; i++)
                {
                    temp = (results.IVLz[i] + datum) * unitmult;
                    if (temp > maxdata)
                            maxdata = temp;

                    if ( temp < mindata)
                        mindata = temp;
                }
            }

            if (results.stored == EPredType.PRED_HLW || results.stored == EPredType.PRED_HW || results.stored == EPredType.PRED_LW)
            {
                // The all-list also holds removed points, so using it keeps removed points inside
                // the height range when they are drawn.
                if (results.allHLWcount > 0)
                {
                    for (int i = 0; i < results.allHLWcount; i++)
                    {
                        temp = (results.allHLWz[i] + datum) * unitmult;
                        if (temp > maxdata)
                            maxdata = temp;

                        if (temp < mindata)
                            mindata = temp;
                    }
                }
                else 
                { 
                    for (int i = 0; i < results.HLWcount; i++)
                    {
                        temp = (results.HLWz[i] + datum) * unitmult;
                        if (temp > maxdata)
                            maxdata = temp;

                        if (temp < mindata)
                            mindata = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Widens the range to whole units; a separate branch is needed for negatives because an
        /// int cast truncates toward zero. Example: max 3.4 becomes 4, min -0.3 becomes -1, and an
        /// exact max of 3.0 still moves up to 4.
        /// </summary>
        private void RoundOutwards(ref double mindata, ref double maxdata)
        {
            maxdata = (maxdata >= 0) ? (int)maxdata + 1 : (int)maxdata;
            mindata = (mindata >= 0) ? (int)mindata : (int)mindata - 1;
        }


        // convert logical data into device units
         public void MapPoint(double xin, double yin, out double xout, out double yout, bool flip_y)
         {
             double fracx, fracy;

             // Linear interpolation between the logical window and the device rectangle. Example:
             // logiy 0..4, yin 1 gives 0.25, flipped to 0.75, then with devy 30..558 the result is
             // 30 + 528*0.75 = 426. An empty logical range, such as logixmin equal to logixmax,
             // makes the division yield infinity or NaN.
             fracx = (xin - logixmin) / (logixmax - logixmin);
             fracy = (yin - logiymin) / (logiymax - logiymin);
             // Screen y grows downward, so heights are flipped to put larger values higher up.
             if (flip_y)
                fracy = 1 - fracy;
                
             xout = devxmin + (devxmax - devxmin) * fracx;
             yout = devymin + (devymax - devymin) * fracy;
         }

          // convert device units into logical data
         public void MapPointD2L(double xin, double yin, out double xout, out double yout, out double xfraction, out double yfraction, bool flip_y)
         {
             double fracx, fracy;

             // Exact inverse of MapPoint; the fractions are returned as well, and values outside
             // 0..1 mean the device point lies outside the plot rectangle.
             fracx = (xin - devxmin) / (devxmax - devxmin);
             fracy = (yin - devymin) / (devymax - devymin);
             if (flip_y)
                 fracy = 1 - fracy;

             xout = logixmin + (logixmax - logixmin) * fracx;
             yout = logiymin + (logiymax - logiymin) * fracy;

             xfraction = fracx;
             yfraction = fracy;
         }


        /// <summary>
        /// Order matters: the logical window must be set before any MapPoint call, and later
        /// drawing covers earlier drawing, so data goes over the plot background and ticks, the
        /// crosshair and highlights go over the data.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
             int ddT0, mmT0, yyT0;
             int hrT0 = 0, mnT0 = 0;
             int mode, nummins;
             double xcoord, ycoord, zz, hrmin;
             string str, str1, str2, strTZ;

             base.OnRender(dc);

             // we need dates to plot preds
             if (results.stored == EPredType.PRED_HLW || results.stored == EPredType.PRED_HW || results.stored == EPredType.PRED_LW)
             {
                 // first day is midnight on the first day of the list. Just for the convenience of plotting.
                 ddT0 = results.HLWdd[0]; mmT0 = results.HLWmm[0]; yyT0 = results.HLWyy[0];
             }
             else
             {
                 // Only the date of the interval start is used; hrT0 and mnT0 stay 0 and feed the
                 // tick labelling below.
                 ddT0 = results.IVLdd; mmT0 = results.IVLmm; yyT0 = results.IVLyy;
             }
             // Callers pass -1 to request a default; here the default is the first entry.
             if (IdxStart == -1)
                IdxStart = 0;

             // default end: one week of curve, or the whole list of high/low waters
             if (IdxEnd == -1)
             {
                 if (results.stored == EPredType.PRED_INT)
                 {
                     // Points per week is 7 days times 1440 / IVLinterval. Example: a 10-minute
                     // interval gives 1008, so with 5000 points IdxEnd becomes 1008 (168 hours);
                     // with 600 points it becomes 599.
                     int oneWeek = (int)(7 * (1440.0 / results.IVLinterval));
                     IdxEnd = (results.IVLcount > oneWeek) ? oneWeek : results.IVLcount - 1;
                     IdxMinimum = 0;
                     IdxMaximum = results.IVLcount - 1;
                 }
                 else
                 {
                     // For high/low lists the default shows every entry.
                     IdxEnd = results.HLWcount - 1;
                     IdxMinimum = 0;
                     IdxMaximum = results.HLWcount - 1;
                 }
             }

             // value text for representing the data
             double unitmult;       //Metres or feet
             // Same units and datum rules as FindMaxMin, repeated here to build the legend text
             // alongside the multiplier.
             if (results.FMTunits == 1)
             {
                 unitmult = 1;
                 str1 = "Units: Metres";
             }
             else if (results.FMTunits == 2)
             {
                 unitmult = 3.2808399;
                 str1 = "Units: Feet";
             }
             else
             {
                 MessageBox.Show("Should not happen. Graphing Issue 001");
                 unitmult = 0;
                 str1 = "Units: Unknown";
             }

             double datum;
             if (results.FMTdatum == 1)    //Chart
             {
                 datum = 0;
                 str2 = "Datum: " + results.META_primaryDatumName;
             }
             else if (results.FMTdatum == 2)  //National datum
             {
                 datum = results.META_secondaryDatumValue;
                 str2 = "Datum: " + results.META_secondaryDatumName;
             }
             else
             {
                 MessageBox.Show("Should not happen. Graphing Issue 002");
                 datum = 0;
                 str2 = "Datum: Unknown";
             }

             // Appended to the right-hand legend.
             strTZ = "TZ: " + results.META_timeZoneNameFull2;

             // calculations for axis
            double fmax = 99999999.9;
            double fmin = 99999999.9;

            // All geometry is recomputed from the current size on every render, so resizing
            // rescales the plot.
            Size sz = this.RenderSize;

            xmin = 0; ymin = 0;
            xmax = sz.Width; ymax = sz.Height;

            midx = xmax / 2.0; midy = ymax / 2.0;

            devxmin = xmax * OFFSET_LEFT;
            devymin = ymax * OFFSET_TOP;

            devxmax = xmax * OFFSET_RIGHT;
            devymax = ymax * OFFSET_BOTTOM;


            // draw bounding box around everything
             dc.DrawRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Black, 0), new Rect(new Point(xmin, ymin), new Point(xmax, ymax)));

             // SimpleView drops the coloured backgrounds and fills for a black-and-white look.
             if (SimpleView)
                dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), new Rect(new Point(devxmin, devymin), new Point(devxmax, devymax)));
             else
                dc.DrawRectangle(Brushes.Lavender, new Pen(Brushes.Black, 1), new Rect(new Point(devxmin, devymin), new Point(devxmax, devymax)));

             // paint for plot
             LinearGradientBrush gbr = new LinearGradientBrush();
             // Relative brush coordinates run top to bottom, so the area under the curve fades
             // from light blue at its top to dark blue at its bottom.
             gbr.StartPoint = new Point(0, 0);
             gbr.EndPoint = new Point(0, 1);
             gbr.GradientStops.Add(new GradientStop(Colors.LightBlue, 0.0));
             gbr.GradientStops.Add(new GradientStop(Colors.DarkBlue, 1.0));

            // Draw the legend text - this locates everything
             double plotinterval = (results.IVLinterval / 60.0);        // interval in hours. Only applicable if in Interval mode.

             // Fixed culture for all FormattedText on the canvas, independent of the machine
             // settings.
             CultureInfo cU = new CultureInfo("en-GB");

             FontStyle fontStyle = new FontStyle();
             FontWeight fontWeight = new FontWeight();
             FontStretch fontStretch = new FontStretch();

             fontStyle = FontStyles.Normal;
             fontWeight = FontWeights.Normal;
             fontStretch = FontStretches.Condensed;

             // One condensed narrow typeface is shared by the legend and all axis labels.
             Typeface tf = new Typeface(new FontFamily("Arial Narrow"), fontStyle, fontWeight, fontStretch);

             // Suffix for the title, chosen by the stored prediction type.
             str = " - High/Low Waters";
             if (results.stored == EPredType.PRED_HW)
                 str = " - High Waters";
             else if (results.stored == EPredType.PRED_LW)
                 str = " - Low Waters";
             else if (results.stored == EPredType.PRED_INT)
                 str = " - Tidal Curve";

             // Legend text is 3% of the canvas height, shrunk on narrow canvases. Example: 800x600
             // gives 18, ratio 1.333 < 1.4, so 18 * 1.333 / 1.4 ≈ 17.1.
             double LegendFontSize = ymax * 0.03;
             double xy_Ratio = xmax / ymax;
             if (xy_Ratio < 1.4 )
                 LegendFontSize = LegendFontSize * xy_Ratio / 1.4;

             // The title starts at the plot's left edge, 2 pixels from the top, inside the top
             // margin.
             FormattedText tLeftLegend = new FormattedText("Location: " + results.META_portname + str, cU, FlowDirection.LeftToRight, tf, LegendFontSize, Brushes.Black);
             tLeftLegend.TextAlignment = System.Windows.TextAlignment.Left;
             dc.DrawText(tLeftLegend, new Point(devxmin, 2));

             // Right alignment with no maximum width makes the text end at devxmax, so this legend
             // lines up with the plot's right edge.
             FormattedText tRightLegend = new FormattedText(str2 + " ; " + str1 + " ; " + strTZ, cU, FlowDirection.LeftToRight, tf, LegendFontSize, Brushes.Black);
             tRightLegend.TextAlignment = System.Windows.TextAlignment.Right;
             dc.DrawText(tRightLegend, new Point(devxmax, 2));

             // General stuff : 
             // work out the range of the data
             // decide on the big number ticks for time/height
             // work out positions of the times of prediction for HLW
             // 
            PathFigure myPathFigure = new PathFigure();

            // Date and time at the left edge of the window; they decide where the first day tick
            // goes and which date it shows.
            int pyy0, pmm0, pdd0, phr0, pmn0;

            pyy0 = 0; pmm0 = 0; pdd0 = 0; phr0 = 0; pmn0 = 0;
            // minuteslogixmin_start holds the logical x (in hours) of the left edge;
            // devyaxis_height_start holds the width of the shown time span in hours, which selects
            // the tick spacing.
            double minuteslogixmin_start=0;
            double devyaxis_height_start = 0;
            // Also used as the radius of every plotted dot, in pixels.
            double majortickheight = 3.5;

            //  ------------------------------ HLW Points - maybe with removed ones also.-----------------
            if (results.stored == EPredType.PRED_HLW || results.stored == EPredType.PRED_HW || results.stored == EPredType.PRED_LW )
            {
                  // Heights are rounded outward so the extreme points sit inside whole-unit axis
                  // limits.
                  FindMaxMin(results, out fmin, out fmax);
                  RoundOutwards(ref fmin, ref fmax);

                  // y axis in metres/feet
                  logiymin = fmin;
                  logiymax = fmax;

                  // The day count from the first listed day is used as hours. The window edges and
                  // every point both subtract 24 from it, so the window runs from midnight at the
                  // start of the IdxStart day to 24 hours after midnight of the IdxEnd day, and
                  // each point lands at its day's midnight plus its clock time.
                  nummins = CPredict.NumHoursInInterval(results.HLWdd[0], results.HLWmm[0], results.HLWyy[0], results.HLWdd[IdxStart], results.HLWmm[IdxStart], results.HLWyy[IdxStart]);
                  logixmin = nummins - 24;
                  nummins = CPredict.NumHoursInInterval(results.HLWdd[0], results.HLWmm[0], results.HLWyy[0], results.HLWdd[IdxEnd], results.HLWmm[IdxEnd], results.HLWyy[IdxEnd]);
                  logixmax = nummins;

                  // The left edge is a midnight, so phr0 and pmn0 are 0 and the tick code puts its
                  // first date tick exactly at the left edge.
                  pyy0 = results.HLWyy[IdxStart]; pmm0 = results.HLWmm[IdxStart]; pdd0 = results.HLWdd[IdxStart];
                  phr0 = 0; pmn0 = 0;
                  minuteslogixmin_start = logixmin;
                  devyaxis_height_start = logixmax - logixmin;        // time interval shown. devyaxis is misnamed here

                  // work out which indices to use on the "all" list of HW LW
                  IdxStartAll = -1;
                  IdxEndAll = -1;
                  if ( results.allHLWcount > 0 )
                  {
                      results.Dates2Indices(pdd0, pmm0, pyy0, results.HLWdd[IdxEnd], results.HLWmm[IdxEnd], results.HLWyy[IdxEnd], out IdxStartAll, out IdxEndAll);
                  }
                  
                // Plot the valid points
                   for (int idx = IdxStart; idx <= IdxEnd; idx++)
                   {
                       // Same day-plus-clock-time x as the window edges; an entry at 06:30 on the
                       // first shown day lands 6.5 hours right of logixmin.
                       nummins = CPredict.NumHoursInInterval(ddT0, mmT0, yyT0, results.HLWdd[idx], results.HLWmm[idx], results.HLWyy[idx]);
                       hrmin = nummins;
                       hrmin = hrmin + results.HLWhr[idx] + (results.HLWmn[idx] / 60.0) - 24;
                       
                     zz = (results.HLWz[idx] + datum) * unitmult;
                       
                       MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis

                       if (SimpleView)
                           dc.DrawEllipse(Brushes.Black, null, new Point(xcoord, ycoord), majortickheight, majortickheight);
                       else
                         dc.DrawEllipse(Brushes.AliceBlue, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), majortickheight, majortickheight);
                   }
                   
                   // Entries flagged in allHLWdel are drawn in red, over the valid dots, only for
                   // the days on screen.
                   if ( results.allHLWcount > 0 && ShowRemoved )
                   {
                       for (int idx = IdxStartAll; idx <= IdxEndAll; idx++)
                       {
                           if (results.allHLWdel[idx])
                           {
                               nummins = CPredict.NumHoursInInterval(ddT0, mmT0, yyT0, results.allHLWdd[idx], results.allHLWmm[idx], results.allHLWyy[idx]);
                               hrmin = nummins;
                               hrmin = hrmin + results.allHLWhr[idx] + (results.allHLWmn[idx] / 60.0) - 24;

                               zz = (results.allHLWz[idx] + datum) * unitmult;

                               MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis

                               if (SimpleView)
                                    dc.DrawEllipse(Brushes.Red, null, new Point(xcoord, ycoord), majortickheight, majortickheight);
                               else
                                  dc.DrawEllipse(Brushes.Red, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), majortickheight, majortickheight);
                           }
                       }
                   }


            }


            // ------------------------------ Interval Curve -----------------
            if (results.stored == EPredType.PRED_INT)
            {
                // A step of 1 plots every stored point.
                mode = 1;       // step through every point

                FindMaxMin(results, out fmin, out fmax);
                RoundOutwards(ref fmin, ref fmax);
                
                // y axis in metres/feet
                logiymin = fmin;
                logiymax = fmax;

                // x axis in hours from the start of the predictions
                logixmin = IdxStart * plotinterval;
                // The x axis is hours since the first prediction. Example: a 10-minute interval
                // with IdxStart 144 and IdxEnd 1152 gives 24 to 192 hours.
                logixmax = IdxEnd * plotinterval;

                // Starts from the prediction start date at 00:00 and then advances by the window's
                // offset in minutes. Example: logixmin 24 hours adds 1440 minutes, giving the next
                // day at 00:00.
                pyy0 = yyT0; pmm0 = mmT0; pdd0 = ddT0; phr0 = hrT0; pmn0 = mnT0;

                 minuteslogixmin_start = logixmin;
                 CPredict.IncrementDayCounters(ref pyy0, ref pmm0, ref pdd0, ref phr0, ref pmn0, (long)(minuteslogixmin_start * 60.0));
                 devyaxis_height_start = logixmax - logixmin;        // time interval shown. devyaxis is misnamed here

                // first point first
                hrmin = (IdxStart) * plotinterval;
                // The first point opens the figure; each later point adds a stroked line segment.
                zz = (results.IVLz[IdxStart] + datum) * unitmult;
                MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis
                myPathFigure.StartPoint = new Point(xcoord, ycoord);
                myPathFigure.IsClosed = false;

                // remaining points
                for (int idx = IdxStart + 1; idx <= IdxEnd; idx += mode)
                {
                    // hrmin advances by one interval per step, which keeps it matching idx *
                    // plotinterval while the step is 1.
                    hrmin = hrmin + plotinterval;
                    zz = (results.IVLz[idx] + datum) * unitmult;

                    MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis
                    myPathFigure.Segments.Add(new LineSegment(new Point(xcoord, ycoord), true));
                }

                // add rectangle bounding
                MapPoint(hrmin, fmin, out xcoord, out ycoord, true);
                // Two unstroked segments drop to fmin below the last point and run back below the
                // first point, so filling the open figure shades the area under the curve without
                // outlining its bottom and right edges.
                myPathFigure.Segments.Add(new LineSegment(new Point(xcoord, ycoord), false));    // down, line
                MapPoint((IdxStart) * (results.IVLinterval / 60.0), fmin, out xcoord, out ycoord, true);
                myPathFigure.Segments.Add(new LineSegment(new Point(xcoord, ycoord), false));    // across, line

                PathGeometry myPathGeometry = new PathGeometry();
                myPathGeometry.Figures.Add(myPathFigure);
                
                // In SimpleView only the curve outline is drawn, with no gradient fill.
                if (SimpleView)
                {
                    dc.DrawGeometry(null, new Pen(Brushes.Black, 2), myPathGeometry);
                }
                else
                {
                    dc.DrawGeometry(gbr, new Pen(Brushes.DarkBlue, 2), myPathGeometry);
                }

            }



            // Shown when neither plotting branch ran, so fmin still holds its initial seed.
            if (fmin > 99999999)
            {
                FormattedText t7 = new FormattedText("Error: seems to be no data to plot.", cU, FlowDirection.LeftToRight, tf, LegendFontSize, Brushes.Black);
                t7.TextAlignment = System.Windows.TextAlignment.Left;
                dc.DrawText(t7, new Point(devxmin + 15, 40));
            }

            // --------------------------draw grid --------------------
            // first time axis

            bool labelminors;
            int MinorModulus;
            int MajorModulus;

            double ssx;
            double plogixx, plogiyy, pxx, pyy;
            labelminors = true;
            MinorModulus = 1;
            MajorModulus = 24;
            // Tick spacing in hours, picked from the width of the time span. Example: a one-week
            // window of 168 hours gives day ticks every 24 hours with labelled minor ticks every
            // 6; 200 hours gives minor ticks every 12 with no hour labels.
            if (devyaxis_height_start <  49)         // < 49 hours
            {
                MinorModulus = 1;
            }
            else if (devyaxis_height_start < 97)         // < 97 hours (4 days)
            {
                MinorModulus = 3;
            }
            else if (devyaxis_height_start < 169)      // < 169 hours = 1 week
            {
                MinorModulus = 6;
            }
            else if (devyaxis_height_start < 337)      // < 337 hours (2 weeks)
            {
                MinorModulus = 12;
                labelminors = false;
            }
            else if (devyaxis_height_start < 481)      // < 481 hours (3 weeks)
            {
                MajorModulus = 48;
                MinorModulus = 24;
                labelminors = false;
            }
            else if (devyaxis_height_start < 745)      // < 745 hours (4 weeks)
            {
                MajorModulus = 72;
                MinorModulus = 24;
                labelminors = false;
            }
            else if (devyaxis_height_start < 1441)      // < 1441 hours (2 months)
            {
                MajorModulus = 96;
                MinorModulus = 48;
                labelminors = false;
            }
            else if (devyaxis_height_start < 2161)      // < 2161 hours (3 months)
            {
                MajorModulus = 168;
                MinorModulus = 168;
                labelminors = false;
            }
            else                                        // > 2161 hours (3 months)
            {
                MajorModulus = 672;
                MinorModulus = 672;
                labelminors = false;
            }

            double fLogixMin_major, fLogixMin_minor;
            int ddMajor, mmMajor, yyMajor;
            int ddT0_major, mmT0_major, yyT0_major;
            int hrMinor, mnMinor;

            // label such that each label is for the whole hour, not the half hours in between
            if (phr0 == 0 && pmn0 == 0)
            {
                // With the left edge at midnight, the first date tick sits on the left edge and
                // shows that day's date.
                fLogixMin_minor = (double)0 + minuteslogixmin_start;
                fLogixMin_major = fLogixMin_minor;
                ddT0_major = pdd0; mmT0_major = pmm0; yyT0_major = pyy0;
                ddMajor = ddT0_major; mmMajor = mmT0_major; yyMajor = yyT0_major;
                mnMinor = 0; hrMinor = 0;
            }
            else
            {
                // Otherwise the first date tick goes to the next midnight. Example: left edge at
                // 15:30 with logixmin 39.5 gives 24 - 15.5 + 39.5 = 48, and the date is moved on
                // by one day.
                fLogixMin_minor = 24.0 - (phr0 + pmn0 / 60.0) + minuteslogixmin_start;
                fLogixMin_major = fLogixMin_minor;
                ddT0_major = pdd0; mmT0_major = pmm0; yyT0_major = pyy0;
                CPredict.IncrementDateByOne(ref yyT0_major, ref mmT0_major, ref ddT0_major);
                ddMajor = ddT0_major; mmMajor = mmT0_major; yyMajor = yyT0_major;
                mnMinor = 0; hrMinor = 0;
            }
            // big ticks
            double yPx1, yPx2, yPx3;
            double xPx1, xPx2;
            // yPx1 is the device y of the plot bottom (fmin) and yPx2 of the plot top (fmax); the
            // x outputs are not used.
            MapPoint(0, fmin, out ssx, out yPx1, true);          // x coordinate is from device to logical; y coordinate is logical to device
            MapPoint(0, fmax, out ssx, out yPx2, true);
            // A do-while, so at least one date tick is drawn even when the first midnight lies
            // past the right edge.
            do
            {
                // major tick mark
                MapPoint(fLogixMin_major, 0, out xPx1, out yPx3, false);
                // The line starts 12 pixels below the plot as a tick and runs to the top; the date
                // is centred under it, pushed lower when hour labels are shown so the two rows do
                // not overlap.
                dc.DrawLine(new Pen(Brushes.DarkGray, 1), new Point(xPx1, yPx1 + 12), new Point(xPx1, yPx2));
                str = string.Format("{0:00}/{1:00}/{2:0000}", ddMajor, mmMajor, yyMajor);
                FormattedText t1 = new FormattedText(str, cU, FlowDirection.LeftToRight, tf, AxisFontSize, Brushes.Black);
                t1.TextAlignment = System.Windows.TextAlignment.Center;
                double OffsetLabelBig =  (labelminors)? AxisFontSize + 6 :12;
                dc.DrawText(t1, new Point(xPx1, yPx1 + OffsetLabelBig));

                // above has assumed this is ddT0_major at midnight. Need to increment now.
                fLogixMin_major += MajorModulus;
                // Every MajorModulus is a multiple of 24, so the labelled dates stay on midnights
                // while the position advances by the same hours.
                CPredict.IncrementDayCounters(ref yyMajor, ref mmMajor, ref ddMajor, ref hrMinor, ref mnMinor, MajorModulus*60);
            }
            while (fLogixMin_major < (devyaxis_height_start + minuteslogixmin_start));


            // x axis on minor ticks down from first major tick
            fLogixMin_major = fLogixMin_minor;
            // The first date tick is a midnight, so hour labels count from 00 there.
            hrMinor = 0;
            do
            {
                // must be after minute start
                if (fLogixMin_minor >= minuteslogixmin_start)
                {
                    // minor tick mark
                    MapPoint(fLogixMin_minor, 0, out xPx2, out yPx3, false);
                    dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(xPx2, yPx1 + 6), new Point(xPx2, yPx2));
                    if (labelminors)
                    {
                        str = string.Format("{0:00}", hrMinor);
                        FormattedText t1 = new FormattedText(str, cU, FlowDirection.LeftToRight, tf, AxisFontSize, Brushes.Black);
                        t1.TextAlignment = System.Windows.TextAlignment.Center;
                        dc.DrawText(t1, new Point(xPx2, yPx1 + 5));
                    }
                }
                // The hour label moves back by the same step as the position, keeping the two in
                // line.
                CPredict.IncrementHourOnly(ref hrMinor, -MinorModulus);
                fLogixMin_minor -= MinorModulus;
            }
            while (fLogixMin_minor >= minuteslogixmin_start);


            // x axis on minor ticks up from first major tick
            fLogixMin_minor = fLogixMin_major;
            hrMinor = 0;
            do
            {
                CPredict.IncrementHourOnly(ref hrMinor, MinorModulus);
                fLogixMin_minor += MinorModulus;
                // Ticks landing exactly on the right edge are skipped, even though the loop
                // condition still allows that step.
                if (fLogixMin_minor < (devyaxis_height_start + minuteslogixmin_start))
                {
                    // minor tick mark
                    MapPoint(fLogixMin_minor, 0, out xPx2, out yPx3, false);
                    dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(xPx2, yPx1 + 6), new Point(xPx2, yPx2));
                    if (labelminors)
                    {
                        str = string.Format("{0:00}", hrMinor);
                        FormattedText t1 = new FormattedText(str, cU, FlowDirection.LeftToRight, tf, AxisFontSize, Brushes.Black);
                        t1.TextAlignment = System.Windows.TextAlignment.Center;
                        dc.DrawText(t1, new Point(xPx2, yPx1 + 5));
                    }
                }
            }
            while (fLogixMin_minor <= (devyaxis_height_start + minuteslogixmin_start));

            // label (horizontal) lines: want 1,2,5 scaling, with between 2 and 5 horizontal scale labels.
            double yHeight = fmax - fmin;
            // Gridline spacing from the rounded height span. Example: fmin -1 and fmax 4 give a
            // span of 5, so delta 0.5 draws lines at -1.0, -0.5, ... 4.0.
            double delta = 0;
            if (yHeight < 1.5) delta = 0.1;
            else if (yHeight < 3.1) delta = 0.2;
            else if (yHeight < 10.1) delta = 0.5;
            else if (yHeight < 20.1) delta = 1;
            else if (yHeight < 100) delta = 5;
            else delta = 10;
            
            // The 0.01 tolerance keeps the top line when repeated additions of 0.1 or 0.2 drift
            // just past fmax.
            for (double yy = fmin; yy < fmax + 0.01; yy += delta)
            {
                // Each gridline starts 3 pixels left of the plot as a tick; its label is
                // right-aligned 4 pixels left of the plot and raised half a font height to sit
                // centred on the line.
                MapPoint(logixmin, yy, out pxx, out pyy, true);
                MapPoint(logixmax, yy, out plogixx, out plogiyy, true);
                dc.DrawLine(new Pen(Brushes.LightGray, 1), new Point(pxx - 3, pyy), new Point(plogixx, plogiyy));

                // Heights are labelled to one decimal place.
                str = string.Format("{0:0.0}", yy);
                FormattedText t1 = new FormattedText(str, cU, FlowDirection.LeftToRight, tf, AxisFontSize, Brushes.Black);
                t1.TextAlignment = System.Windows.TextAlignment.Right;
                dc.DrawText(t1, new Point(pxx - 4, pyy - AxisFontSize/2));
            }

            // data value representation
            if (ShowDataValue && xcross >= 0 && xcross > logixmin && xcross < logixmax)
            {
                // dpy1, dpy2 and dpy receive device x values and dpx1, dpx2 and dpx device y
                // values; the rest of this block uses them that way.
                double dpx1, dpx2, dpy1, dpy2;
                MapPoint(logixmin, fmin, out dpy1, out dpx1, true);
                MapPoint(logixmax, fmax, out dpy2, out dpx2, true);

                double dpx, dpy;
                MapPoint(xcross, ycross, out dpy, out dpx, true);
                // Thin red lines span the whole plot through the crosshair point, horizontally
                // then vertically.
                dc.DrawLine(new Pen(Brushes.Red, 0.5), new Point(dpy1, dpx), new Point(dpy2, dpx));
                dc.DrawLine(new Pen(Brushes.Red, 0.5), new Point(dpy, dpx1), new Point(dpy, dpx2));

                double d1, d2;
                d1 = 3;
                d2 = 12;
                // Four thick diagonal strokes from 3 to 12 pixels out form an X that leaves the
                // point itself uncovered.
                dc.DrawLine(new Pen(Brushes.Red, 2), new Point(dpy-d1, dpx-d1), new Point(dpy-d2, dpx-d2));
                dc.DrawLine(new Pen(Brushes.Red, 2), new Point(dpy - d1, dpx + d1), new Point(dpy - d2, dpx + d2));
                dc.DrawLine(new Pen(Brushes.Red, 2), new Point(dpy + d1, dpx - d1), new Point(dpy + d2, dpx - d2));
                dc.DrawLine(new Pen(Brushes.Red, 2), new Point(dpy + d1, dpx + d1), new Point(dpy + d2, dpx + d2));

            }

            

            // ----------------anything else to draw----------------
            double rad = majortickheight * 1.8;
            // one highlighted date from list mode window
            if (IdxSelected >= 0)
            {
                // Uses the same x formula as the high/low dots, and draws only when the entry
                // falls strictly inside the current window.
                nummins = CPredict.NumHoursInInterval(ddT0, mmT0, yyT0, results.HLWdd[IdxSelected], results.HLWmm[IdxSelected], results.HLWyy[IdxSelected]);
                hrmin = nummins;
                hrmin = hrmin + results.HLWhr[IdxSelected] + (results.HLWmn[IdxSelected] / 60.0) - 24;
                if (hrmin > logixmin && hrmin < logixmax)
                {
                    zz = (results.HLWz[IdxSelected] + datum) * unitmult;
                    MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis
                    // A larger green ring (radius 1.8 times the dot) goes under a normal-sized
                    // dot, so the entry stands out but keeps its dot.
                    dc.DrawEllipse(Brushes.Green, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), rad, rad);

                    if (SimpleView)
                        dc.DrawEllipse(Brushes.Black, null, new Point(xcoord, ycoord), majortickheight, majortickheight);
                    else
                         dc.DrawEllipse(Brushes.White, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), majortickheight, majortickheight);
                }
            }

            // two selected from removed window
            if (IdxSwapL >= 0)
            {
                // Indexes the allHLW arrays, not HLW, and draws a yellow ring under a red dot like
                // a removed point.
                nummins = CPredict.NumHoursInInterval(ddT0, mmT0, yyT0, results.allHLWdd[IdxSwapL], results.allHLWmm[IdxSwapL], results.allHLWyy[IdxSwapL]);
                hrmin = nummins;
                hrmin = hrmin + results.allHLWhr[IdxSwapL] + (results.allHLWmn[IdxSwapL] / 60.0) - 24;
                if (hrmin > logixmin && hrmin < logixmax)
                {
                    zz = (results.allHLWz[IdxSwapL] + datum) * unitmult;
                    MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis
                    dc.DrawEllipse(Brushes.Yellow, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), rad, rad);

                    if (SimpleView)
                        dc.DrawEllipse(Brushes.Red, null, new Point(xcoord, ycoord), majortickheight, majortickheight);
                    else
                        dc.DrawEllipse(Brushes.Red, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), majortickheight, majortickheight);
                }
            }
            // Same marker for the second index, so two entries can be highlighted at once.
            if (IdxSwapR >= 0)
            {
                nummins = CPredict.NumHoursInInterval(ddT0, mmT0, yyT0, results.allHLWdd[IdxSwapR], results.allHLWmm[IdxSwapR], results.allHLWyy[IdxSwapR]);
                hrmin = nummins;
                hrmin = hrmin + results.allHLWhr[IdxSwapR] + (results.allHLWmn[IdxSwapR] / 60.0) - 24;
                if (hrmin > logixmin && hrmin < logixmax)
                {
                    zz = (results.allHLWz[IdxSwapR] + datum) * unitmult;
                    MapPoint(hrmin, zz, out xcoord, out ycoord, true);  // converts to device coords, and inverts y-axis
                    dc.DrawEllipse(Brushes.Yellow, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), rad, rad);

                    if (SimpleView)
                        dc.DrawEllipse(Brushes.Red, null, new Point(xcoord, ycoord), majortickheight, majortickheight);
                    else
                        dc.DrawEllipse(Brushes.Red, new Pen(Brushes.Black, 1), new Point(xcoord, ycoord), majortickheight, majortickheight);
                }
            }

         }
    }



        // ------------------------------------------ Layout object -------------------------
        public class CLayout
        {
            public List<CFont> fonts = new List<CFont>();
            public List<CLayoutElement> elements = new List<CLayoutElement>();

            /// <summary>
            /// Style codes for CFont fields; CFont's own comments give 0 as normal, 1 as italic and
            /// -2 as condensed.
            /// </summary>
            public const int FontBold = 3;
            public const int FontNormal = 0;
            public const int FontItalic = 1;
            public const int FontCondensed = -2;
            public const int FontExpanded = 2;

            /// <summary>
            /// Horizontal alignment codes for text elements.
            /// </summary>
            public const int HA_LEFT = 0;
            public const int HA_RIGHT = 1;
            public const int HA_CENTER = 2;

            public const int UNITS_METRES = 1;
            public const int UNITS_FEET = 2;
            
            public const int EVERY_PAGE = 9999;

            public double logicalX;
            public double logicalY;
            public double scaleX;
            public double scaleY;
            public double offsetX;
            public double offsetY;
            public double fontscale;
            public int totalPages;            // multiple pages can share same layout
            /// <summary>
            /// Reference page size that every layout is scaled against.
            /// </summary>
            private static double X_A4 = 793.7;
            private static double Y_A4 = 1122.52;

            /// <summary>
            /// Default layout uses the reference size directly, so both scales are 1 and there is
            /// no offset.
            /// </summary>
            public CLayout()
            {
                    logicalX = X_A4;  
                    logicalY = Y_A4;
                    scaleX = 1;
                    scaleY = 1;
                    offsetX = 0;
                    offsetY = 0;
                    fontscale = 1.0;
                    totalPages = 1;
            }

            // overload for non-A4 size; fscale above 9999 means use scaleY
             public CLayout(int xSize, int ySize, int xOffset, int yOffset, double fscale, int pages, bool landscape = false)
            {
                // Scales map this layout's logical units onto the reference size. Example: xSize
                // 1000 gives scaleX 793.7 / 1000 ≈ 0.794; landscape swaps which reference
                // dimension each axis is measured against.
                logicalX = xSize;
                logicalY = ySize;
                if ( !landscape )
                {
                    scaleX = X_A4 / logicalX;
                    scaleY = Y_A4 / logicalY;
                }
                else
                {
                    scaleX = Y_A4 / logicalX;
                    scaleY = X_A4 / logicalY;
                }
                offsetX = xOffset;
                offsetY = yOffset;
                // Passing fscale above 9999 makes fonts follow the vertical scale instead of a
                // fixed factor.
                if (fscale > 9999)
                    fontscale = scaleY;
                else
                 fontscale = fscale;
                totalPages = pages;
            }

    }

    // no references to events or buttons or functions in this class - it needs to be serializable
    public class CLayoutElement
    {
        public int elementType;         // 1 = text, 2 = line
        public int page;

        // text
        public int font_idx;
        public double posX;
        public double posY;
        public int hAlign;
        public string txt;

        // lines
        public double posX2;
        public double posY2;
        public double lineThickness;

        // constructor for text 
        public CLayoutElement(int pg, string s, double x, double y, int ha, int f)
        {
                    // The text constructor leaves the line fields at 0.
                    elementType = 1;
                    page = pg;
                    txt = s;
                    posX = x;
                    posY = y;
                    hAlign = ha;
                    font_idx = f;
        }

        // constructor for lines
        public CLayoutElement(int pg, double x1, double y1, double x2, double y2, double lt)
        {
            // The line constructor leaves txt null and font_idx at 0.
            elementType = 2;
            page = pg;
            posX = x1;
            posY = y1;
            posX2 = x2;
            posY2 = y2;
            lineThickness = lt;
        }
    }

    public class CFont
    {
        public string fontName;
        public int fontWeight;
        public int fontItalic;          // { 0=Normal,1=Italic }
        public int fontStretch;         // { 0=Normal,-2 = Condensed }
        public double fontSize;
        public Brush fontBrush;
        public CultureInfo fontCulture;

        /// <summary>
        /// Weight, italic and stretch default to CLayout.FontNormal (0); the brush is always black
        /// and the culture is fixed to en-GB.
        /// </summary>
        public CFont(string fnt, double sz, int fw = CLayout.FontNormal, int fi = CLayout.FontNormal, int fst = CLayout.FontNormal)
        {
            fontName = fnt;
            fontWeight = fw;
            fontItalic = fi;
            fontStretch = fst;
            fontSize = sz;
            fontBrush = Brushes.Black;
            fontCulture = new CultureInfo("en-GB");
        }
    }
}
