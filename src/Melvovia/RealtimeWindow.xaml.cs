/*
 * Shows a live tide and moon display for one port in a WPF window. The constructor sets unit and
 * datum scaling, limits open windows through a static counter, checks and loads the arrow and moon
 * images, and runs two predictions from the current UTC day to four months ahead. One prediction
 * holds the high and low water events; the other holds heights at five-minute steps. The
 * constructor also finds the next high and low water. A one-second DispatcherTimer then refreshes
 * the clocks on every tick. Once per UTC minute, or after an alarm change, it recomputes the
 * interpolated height, advances the event indices, and picks the tide arrow, moon phase and
 * gradient background. ApplyAlarm_Click sets the thresholds that turn the gradient red, and
 * Window_Closed gives back the counter slot and stops the timer.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.IO;


namespace Melvovia
{
  /// <summary>
  /// Interaction logic for RealTimeWindow.xaml
  /// </summary>
  public partial class RealTimeWindow : Window
  {
    #region Private members

    /// <summary>
    /// Image objects for the arrows
    /// </summary>
    private BitmapImage bmp_HW;
    private BitmapImage bmp_LW;
    private BitmapImage bmp_Rise;
    private BitmapImage bmp_Fall;

    /// <summary>
    /// Image objects for the moon phases
    /// </summary>
    private BitmapImage bmp_moon1;
    private BitmapImage bmp_moon2;
    private BitmapImage bmp_moon3;
    private BitmapImage bmp_moon4;
    private BitmapImage bmp_moon5;
    private BitmapImage bmp_moon6;
    private BitmapImage bmp_moon7;
    private BitmapImage bmp_moon8;
    private BitmapImage bmp_moonX;

    /// <summary>
    /// a timer for updating the display every second
    /// </summary>
    private DispatcherTimer timer;

    /// <summary>
    /// predictions
    /// </summary>
    private CResults resultsHLW;
    /// <summary>
    /// Heights at fixed steps. The index arithmetic in both methods assumes that sample i lies i*5
    /// minutes after 00:00 of the IVLdd/IVLmm/IVLyy day.
    /// </summary>
    private CResults results5min;

    /// <summary>
    /// internal use in timetriggered function
    /// </summary>
    private int PrevMinute = -1;

    /// <summary>
    /// Indices into the resultsHLW arrays. Events alternate high and low, so each index moves
    /// forward by 2 to reach the next event of its kind.
    /// </summary>
    private int IdxNextHW;
    private int IdxNextLW;
    /// <summary>
    /// Event times packed as yyyyMMddHHmm digits in a long, so plain numeric comparison follows
    /// time order.
    /// </summary>
    private long IntDateNextHW;
    private long IntDateNextLW;
    /// <summary>
    /// unit switches
    /// </summary>
    private int units;
    /// <summary>
    /// 1 selects the main datum and 2 the secondary. Any other value ends the process in the
    /// constructor.
    /// </summary>
    private int dtm;
    /// <summary>
    /// Multiplied after datumshift is added, so predicted heights and datumshift are both in
    /// metres; 1.0 gives metres and 3.2808399 gives feet.
    /// </summary>
    private double unitscale;
    private double datumshift;
    private string datumname;
    private string unitname;

    /// <summary>
    ///  alarms
    /// </summary>
    private double HWalarmvalue = 99999.9;
    private double LWalarmvalue = -99999.9;
    /// <summary>
    /// Set by ApplyAlarm_Click so that the next tick recomputes within the same minute instead of
    /// waiting for the minute to change.
    /// </summary>
    private bool AlarmChanged;

    #endregion

    #region Constructor

    public RealTimeWindow(CPort port, string ProgramPath, int _units, int _dtm)
    {
      InitializeComponent();
      units = _units;
      dtm = _dtm;
      // Only 1 (metres) and 2 (feet) are accepted; anything else shows an error and exits the
      // whole process.
      if (units == 1)
      {
        unitscale = 1.0;
        unitname = "metres";
      }
      else if (units == 2)
      {
        unitscale = 3.2808399;
        unitname = "feet";
      }
      else
      {
        MessageBox.Show("Probelm with unitscale in RT Window", "Critical Error");
        System.Environment.Exit(1);
      }
      if (dtm == 1)
      {
        datumshift = 0.0;
        datumname = port.MainDatumName;
      }
      else if (dtm == 2)
      {
        datumshift = port.SecondaryDatumValue;
        datumname = port.SecondaryDatumName;
      }
      else
      {
        MessageBox.Show("Probelm with datums in RT Window", "Critical Error");
        System.Environment.Exit(1);
      }
      this.TextBlock14.Text = "All heights relative to\n" + datumname + "\nTime zone: " + port.TZoneString();

      // only open 3 realtime windows
      if (RealTimeWindow.HowManyOpen <= 2)
      {
        // Counts 0, 1 and 2 pass and are incremented, so a fourth window finds 3 and is marked not
        // showable; OKtoshow reports the outcome to whoever created the window.
        this.OKtoshow = true;
        RealTimeWindow.HowManyOpen++;
      }
      else
      {
        this.OKtoshow = false;
      }

      // file exists check
      if (!File.Exists(ProgramPath + "B1.png") ||
        !File.Exists(ProgramPath + "B2.png") ||
        !File.Exists(ProgramPath + "B3.png") ||
        !File.Exists(ProgramPath + "B4.png"))
      {
        // A missing arrow image ends the whole process here, before the BitmapImage loads below
        // could fail on it.
        MessageBox.Show("Image file missing (tide arrow) - try reinstalling the software.\n\nProgram will now close.",
          "Valnevan-4 Error",
          MessageBoxButton.OK, MessageBoxImage.Hand);
        System.Environment.Exit(1);
      }
      if (!File.Exists(ProgramPath + "M1T.png") ||
        !File.Exists(ProgramPath + "M2T.png") ||
        !File.Exists(ProgramPath + "M3T.png") ||
        !File.Exists(ProgramPath + "M4T.png") ||
        !File.Exists(ProgramPath + "M5T.png") ||
        !File.Exists(ProgramPath + "M6T.png") ||
        !File.Exists(ProgramPath + "M7T.png") ||
        !File.Exists(ProgramPath + "M8T.png") ||
        !File.Exists(ProgramPath + "MXT.png"))
      {
        MessageBox.Show("Image file missing (moon phase) - try reinstalling the software.\n\nProgram will now close.",
          "Valnevan-4 Error",
          MessageBoxButton.OK, MessageBoxImage.Hand);
        System.Environment.Exit(1);
      }

      // UriSource has to be set between BeginInit and EndInit; B3 is used for high water, B2 for
      // low water, B1 for rising and B4 for falling.
      bmp_HW = new BitmapImage();
      bmp_HW.BeginInit();
      bmp_HW.UriSource = new Uri(ProgramPath + "B3.png");
      bmp_HW.EndInit();

      bmp_LW = new BitmapImage();
      bmp_LW.BeginInit();
      bmp_LW.UriSource = new Uri(ProgramPath + "B2.png");
      bmp_LW.EndInit();

      bmp_Rise = new BitmapImage();
      bmp_Rise.BeginInit();
      bmp_Rise.UriSource = new Uri(ProgramPath + "B1.png");
      bmp_Rise.EndInit();

      bmp_Fall = new BitmapImage();
      bmp_Fall.BeginInit();
      bmp_Fall.UriSource = new Uri(ProgramPath + "B4.png");
      bmp_Fall.EndInit();

      bmp_moon1 = new BitmapImage();
      bmp_moon1.BeginInit();
      bmp_moon1.UriSource = new Uri(ProgramPath + "M1T.png");
      bmp_moon1.EndInit();

      bmp_moon2 = new BitmapImage();
      bmp_moon2.BeginInit();
      bmp_moon2.UriSource = new Uri(ProgramPath + "M2T.png");
      bmp_moon2.EndInit();

      bmp_moon3 = new BitmapImage();
      bmp_moon3.BeginInit();
      bmp_moon3.UriSource = new Uri(ProgramPath + "M3T.png");
      bmp_moon3.EndInit();

      bmp_moon4 = new BitmapImage();
      bmp_moon4.BeginInit();
      bmp_moon4.UriSource = new Uri(ProgramPath + "M4T.png");
      bmp_moon4.EndInit();

      bmp_moon5 = new BitmapImage();
      bmp_moon5.BeginInit();
      bmp_moon5.UriSource = new Uri(ProgramPath + "M5T.png");
      bmp_moon5.EndInit();

      bmp_moon6 = new BitmapImage();
      bmp_moon6.BeginInit();
      bmp_moon6.UriSource = new Uri(ProgramPath + "M6T.png");
      bmp_moon6.EndInit();

      bmp_moon7 = new BitmapImage();
      bmp_moon7.BeginInit();
      bmp_moon7.UriSource = new Uri(ProgramPath + "M7T.png");
      bmp_moon7.EndInit();

      bmp_moon8 = new BitmapImage();
      bmp_moon8.BeginInit();
      bmp_moon8.UriSource = new Uri(ProgramPath + "M8T.png");
      bmp_moon8.EndInit();

      bmp_moonX = new BitmapImage();
      bmp_moonX.BeginInit();
      bmp_moonX.UriSource = new Uri(ProgramPath + "MXT.png");
      bmp_moonX.EndInit();
      
      TextBlock1.Text = port.PortName;
      // Placeholder only. PrevMinute starts at -1 and cannot match any minute, so the first timer
      // tick replaces this text.
      TextBlock7.Text = "Tide Status will update in next 60 seconds";
      TextBlock7.FontSize = 14;
      TextBlock7.HorizontalAlignment = HorizontalAlignment.Center;

      // Do predictions
      int dd = System.DateTime.UtcNow.Day;
      int mm = System.DateTime.UtcNow.Month;
      int yyyy = System.DateTime.UtcNow.Year;
      int hour = System.DateTime.UtcNow.Hour;
      int minute = System.DateTime.UtcNow.Minute;
      // The predictions run from today to the 1st of the month four months ahead. For example,
      // month 10 gives 14, which wraps to month 2 of the next year.
      int endday = 1;
      int nextmonth = mm + 4;
      int nextyear = yyyy;
      if (nextmonth > 12)
      {
        nextmonth -= 12;
        nextyear++;
      }
      // Uses the same packed yyyyMMddHHmm layout as IntDateNextHW/LW, so it can be compared
      // directly with event times.
      long intdatenow = ((((yyyy * (long)100 + mm) * 100 + dd) * 100 + hour) * 100 + minute);
      
      port.Predict(EPredType.PRED_HLW, dd, mm, yyyy, endday, nextmonth, nextyear, 5, out resultsHLW);
      port.Predict(EPredType.PRED_INT, dd, mm, yyyy, endday, nextmonth, nextyear, 5, out results5min);
      // Without interval results the window cannot show a height. It is marked unshowable, the
      // counter is decremented, and the method returns before the timer is created, so nothing
      // ever ticks.
      if (results5min == null)
      {
        OKtoshow = false;
        if (timer != null)
          timer.Stop();
        HowManyOpen--;
        return;
      }

      long eventdate;
      // Finds the first event after now. Comparing its height with the following event decides
      // whether it is high or low water, and the other index becomes i+1, so a following event
      // must exist.
      for (int i = 0; i < resultsHLW.HLWcount; i++)
      {
        eventdate = (((resultsHLW.HLWyy[i] * 100L + resultsHLW.HLWmm[i]) * 100L + resultsHLW.HLWdd[i]) * 100L + resultsHLW.HLWhr[i]) * 100L + resultsHLW.HLWmn[i];
        if (intdatenow < eventdate)
        {
          if (resultsHLW.HLWz[i] > resultsHLW.HLWz[i + 1])
          {
            IdxNextHW = i;
            IdxNextLW = i + 1;
            IntDateNextHW = eventdate;
            IntDateNextLW = (((resultsHLW.HLWyy[i + 1] * 100L + resultsHLW.HLWmm[i + 1]) * 100L + resultsHLW.HLWdd[i + 1]) * 100L + resultsHLW.HLWhr[i + 1]) * 100L + resultsHLW.HLWmn[i + 1];
          }
          else
          {
            IdxNextLW = i;
            IdxNextHW = i + 1;
            IntDateNextLW = eventdate;
            IntDateNextHW = (((resultsHLW.HLWyy[i + 1] * 100L + resultsHLW.HLWmm[i + 1]) * 100L + resultsHLW.HLWdd[i + 1]) * 100L + resultsHLW.HLWhr[i + 1]) * 100L + resultsHLW.HLWmn[i + 1];
          }
          break;
        }
      }

      // Hours from 00:00 of the interval start to now, times 12, give the 5-minute sample at or
      // before now. For 10:37 on that day: (10.6167+0.001)*12 = 127.41, which truncates to 127,
      // the 10:35 sample. The 0.001 stops values like 0.49999 hours from truncating one step
      // short.
      int indexofnextmin = (int)((CPredict.HoursInInterval(results5min.IVLdd, results5min.IVLmm, results5min.IVLyy, 0, 0,
        dd, mm, yyyy, hour, minute) + 0.001) * 12);
      // Linear interpolation between neighbouring samples. At 10:37 the remainder is 2, so the
      // height is 0.4*z[128] + 0.6*z[127], weighting the 10:35 and 10:40 values.
      int remainder = minute % 5;
      double tidesoon = (((double)remainder / 5.0 * (double)results5min.IVLz[indexofnextmin + 1]) + ((1.0 - (double)remainder / 5.0) * (double)results5min.IVLz[indexofnextmin]) + datumshift) * unitscale;
      TextBlock5.Text = String.Format("Tidal Height: {0:0.00} {1}", tidesoon, unitname);

      double nexthighheight = (resultsHLW.HLWz[IdxNextHW] + datumshift) * unitscale;
      double nextlowheight = (resultsHLW.HLWz[IdxNextLW] + datumshift) * unitscale;
      string nexthightide = String.Format("{0:0.00} {1}", nexthighheight, unitname);
      string nexthightime = String.Format("{0:00}:{1:00}", resultsHLW.HLWhr[IdxNextHW], resultsHLW.HLWmn[IdxNextHW]);
      // Adds "(tomorrow)" whenever the event's day of month differs from today's UTC day.
      if (dd != resultsHLW.HLWdd[IdxNextHW])
      {
        nexthightime += " (tomorrow)";
      }
      string nextlowtide = String.Format("{0:0.00} {1}", nextlowheight, unitname);
      string nextlowtime = String.Format("{0:00}:{1:00}", resultsHLW.HLWhr[IdxNextLW], resultsHLW.HLWmn[IdxNextLW]);
      if (dd != resultsHLW.HLWdd[IdxNextLW])
      {
        nextlowtime += " (tomorrow)";
      }
      // The lower index is the sooner event, so it fills the upper row of the display.
      if (IdxNextHW < IdxNextLW)
      {
        TextBlock8.Text = "Next High Water";
        TextBlock9.Text = nexthightime;
        TextBlock10.Text = nexthightide;
        TextBlock11.Text = "Next Low Water";
        TextBlock12.Text = nextlowtime;
        TextBlock13.Text = nextlowtide;
      }
      else
      {
        TextBlock8.Text = "Next Low Water";
        TextBlock9.Text = nextlowtime;
        TextBlock10.Text = nextlowtide;
        TextBlock11.Text = "Next High Water";
        TextBlock12.Text = nexthightime;
        TextBlock13.Text = nexthightide;
      }

      // Start System Timer
      timer = new DispatcherTimer();
      // A DispatcherTimer raises Tick on the UI thread, so the handler can set controls directly.
      timer.Interval = TimeSpan.FromSeconds(1);
      timer.Tick += new EventHandler(this.TimerTriggeredFunction);
      timer.Start();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// TimerTriggered Function - a method that will run every second
    /// </summary>
    private void TimerTriggeredFunction(object sender, EventArgs e)
    {
      // Clocks and date update on every tick; the tide work further down runs at most once per
      // minute.
      TextBlock2.Text = "Local: " + System.DateTime.Now.ToLongTimeString();
      TextBlock2b.Text = "UTC: " + System.DateTime.UtcNow.ToLongTimeString();
      TextBlock3.Text = System.DateTime.Now.DayOfWeek.ToString();
      TextBlock4.Text = System.DateTime.Now.ToLongDateString();

      int localday = System.DateTime.Now.Day;
      int localhour = System.DateTime.Now.Hour;

      int utcday = System.DateTime.UtcNow.Day;
      int utcmonth = System.DateTime.UtcNow.Month;
      int utcyear = System.DateTime.UtcNow.Year;
      int utchour = System.DateTime.UtcNow.Hour;
      int utcminute = System.DateTime.UtcNow.Minute;

      // A differing day or hour means local time is offset from UTC. The label then says DST
      // adjusted when daylight saving is in effect; otherwise it says local time equals UTC.
      if ((utcday != localday) || (utchour != localhour))
      {
        if (System.DateTime.Now.IsDaylightSavingTime())
        {
          this.TextBlock14.Text = "All heights relative to\n" + datumname + "\nLocal Time DST adjusted";
        }
        else
        {
          this.TextBlock14.Text = "All heights relative to\n" + datumname + "\nLocal Time = UTC";
        }
      }
      else
      {
        this.TextBlock14.Text = "All heights relative to\n" + datumname + "\nLocal Time = UTC";
      }
      // Skips the tide work within the same UTC minute, unless an alarm change has forced a
      // recompute.
      if (utcminute == PrevMinute && !AlarmChanged)
      {
        return;
      }
      PrevMinute = utcminute;
      AlarmChanged = false;

      int indexofnextmin = (int)((CPredict.HoursInInterval(results5min.IVLdd, results5min.IVLmm, results5min.IVLyy, 0, 0,
        utcday, utcmonth, utcyear, utchour, utcminute) + 0.001) * 12);
      int remainder = utcminute % 5;
      // Kept in raw prediction units, without datum or scale, because the colour ratio below
      // compares it with raw HLWz values.
      double tidesoon = (double)remainder / 5.0 * (double)results5min.IVLz[indexofnextmin + 1] + (1.0 - (double)remainder / 5.0) * (double)results5min.IVLz[indexofnextmin];
      double tidesoonu = (tidesoon + datumshift) * unitscale;
      TextBlock5.Text = String.Format("Tidal Height: {0:0.00} {1}", tidesoonu, unitname);

      bool AlarmMessageDisplayed = false;
      // The alarm compares the converted height (chosen units and datum) with the thresholds; a
      // crossing only recolours the gradient below.
      if (tidesoonu > HWalarmvalue || tidesoonu < LWalarmvalue)
      {
        AlarmMessageDisplayed = true;
      }

      // Packs the current UTC time in the same digit layout as IntDateNextHW/LW.
      long UnixNow = ((((utcyear * (long)100) + utcmonth) * 100 + utcday) * 100 + utchour) * 100 + utcminute;
      // Once now reaches the next high water, it steps two events ahead to the following high. The
      // else-if advances at most one index per recompute, and the next minute catches up with the
      // other.
      if (UnixNow >= IntDateNextHW)
      {
        // advance predictions
        IdxNextHW += 2;
        IntDateNextHW = (((resultsHLW.HLWyy[IdxNextHW] * 100L + resultsHLW.HLWmm[IdxNextHW]) * 100L + resultsHLW.HLWdd[IdxNextHW]) * 100L + resultsHLW.HLWhr[IdxNextHW]) * 100L + resultsHLW.HLWmn[IdxNextHW];
      }
      else if (UnixNow >= IntDateNextLW)
      {
        IdxNextLW += 2;
        IntDateNextLW = (((resultsHLW.HLWyy[IdxNextLW] * 100L + resultsHLW.HLWmm[IdxNextLW]) * 100L + resultsHLW.HLWdd[IdxNextLW]) * 100L + resultsHLW.HLWhr[IdxNextLW]) * 100L + resultsHLW.HLWmn[IdxNextLW];
      }
      double nexthighheight = (resultsHLW.HLWz[IdxNextHW] + datumshift) * unitscale;
      double nextlowheight = (resultsHLW.HLWz[IdxNextLW] + datumshift) * unitscale;
      string nexthightide = String.Format("{0:0.00} {1}", nexthighheight, unitname);
      string nexthightime = String.Format("{0:00}:{1:00}  UTC", resultsHLW.HLWhr[IdxNextHW], resultsHLW.HLWmn[IdxNextHW]);
      if (utcday != resultsHLW.HLWdd[IdxNextHW])
      {
        nexthightime += " (tomorrow)";
      }
      string nextlowtide = String.Format("{0:0.00} {1}", nextlowheight, unitname);
      string nextlowtime = String.Format("{0:00}:{1:00}  UTC", resultsHLW.HLWhr[IdxNextLW], resultsHLW.HLWmn[IdxNextLW]);
      if (utcday != resultsHLW.HLWdd[IdxNextLW])
      {
        nextlowtime += " (tomorrow)";
      }

      bool EventIsHW;
      double hrstoNextEvent;
      // The sooner event decides the tide direction, and hrstoNextEvent is the number of hours
      // until it.
      if (IdxNextHW < IdxNextLW)
      {
        TextBlock8.Text = "Next High Water";
        TextBlock9.Text = nexthightime;
        TextBlock10.Text = nexthightide;
        TextBlock11.Text = "Next Low Water";
        TextBlock12.Text = nextlowtime;
        TextBlock13.Text = nextlowtide;
        EventIsHW = true;
        hrstoNextEvent = CPredict.HoursInInterval(utcday, utcmonth, utcyear, utchour, utcminute,
          resultsHLW.HLWdd[IdxNextHW], resultsHLW.HLWmm[IdxNextHW], resultsHLW.HLWyy[IdxNextHW], resultsHLW.HLWhr[IdxNextHW], resultsHLW.HLWmn[IdxNextHW]);
      }
      else
      {
        TextBlock8.Text = "Next Low Water";
        TextBlock9.Text = nextlowtime;
        TextBlock10.Text = nextlowtide;
        TextBlock11.Text = "Next High Water";
        TextBlock12.Text = nexthightime;
        TextBlock13.Text = nexthightide;
        EventIsHW = false;
        hrstoNextEvent = CPredict.HoursInInterval(utcday, utcmonth, utcyear, utchour, utcminute,
          resultsHLW.HLWdd[IdxNextLW], resultsHLW.HLWmm[IdxNextLW], resultsHLW.HLWyy[IdxNextLW], resultsHLW.HLWhr[IdxNextLW], resultsHLW.HLWmn[IdxNextLW]);
      }

      if (EventIsHW)
      {
        // More than an hour away shows the rising or falling arrow; within the last hour the
        // approaching icon is shown instead.
        if (hrstoNextEvent > 1.0)
        {
          Img.Source = bmp_Rise;
          TextBlock7.FontSize = 28;
          TextBlock7.Text = "Rising Tide (coming in)";
        }
        else
        {
          Img.Source = bmp_HW;
          TextBlock7.FontSize = 28;
          TextBlock7.Text = "Approaching High Water";
        }
      }
      else
      {
        if (hrstoNextEvent > 1.0)
        {
          Img.Source = bmp_Fall;
          TextBlock7.FontSize = 28;
          TextBlock7.Text = "Falling Tide (going out)";
        }
        else
        {
          Img.Source = bmp_LW;
          TextBlock7.FontSize = 28;
          TextBlock7.Text = "Approaching Low Water";
        }
      }

      CMoonPhase mp = new CMoonPhase();

      int year = utcyear;
      int month = utcmonth;
      int day = utcday;
      int hour = utchour;
      int minute = utcminute;

      int year2 = utcyear;
      int month2 = utcmonth;
      int day2 = utcday;
      int hour2 = utchour;
      int minute2 = utcminute;

      // Shifting by -1440 and +1440 minutes gives yesterday and tomorrow in UTC.
      CPredict.IncrementDayCounters(ref year2, ref month2, ref day2, ref hour2, ref minute2, -1440);

      CPredict.IncrementDayCounters(ref year, ref month, ref day, ref hour, ref minute, 1440);

      int phase = -1;

      // A nonzero result marks a principal phase on that day. Today, yesterday and tomorrow are
      // checked in that order, and the first hit wins.
      int p1 = mp.MoonPhaseCheck(utcday, utcmonth, utcyear);
      int p2 = mp.MoonPhaseCheck(day2, month2, year2);
      int p3 = mp.MoonPhaseCheck(day, month, year);

      if (p1 != 0)
        phase = p1;
      else if (p2 != 0)
        phase = p2;
      else if (p3 != 0)
        phase = p3;
      else
      {
        // With no principal phase within a day, the code walks back from yesterday up to 12 more
        // days. The first principal phase found selects the phase between it and the next one (1
        // gives 12, 2 gives 23, and so on); if none is found, phase stays 0.
        phase = 0;
        for (int i = 0; i < 12; i++)
        {
          CPredict.IncrementDayCounters(ref year2, ref month2, ref day2, ref hour2, ref minute2, -1440);

          p2 = mp.MoonPhaseCheck(day2, month2, year2);
          if (p2 != 0)
          {
            if (p2 == 1)
            {
              phase = 12; break;
            }
            if (p2 == 2)
            {
              phase = 23; break;
            }
            if (p2 == 3)
            {
              phase = 34; break;
            }
            if (p2 == 4)
            {
              phase = 41; break;
            }
          }
        }
      }

      // Principal phases use the odd-numbered images and the phases between them use the
      // even-numbered images; phase 0 shows the fallback image.
      if (phase == 1)
      {
        ImgMoon.Source = bmp_moon1;
        TextBlock6.Text = "New Moon";
      }
      if (phase == 2)
      {
        ImgMoon.Source = bmp_moon3;
        TextBlock6.Text = "First Quarter";
      }
      if (phase == 3)
      {
        ImgMoon.Source = bmp_moon5;
        TextBlock6.Text = "Full Moon";
      }
      if (phase == 4)
      {
        ImgMoon.Source = bmp_moon7;
        TextBlock6.Text = "Third Moon";
      }
      if (phase == 12)
      {
        ImgMoon.Source = bmp_moon2;
        TextBlock6.Text = "Waxing Crescent";
      }
      if (phase == 23)
      {
        ImgMoon.Source = bmp_moon4;
        TextBlock6.Text = "Waxing Gibbous";
      }
      if (phase == 34)
      {
        ImgMoon.Source = bmp_moon6;
        TextBlock6.Text = "Waning Gibbous";
      }
      if (phase == 41)
      {
        ImgMoon.Source = bmp_moon8;
        TextBlock6.Text = "Waning Crescent";
      }
      if (phase == 0)
      {
        ImgMoon.Source = bmp_moonX;
        TextBlock6.Text = "Can't Compute";
      }

      // Colourscale
      double AmplitudeCurrentEvent, TimeRatio;
      // When heading for high water, the low just passed is IdxNextLW-2, because the next low
      // comes after the next high. When falling, the high just passed is IdxNextHW-2. Near the
      // start of the list the upcoming pair is used instead.
      if (EventIsHW)
      {
        if (IdxNextLW >= 2)
        {
          AmplitudeCurrentEvent = (resultsHLW.HLWz[IdxNextHW] - resultsHLW.HLWz[IdxNextLW - 2]);
          nextlowheight = resultsHLW.HLWz[IdxNextLW - 2];
        }
        else
        {
          AmplitudeCurrentEvent = (resultsHLW.HLWz[IdxNextHW] - resultsHLW.HLWz[IdxNextLW]);
          nextlowheight = resultsHLW.HLWz[IdxNextLW];
        }
      }
      else
      {
        if (IdxNextHW >= 2)
        {
          AmplitudeCurrentEvent = (resultsHLW.HLWz[IdxNextHW - 2] - resultsHLW.HLWz[IdxNextLW]);
          nextlowheight = resultsHLW.HLWz[IdxNextLW];
        }
        else
        {
          AmplitudeCurrentEvent = (resultsHLW.HLWz[IdxNextHW] - resultsHLW.HLWz[IdxNextLW]);
          nextlowheight = resultsHLW.HLWz[IdxNextLW];
        }
      }
      // The fraction of the way from low to high water, in raw units. For example, low 1.0, high
      // 4.0 and height 2.5 give 0.5.
      TimeRatio = (tidesoon - nextlowheight) / AmplitudeCurrentEvent;
      // Runs from 0.845 at low water to 0.41 at high water. The gradient goes top to bottom, so
      // the water colour boundary rises up the panel as the tide comes in; a ratio of 0.5 gives
      // 0.6275.
      double pointhi = 0.845 - 0.435 * TimeRatio;
      // Stops at pointhi±0.015 make a narrow band between light cyan and the water colour.
      double pointdiff = 0.015;
      System.Windows.Media.Color startblue = new System.Windows.Media.Color();
      startblue.R = 30; startblue.G = 94; startblue.B = 188; startblue.A = 255;
      System.Windows.Media.Color lowtidecolour, hightidecolour;
      if (AlarmMessageDisplayed)
      {
        lowtidecolour = System.Windows.Media.Colors.Red;
        hightidecolour = System.Windows.Media.Colors.DarkRed;
      }
      else
      {
        lowtidecolour = System.Windows.Media.Colors.CornflowerBlue;
        hightidecolour = startblue;
      }
      System.Windows.Media.LinearGradientBrush lgb = new System.Windows.Media.LinearGradientBrush();
      lgb.StartPoint = new System.Windows.Point(0.0, 0.0);
      lgb.EndPoint = new System.Windows.Point(0.0, 1.0);
      lgb.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.White, 0.0));
      lgb.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.LightCyan, pointhi - pointdiff));
      lgb.GradientStops.Add(new System.Windows.Media.GradientStop(lowtidecolour, pointhi + pointdiff));
      lgb.GradientStops.Add(new System.Windows.Media.GradientStop(hightidecolour, 1.0));
      SP1.Background = lgb;
    }

    #endregion

    #region Public Methods & Members

    /// <summary>
    /// Shared by every RealTimeWindow. It is incremented in the constructor and decremented in
    /// Window_Closed.
    /// </summary>
    public static int HowManyOpen = 0;

    /// <summary>
    /// Ok to show (maximum 3)
    /// </summary>
    public bool OKtoshow = false;

    /// <summary>
    /// a method to test if too many windows
    /// </summary>
    public static int HowManyWindows()
    {
      return HowManyOpen;
    }
    #endregion

    private void Window_Closed(object sender, EventArgs e)
    {
      // Frees one slot in the shared window count and stops the per-second refresh.
      RealTimeWindow.HowManyOpen--;
      timer.Stop();
    }

    private void ApplyAlarm_Click(object sender, RoutedEventArgs e)
    {
      // Both fields empty clears both alarms back to the sentinels. AlarmChanged makes the next
      // tick recolour at once.
      if (HWlevel.Text == "" && LWlevel.Text == "")
      {
        AlarmIconOff.Visibility = Visibility.Visible;
        AlarmIconOn.Visibility = Visibility.Collapsed;
        HWalarmvalue = 99999.9;
        LWalarmvalue = -99999.9;
        AlarmChanged = true;
        return;
      }
      try
      {
        if (HWlevel.Text != "")
          HWalarmvalue = Convert.ToDouble(HWlevel.Text);
        else
          HWalarmvalue = 99999.9;
        if (LWlevel.Text != "")
          LWalarmvalue = Convert.ToDouble(LWlevel.Text);
        else
          LWalarmvalue = -99999.9;
      }
      catch
      {
        // Any parse failure clears both thresholds and both fields, leaving no alarm active.
        HWalarmvalue = 99999.9;
        LWalarmvalue = -99999.9;
        MessageBox.Show("Set the alarm value to the height in metres that will trigger the alarm");
        AlarmIconOff.Visibility = Visibility.Visible;
        AlarmIconOn.Visibility = Visibility.Collapsed;
        HWlevel.Text = ""; LWlevel.Text = "";
        AlarmChanged = true;
        return;
      }
      AlarmIconOff.Visibility = Visibility.Collapsed;
      AlarmIconOn.Visibility = Visibility.Visible;
      // Forces the next tick to re-evaluate the height against the new thresholds within the
      // current minute.
      AlarmChanged = true;
    }
  }
}
