/*
 * Plots a tide prediction held in a CResults (interval samples or high/low waters) on a
 * CGraphCanvas, and turns mouse, wheel, button and scrollbar input into changes to the canvas's
 * state. Zooming and scrolling move the visible index window IdxStart..IdxEnd; for high/low data
 * the moves snap to whole days using the day numbers in HLWdd. Each zoom recomputes the scrollbar
 * position, and ScrollBar_ValueChanged maps the scrollbar back to a window of the same span. Mouse
 * movement shows the nearest tide's time and height. When editing is allowed, a left click selects
 * a tide and offers swaps with entries two places away in the full tide list. A static counter,
 * raised in the constructor and lowered on close, tracks how many of these windows are open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Melvovia
{
    /// <summary>
    /// Interaction logic for GraphWindow.xaml
    /// </summary>
    public partial class GraphWindow : Window
    {
        /// <summary>
        /// Shared by all instances, so IsAlreadyOpen and HowManyWindows report on every open graph
        /// window, not just this one.
        /// </summary>
        public static int HowManyOpen = 0; //Global for Valnevan, so accessible from it's window
        public bool OKtoshow = true;
        public string OW_portname = "";
        /// <summary>
        /// Holds the results and every piece of view state (index window, crosshair, selection);
        /// each handler below edits it and then calls InvalidateVisual so the canvas redraws.
        /// </summary>
        public CGraphCanvas gc;

        /// <summary>
        /// Read only by the left-click handler; when false, a click on the graph writes a message
        /// instead of selecting a tide.
        /// </summary>
        public bool allowEditing; // Allows editing of tides


        /// <summary>
        /// The title note on editing is added only when the result has high/low waters (allHLWcount
        /// &gt; 0); pure interval results get no note.
        /// </summary>
        public GraphWindow(CResults res, bool _allowEditing)
        {
            InitializeComponent();

            OKtoshow = true;

            allowEditing = _allowEditing;
            if (res.allHLWcount > 0)
            {
                if (allowEditing == true)
                Title += "   [ tide editing permitted ]";
                else Title += "   [ tide editing is not permitted ]";
        } 

            // Created after InitializeComponent because sp1 and the checkboxes it is tied to must
            // already exist.
            gc = new CGraphCanvas(res);

            gc.IdxStart = -1;
            gc.IdxEnd = -1;
            gc.ShowDataValue = true;
            // Keeps the checkbox in step with ShowDataValue so the readoff starts on and the box
            // shows it.
            DataReadoff.IsChecked = true;

            //Added for 2:  (edit/swap shunts)
            if (res.allHLWcount>0 && res.stored == EPredType.PRED_HLW)
            {
                // The removed-tide view and its checkbox exist only for stored high/low
                // predictions with a full tide list; otherwise ShowRemoved stays false and the
                // left-click handler returns at once, so no editing is possible.
                gc.ShowRemoved = true;
                ShowRemovedCheckbox.IsChecked = true;
                ShowRemovedCheckbox.Visibility = Visibility.Visible;
            }
            else
            {
                gc.ShowRemoved = false;
                ShowRemovedCheckbox.IsChecked = false;
                ShowRemovedCheckbox.Visibility = Visibility.Collapsed;
            }

            // The count is raised only after the canvas is in place, so a failure earlier in the
            // constructor leaves it unchanged.
            sp1.Children.Add(gc);
            HowManyOpen++;
        }
        //**********

        public static bool IsAlreadyOpen()
        {
            // True while at least one window has been constructed and not yet closed.
            if (HowManyOpen > 0)
                return true;
            return false;
        }

        public static int HowManyWindows()
        {
            return HowManyOpen;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Pairs with the increment at the end of the constructor.
            HowManyOpen--;
        }


        /// <summary>
        /// Picks the high/low water nearest the cursor time xpos by finding the first entry of
        /// HLWhours later than xpos and comparing it with the one before. With tides at 2.0 and 8.5
        /// hours and xpos 6.0, d1 = 4.0 and d2 = 2.5, so index 1 (8.5) wins; on a tie the later
        /// tide is taken. idx is the index in the displayed list, which the click handler maps into
        /// the full list.
        /// </summary>
        private void FindClosestTideHLW(double xpos, out double tidetime, out double tideheight, out int idx)
        {
            tidetime = 0;
            tideheight = 0;
            idx = -1;


            // HLWhours is built on first use only.
            if (gc.results.HLWhours == null)
                gc.results.ComputeHLWhours();

            int h1 = -1;

            for (int i = 0; i < gc.results.HLWcount; i++)
            {
                // If the very first tide is already later than the cursor, the cursor lies before
                // every tide and index 0 is used.
                if (gc.results.HLWhours[i] > xpos)
                {
                    if (i == 0)
                    {
                        h1= 0;
                        break;
                    }

                    double d1 = xpos - gc.results.HLWhours[i - 1];
                    double d2 = gc.results.HLWhours[i] - xpos;

                    if (d1 < d2)
                    {
                        h1 = i-1;
                        break;
                    }
                    else
                    {
                        h1= i;
                        break;
                    }
                }
            }

            // No tide later than the cursor, so the last one is nearest.
            if (h1 == -1)
            {
                //None bigger, so use last one
                h1 = gc.results.HLWcount - 1;
            }
            // The height adds the secondary datum when FMTdatum is 2, then converts metres to feet
            // when FMTunits is 2. Example: HLWz 1.5 with a datum value 0.2 gives 1.7 m, or about
            // 5.58 ft.
            tidetime = gc.results.HLWhours[h1];

            //Give back the stored HLW index so swapping functions can work out the primary/secondary indexes
            //tidetime and tideheight are only needed for the display, not for the swap

            tideheight = (gc.results.HLWz[h1] + (gc.results.FMTdatum == 2 ? gc.results.META_secondaryDatumValue : 0)) *
                                                (gc.results.FMTunits == 2 ? 3.2808399 : 1.0);

            idx = h1;
        }

        /// <summary>
        /// Truncates the cursor time to a whole sample, so it takes the sample at or before the
        /// cursor rather than the nearest. With a 10-minute interval and xpos 2.25 h: 135 / 10 =
        /// 13.5, sample 13, time 13 × 10 / 60 ≈ 2.167 h.
        /// </summary>
        private void FindClosestTideInterval(double xpos, out double tidetime, out double tideheight)
        {
            int inttime = (int)(xpos * 60.0 / gc.results.IVLinterval);
            tideheight = ((gc.results.IVLz[inttime]) +
                                                (gc.results.FMTdatum == 2 ? gc.results.META_secondaryDatumValue : 0)) *
                                                (gc.results.FMTunits == 2 ? 3.2808399 : 1.0);
            tidetime = inttime * (gc.results.IVLinterval / 60.0);
        }


        /// <summary>
        /// Runs only while the readoff is on. It shows the date, time and height of the tide
        /// nearest the pointer and moves the crosshair onto that tide.
        /// </summary>
        private void sp1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (gc.ShowDataValue == false)
                return;

            Point pt = e.GetPosition(gc);

            double xpos, ypos, xfrac, yfrac;

            // xfrac and yfrac give the point's position within the plot area. Values outside 0..1
            // mean the pointer is off the plot.
            gc.MapPointD2L(pt.X, pt.Y, out xpos, out ypos, out xfrac, out yfrac, true);

            if (xfrac < 0.0)
            {
                // Off the plot on the left: the crosshair x is set to -999.9 and the canvas
                // redraws without a new readoff.
                gc.xcross = -999.9;
                gc.InvalidateVisual();
                return;
            }

            if (xfrac > 1.0)
            {
                gc.xcross = -999.9;
                gc.InvalidateVisual();
                return;
            }

            if (yfrac < 0.0)
            {
                gc.xcross = -999.9;
                gc.InvalidateVisual();
                return;
            }

            if (yfrac > 1.0)
            {
                gc.xcross = -999.9;
                gc.InvalidateVisual();
                return;
            }



            // idx is needed only as an out argument here; the readoff uses just the time and
            // height.
            double ytide = 0.0, timetide = 0.0;
            int idx=-1;

            if (gc.results.stored == EPredType.PRED_INT)
            {
                FindClosestTideInterval(xpos, out timetide, out ytide);
            }
            else
            {
                FindClosestTideHLW(xpos, out timetide, out ytide, out idx);
            }



            int hour, day, month, year, min;
            // Adds the tide's offset in minutes to the graph's start time. The extra 0.01 h stops
            // truncation losing a minute: 2.16666 h × 60 = 129.9996 would truncate to 129, but
            // (2.16666 + 0.01) × 60 = 130.6 gives 130.
            gc.GetT0(out year, out month, out day, out hour, out min);
            CPredict.IncrementDayCounters(ref year, ref month, ref day, ref hour, ref min, (long)((timetide + 0.01) * 60));

            string yunits = (gc.results.FMTunits == 2 ? "feet" : "metres");

            // Shows the time as day/month/year hour:minute, then the height with two decimals and
            // the unit chosen above.
            xGraphInfoBox.Text = String.Format("  {0:00}/{1:00}/{2:0000} {3:00}:{4:00} : {5:00.00} {6}", day, month, year, hour, min, ytide, yunits);

            // The crosshair sits on the tide that was found, not at the raw pointer position.
            gc.xcross = timetide;
            gc.ycross = ytide;
            gc.InvalidateVisual();

            e.Handled = true;
        }

        private void sp1_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void PrintBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Wheel up narrows the window and wheel down widens it. Interval data moves in steps of
        /// about one hour of samples, scaled by the current span; high/low data moves by tide
        /// counts and then snaps to day boundaries. The scrollbar is resynchronised at the end.
        /// </summary>
        private void sp1_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) //MouseWheelEventArgs
        {
            int delta, deltaM;
            int hlwddM = 0, hlwdd = 0;

            if (gc.results.stored == EPredType.PRED_INT)
            {
                // Samples per hour, e.g. a 15-minute interval gives 4.
                int stepsize = (int)(60.0001 / gc.results.IVLinterval);
                delta = deltaM = stepsize;

                // The step grows by 1 for every 100 hours shown. With a 10-minute interval
                // (stepsize 6) and 1440 samples visible (240 h), delfactor is 3.4, so each end
                // moves 20 samples.
                double delfactor = (gc.IdxEnd - gc.IdxStart) * (gc.results.IVLinterval / 60.0) / 100.0 + 1.0;
                delta = (int)(delta * delfactor);
                deltaM = (int)(deltaM * delfactor);



                if (e.Delta > 0)        //mouse wheel up    (+ v large)
                {
                    gc.IdxStart += delta;

                    gc.IdxEnd -= deltaM;
                    // Zooming in that would leave less than one day visible is undone, so the
                    // window never shrinks below 1440 minutes.
                    if ((gc.IdxEnd - gc.IdxStart) * gc.results.IVLinterval < (1440))  //One day in mins
                    {
                        gc.IdxStart -= delta;
                        gc.IdxEnd += deltaM;
                    }

                }
                // Widening is allowed only while the span is under 744 hours (31 days) of hourly
                // steps. Each end is clamped to IdxMinimum/IdxMaximum, then the span is capped at
                // 744 hours from the new start.
                if (e.Delta < 0 && (gc.IdxEnd - gc.IdxStart) < 744 * stepsize)        //mouse wheel down  -(individual clicks)
                {
                    gc.IdxStart -= delta;
                    if (gc.IdxStart < gc.IdxMinimum)
                        gc.IdxStart = gc.IdxMinimum;
                    gc.IdxEnd += deltaM;
                    if (gc.IdxEnd > gc.IdxMaximum)
                        gc.IdxEnd = gc.IdxMaximum;

                    if ((gc.IdxEnd - gc.IdxStart)> 744 * stepsize)  //Can not be more than 31 days (except for some USA stations)
                    {
                        gc.IdxEnd = gc.IdxStart + 744 * stepsize;
                    }
               }
            }
            else
            {
                delta = deltaM = 1;
                // For high/low data the step is 1 tide, plus 1 for every 100 tides shown.
                double delfactor = (gc.IdxEnd - gc.IdxStart) / 100.0 + 1.0;
                delta = (int)(delta * delfactor);
                deltaM = (int)(deltaM * delfactor);

                if (e.Delta > 0)        //mouse wheel up
                {
                    // Below 20 tides visible, zooming in is refused.
                    if (gc.IdxEnd - gc.IdxStart < 20)
                        return;

                    hlwdd = gc.results.HLWdd[gc.IdxStart];
                    hlwddM = gc.results.HLWdd[gc.IdxEnd];

                    // delta grows until the tide at IdxStart + delta falls on a different day from
                    // the tide at IdxStart, so the new start is the first tide of a later day.
                    // Example: day 5 at indices 10–12 and day 6 from index 13 gives delta 3 and
                    // start 13. The loop below does the same backwards from IdxEnd.
                    while (true)
                    {
                        if (gc.results.HLWdd[gc.IdxStart + delta] != hlwdd)
                            break;
                        delta++;
                    }

                    while (true)
                    {
                        if (gc.results.HLWdd[gc.IdxEnd - deltaM] != hlwddM)
                            break;
                        deltaM++;
                    }

                    gc.IdxStart += delta;
                    gc.IdxEnd -= deltaM;
                }
                if (e.Delta < 0)        //mouse wheel down  -(individual clicks)
                {
                    int lastHLWindex = gc.results.HLWcount - 1;

                    // Moves the start back by delta, then walks further back while the day
                    // matches, so the start lands on the first tide of that day. Reaching index 0
                    // clamps the start to 0.
                    if (gc.IdxStart > 0)
                    {
                        if (gc.IdxStart - delta < 0)
                        {
                            gc.IdxStart = 0;
                        }
                        else
                        {
                            hlwdd = gc.results.HLWdd[gc.IdxStart - delta];
                            while (true)
                            {
                                // The loop steps one past the day boundary before it detects it,
                                // so the decrement below steps back onto the day's first tide.
                                delta++;
                                if (gc.IdxStart - delta < 0)
                                {
                                    gc.IdxStart = 0;
                                    break;
                                }
                                if (gc.results.HLWdd[gc.IdxStart - delta] != hlwdd)
                                {
                                    delta--;
                                    gc.IdxStart -= delta;
                                    break;
                                }
                            }
                        }
                    }

                    // Mirror of the start logic: the end moves to the last tide of the day
                    // reached, or clamps to the last tide in the list.
                    if (gc.IdxEnd< lastHLWindex)
                    {
                        
                        if (gc.IdxEnd + deltaM  > lastHLWindex)
                        {
                            gc.IdxEnd = lastHLWindex;
                        }
                        else
                        {
                            hlwddM = gc.results.HLWdd[gc.IdxEnd + deltaM];
                            while (true)
                            {
                                deltaM++;
                                if (gc.IdxEnd + deltaM >= lastHLWindex)
                                {
                                    gc.IdxEnd = lastHLWindex;
                                    break;
                                }
                                if (gc.results.HLWdd[gc.IdxEnd + deltaM] != hlwddM)
                                {
                                    deltaM--;
                                    gc.IdxEnd += deltaM;
                                    break;
                                }
                            }
                        }

                    }


                }
            }
            // Scrollbar position = (IdxStart − IdxMinimum) / (total span − visible span). Example:
            // range 0..1000 with 300..500 visible gives 300 / 800 = 0.375. When everything is
            // visible, the divisor would be zero, so the bar is centred and disabled instead.
            int delta2, delta3;
            delta2 = gc.IdxMaximum - gc.IdxMinimum;
            delta3 = gc.IdxEnd - gc.IdxStart;

            if ((delta2 - delta3) == 0)
            {
                ScrollBar.Value = 0.5;
                ScrollBar.IsEnabled = false;
            }
            else
            {
                ScrollBar.Value = (double)(gc.IdxStart - gc.IdxMinimum) / (double)(delta2 - delta3);
                ScrollBar.IsEnabled = true;
            }
            gc.InvalidateVisual();
        }

        /// <summary>
        /// Same as a wheel-up step, except interval data moves twice as far per click. High/low
        /// data follows the same day-snapping and the same 20-tide lower limit.
        /// </summary>
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            int delta, deltaM;
            int hlwdd = 0;

            if (gc.results.stored == EPredType.PRED_INT)
            {
                int stepsize = (int)(60.0001 / gc.results.IVLinterval);
                delta = deltaM = stepsize;

                double delfactor = (gc.IdxEnd - gc.IdxStart) * (gc.results.IVLinterval / 60.0) / 100.0 + 1.0;
                // Double the wheel step: with delfactor 3.4 and stepsize 6, each end moves 40
                // samples.
                delta = (int)(delta * delfactor*2);
                deltaM = (int)(deltaM * delfactor*2);


                gc.IdxStart += delta;
                gc.IdxEnd -= deltaM;
                if ((gc.IdxEnd - gc.IdxStart) * gc.results.IVLinterval < (1440))  //One day in mins                    
                {
                    gc.IdxStart -= delta;
                    gc.IdxEnd += deltaM;
                }
            }
            else
            {
                delta = deltaM = 1;
                double delfactor = (gc.IdxEnd - gc.IdxStart) / 100.0 + 1.0;
                delta = (int)(delta * delfactor);
                deltaM = (int)(deltaM * delfactor);

                if (gc.IdxEnd - gc.IdxStart < 20)
                    return;

                hlwdd = gc.results.HLWdd[gc.IdxStart];
                int hlwddM = gc.results.HLWdd[gc.IdxEnd];

                while (true)
                {
                    if (gc.results.HLWdd[gc.IdxStart + delta] != hlwdd)
                        break;
                    delta++;
                }

                while (true)
                {
                    if (gc.results.HLWdd[gc.IdxEnd - deltaM] != hlwddM)
                        break;
                    deltaM++;
                }

                gc.IdxStart += delta;
                gc.IdxEnd -= deltaM;
            }

            int delta2, delta3;
            delta2 = gc.IdxMaximum - gc.IdxMinimum;
            delta3 = gc.IdxEnd - gc.IdxStart;

            if ((delta2 - delta3) == 0)
            {
                ScrollBar.Value = 0.5;
                ScrollBar.IsEnabled = false;
            }
            else
            {
                ScrollBar.Value = (double)(gc.IdxStart - gc.IdxMinimum) / (double)(delta2 - delta3);
                ScrollBar.IsEnabled = true;
            }
            gc.InvalidateVisual();
        }

        /// <summary>
        /// Same as a wheel-down step, with doubled steps for interval data. High/low data extends
        /// each end to a day boundary or to the ends of the list.
        /// </summary>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            int delta, deltaM;
            int hlwddM = 0, hlwdd = 0;

            if (gc.results.stored == EPredType.PRED_INT)
            {
                int stepsize = (int)(60.0001 / gc.results.IVLinterval);
                delta = deltaM = stepsize;

                double delfactor = (gc.IdxEnd - gc.IdxStart) * (gc.results.IVLinterval / 60.0) / 100.0 + 1.0;
                delta = (int)(delta * delfactor*2);
                deltaM = (int)(deltaM * delfactor*2);

                if ((gc.IdxEnd - gc.IdxStart) < 744 * stepsize)
                {
                    gc.IdxStart -= delta;
                    if (gc.IdxStart < gc.IdxMinimum)
                        gc.IdxStart = gc.IdxMinimum;
                    gc.IdxEnd += deltaM;
                    if (gc.IdxEnd > gc.IdxMaximum)
                        gc.IdxEnd = gc.IdxMaximum;

                    if ((gc.IdxEnd - gc.IdxStart) > 744 * stepsize)  //Can not be more than 31 days (bar some US stations)
                    {
                        gc.IdxEnd = gc.IdxStart + 744 * stepsize;
                    }
                }
            }
            else
            {
                delta = deltaM = 1;
                double delfactor = (gc.IdxEnd - gc.IdxStart) / 100.0 + 1.0;
                delta = (int)(delta * delfactor);
                deltaM = (int)(deltaM * delfactor);

                int lastHLWindex = gc.results.HLWcount - 1;

                if (gc.IdxStart > 0)
                {
                    if (gc.IdxStart - delta < 0)
                    {
                        gc.IdxStart = 0;
                    }
                    else
                    {
                        hlwdd = gc.results.HLWdd[gc.IdxStart - delta];
                        while (true)
                        {
                            delta++;
                            if (gc.IdxStart - delta < 0)
                            {
                                gc.IdxStart = 0;
                                break;
                            }
                            if (gc.results.HLWdd[gc.IdxStart - delta] != hlwdd)
                            {
                                delta--;
                                gc.IdxStart -= delta;
                                break;
                            }
                        }
                    }
                }

                if (gc.IdxEnd < lastHLWindex)
                {

                    if (gc.IdxEnd + deltaM > lastHLWindex)
                    {
                        gc.IdxEnd = lastHLWindex;
                    }
                    else
                    {
                        hlwddM = gc.results.HLWdd[gc.IdxEnd + deltaM];
                        while (true)
                        {
                            deltaM++;
                            if (gc.IdxEnd + deltaM >= lastHLWindex)
                            {
                                gc.IdxEnd = lastHLWindex;
                                break;
                            }
                            if (gc.results.HLWdd[gc.IdxEnd + deltaM] != hlwddM)
                            {
                                deltaM--;
                                gc.IdxEnd += deltaM;
                                break;
                            }
                        }
                    }

                }




            }
            int delta2, delta3;
            delta2 = gc.IdxMaximum - gc.IdxMinimum;
            delta3 = gc.IdxEnd - gc.IdxStart;

            if ((delta2 - delta3) == 0)
            {
                ScrollBar.Value = 0.5;
                ScrollBar.IsEnabled = false;
            }
            else
            {
                ScrollBar.Value = (double)(gc.IdxStart - gc.IdxMinimum) / (double)(delta2 - delta3);
                ScrollBar.IsEnabled = true;
            }
            gc.InvalidateVisual();
        }

        /// <summary>
        /// Moves the window to the scrollbar position without changing its size. For interval data:
        /// start = position × (total − visible) and end = start + visible, e.g. 0.375 × 800 = 300
        /// and end 500.
        /// </summary>
        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (gc.results.stored == EPredType.PRED_INT)
            {
                double pos = ScrollBar.Value;

                int delta2 = gc.IdxMaximum - gc.IdxMinimum;
                int delta3 = gc.IdxEnd - gc.IdxStart;
                int lowest = delta2 - delta3;

                int idx = (int)(pos * lowest);
                gc.IdxStart = idx;
                gc.IdxEnd = idx + delta3;
            }
            else
            {
                int secdd, secmm, secyy, secddM, secmmM, secyyM;

                secdd = gc.results.HLWdd[gc.IdxStart];
                secmm = gc.results.HLWmm[gc.IdxStart];
                secyy = gc.results.HLWyy[gc.IdxStart];

                secddM = gc.results.HLWdd[gc.IdxEnd];
                secmmM = gc.results.HLWmm[gc.IdxEnd];
                secyyM = gc.results.HLWyy[gc.IdxEnd];

                int sechM = 0, secminM = 0;

                // For high/low data the size is kept in whole hours between the days of the
                // current first and last tides, so the new window covers the same number of days.
                int tot = CPredict.NumHoursInInterval(secdd, secmm, secyy, secddM, secmmM, secyyM);

                double pos = ScrollBar.Value;

                int delta2 = gc.IdxMaximum - gc.IdxMinimum;
                int delta3 = gc.IdxEnd - gc.IdxStart;
                int lowest = delta2 - delta3;

                int idx = (int)(pos * lowest);

                //Go back see if we have more than one at this dayycounter set, if so back track [idx--...]
                int newidx = gc.results.HLWdd[idx];

                // Backs up to the first tide of the day the position lands on, so the window
                // starts on a day boundary.
                while (true)
                {
                    if (idx <= 0)
                        break;
                    if (gc.results.HLWdd[idx - 1] != newidx)
                        break;
                    idx--;

                }

                secddM = gc.results.HLWdd[idx];
                // Hour and minute stay zero, so the end date is the start day plus tot hours
                // counted from midnight.
                secmm = secmmM = gc.results.HLWmm[idx];
                secyy = secyyM = gc.results.HLWyy[idx];

                gc.IdxStart = idx;

                CPredict.IncrementDayCounters(ref secyyM, ref secmmM, ref secddM, ref sechM, ref secminM, tot * 60);

                // The end is the tide just before the first tide found on the computed end date.
                // If no tide has that date, the end becomes IdxMaximum.
                int srch = idx + 1;
                bool foundEnd = false;
                while (srch < gc.IdxMaximum)
                {
                    if (gc.results.HLWdd[srch] == secddM && gc.results.HLWmm[srch] == secmmM && gc.results.HLWyy[srch] == secyyM)
                    {
                        srch--;
                        foundEnd = true;
                        break;
                    }
                    srch++;
                }
                if (!foundEnd)
                {
                    gc.IdxEnd = gc.IdxMaximum;
                }
                else
                {

                    gc.IdxEnd = srch;
                }

                //Correct for the when ScrollBar.Value approaches 1.000000 (=1.0) to make sure scrollbar reaches the end...

                if (pos > 0.999 && (gc.IdxEnd < gc.IdxMaximum))
                {
                    // Near the right end of the bar, the end is forced to the last tide and the
                    // start moves past every tide of its first day, onto the next day.
                    gc.IdxEnd = gc.IdxMaximum;
                    newidx = gc.results.HLWdd[gc.IdxStart];
                    gc.IdxStart++;
                    while (gc.results.HLWdd[gc.IdxStart] == newidx)
                    {
                        gc.IdxStart++;
                    }
                }
            }         
                // Redraws after either kind of data.
                gc.InvalidateVisual();
        }

        /// <summary>
        /// The mouse-move handler skips all work while the readoff is off, so the old readoff text
        /// is cleared here.
        /// </summary>
        private void DataReadoff_Click(object sender, RoutedEventArgs e)
        {
            if (DataReadoff.IsChecked==true)
                gc.ShowDataValue = true;
            else
            {
                gc.ShowDataValue = false;
                xGraphInfoBox.Text = "";
            }
        }

        /// <summary>
        /// Selects the tide nearest the click and works out which swaps are possible. This happens
        /// only for stored high/low data with removed tides shown and editing allowed.
        /// </summary>
        private void sp1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (gc.results.stored == EPredType.PRED_INT)
                return;
            if (gc.ShowRemoved == false)
                return;

            if (allowEditing == false)
            {
                xGraphInfoBox.Text = "Editing not permitted";
                return;
            }

            if (gc.results.allHLWcount <= 0)
                return;

            Point pt = e.GetPosition(gc);

            double xpos, ypos, xfrac, yfrac;

            gc.MapPointD2L(pt.X, pt.Y, out xpos, out ypos, out xfrac, out yfrac, true);

            if (xfrac < 0.0 || xfrac > 1.0 || yfrac < 0.0 || yfrac > 1.0)
                return;

            double ytide = 0.0, timetide = 0.0;
            int tmpIdxSelected;

            FindClosestTideHLW(xpos, out timetide, out ytide, out tmpIdxSelected);

            gc.IdxSelected = tmpIdxSelected;
            // HLWallidx maps the displayed tide into the full list. The swap candidates are the
            // entries two places before and after it.
            gc.IdxSwapL = gc.results.HLWallidx[tmpIdxSelected] -2;
            gc.IdxSwapR = gc.results.HLWallidx[tmpIdxSelected] +2;

            // These are the entries between the selected tide and each candidate, computed before
            // the candidates may be set to -1.
            int x = gc.IdxSwapL+1;
            int y = gc.IdxSwapR - 1;

            // A side is offered only if its candidate is inside the list and both it and the entry
            // between are flagged in allHLWdel; otherwise that side is set to -1. The range test
            // runs first so allHLWdel is never indexed out of range.
            if (gc.IdxSwapL < 0)
                gc.IdxSwapL = -1;  //Error flag

            else if (gc.results.allHLWdel[gc.IdxSwapL] == false || gc.results.allHLWdel[x] == false)
                gc.IdxSwapL = -1;

            if (gc.IdxSwapR >= gc.results.allHLWcount)
                gc.IdxSwapR = -1;
            else if (gc.results.allHLWdel[gc.IdxSwapR] == false || gc.results.allHLWdel[y] == false)
                gc.IdxSwapR = -1;

            if (gc.IdxSwapL >= 0 && gc.IdxSwapR >= 0) //both positive, ie not error flagged
            {
                // The underscore marks the access key, so the two buttons get different keys (A
                // and S) when both are shown.
                SwapL.Content = "Sw_ap Left";
                SwapR.Content = "_Swap Right";
                SwapL.Visibility = Visibility.Visible;
                SwapR.Visibility = Visibility.Visible;
            }
            else if (gc.IdxSwapL >= 0)
            {
                SwapL.Content = "_Swap";
                SwapL.Visibility = Visibility.Visible;
                SwapR.Visibility = Visibility.Collapsed;
            }
            else if (gc.IdxSwapR >= 0)
            {
                SwapR.Content = "_Swap";
                SwapL.Visibility = Visibility.Collapsed;
                SwapR.Visibility = Visibility.Visible;
            }
            else
            {
                SwapL.Content = "NeverAppear";
                SwapR.Content = "NeverAppear";
                SwapL.Visibility = Visibility.Collapsed;
                SwapR.Visibility = Visibility.Collapsed;
            }

            gc.InvalidateVisual();



        }

        private void SwapL_Click(object sender, RoutedEventArgs e)
        {
            if (gc.IdxSwapL < 0)
            {
                // Reached only if the left candidate is not set; the process then shows a message
                // and exits with code 1.
                MessageBox.Show("SwapL button should not be clickable right now as IdxSwapL<0", "Critical Error (65892_A)");
                Environment.Exit(1);
            }

            // Passes the selected tide's displayed index together with the candidate's index in
            // the full list.
            gc.results.SwapTwoTides(gc.IdxSelected, gc.IdxSwapL);


            // The selection and both candidates are cleared and the buttons hidden, so another
            // swap needs a new click on the graph.
            gc.IdxSelected = -1;
            gc.IdxSwapL = -1;
            gc.IdxSwapR = -1;
            SwapL.Visibility = Visibility.Collapsed;
            SwapR.Visibility = Visibility.Collapsed;


            gc.InvalidateVisual();
        }

        private void SwapR_Click(object sender, RoutedEventArgs e)
        {
            if (gc.IdxSwapR < 0)
            {
                MessageBox.Show("SwapR button should not be clickable right now as IdxSwapR<0", "Critical Error (65892_B)");
                Environment.Exit(1);
            }

            gc.results.SwapTwoTides(gc.IdxSelected, gc.IdxSwapR);

            gc.IdxSelected = -1;
            gc.IdxSwapL = -1;
            gc.IdxSwapR = -1;
            SwapL.Visibility = Visibility.Collapsed;
            SwapR.Visibility = Visibility.Collapsed;

            gc.InvalidateVisual();
        }

        /// <summary>
        /// Hiding removed tides also drops any selection, because clicks are ignored while
        /// ShowRemoved is false and the swap buttons would otherwise stay active.
        /// </summary>
        private void ShowRemoved_Click(object sender, RoutedEventArgs e)
        {
            if (ShowRemovedCheckbox.IsChecked == true)
                gc.ShowRemoved = true;
            else
            {
                gc.IdxSelected = -1;
                gc.IdxSwapL = -1;
                gc.IdxSwapR = -1;
                SwapL.Visibility = Visibility.Collapsed;
                SwapR.Visibility = Visibility.Collapsed;

                gc.ShowRemoved = false;
            }
            gc.InvalidateVisual();
        }

        /// <summary>
        /// The checkbox state is copied to the canvas, which then redraws.
        /// </summary>
        private void SimpleView_Click(object sender, RoutedEventArgs e)
        {
            if (SimpleView.IsChecked == true)
                gc.SimpleView = true;
            else
                gc.SimpleView = false;
            gc.InvalidateVisual();
        }


    }
}
