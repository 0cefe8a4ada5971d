/*
 * Holds one tide prediction result for a port: port metadata (datums, time zone, position),
 * display formatting codes, and either parallel arrays of high/low water times and heights or a
 * fixed-interval height series. Extra tides are marked by subtracting 100 from their day field.
 * CopyIntoAllArrays snapshots the arrays into the allHLW copies with a deletion flag,
 * RemoveNullPreds then compacts the visible arrays, and FillIndexSyncArray maps each visible tide
 * back to its snapshot entry so SwapTwoTides can exchange them. CountMaxPerDay flags half-days
 * holding two tides of one type, and FudgeAMPM nudges such tides across midnight or midday and
 * then recounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melvovia
{
    /// <summary>
    /// Every array is public and sized by the caller or by the copy methods, so the count fields,
    /// not array lengths, mark how much data is valid.
    /// </summary>
    public class CResults
    {
        //--------------------------------------------------------------
        // Section: Variables
        //--------------------------------------------------------------

        //
        // Overall array controls
        //
        public EPredType initialised;           // Has arrays been created? 
        /// <summary>
        /// Most methods test this, not initialised, to decide whether the HLW or IVL arrays hold
        /// data; it is left UNDEFINED by the constructors and must be set by the caller after
        /// filling.
        /// </summary>
        public EPredType stored;                // What was stored in calculation?  PRED_HLW, PRED_HW, PRED_LW or PRED_INT
        public string META_portname;            // Port name (straight from QRef)
        public string META_primaryDatumName;    // usually "LAT", can also be "MSL" or "AOD", but can be any string
        public string META_secondaryDatumName;  // usually "CD", but could be any string, or could be string "XXX" to indicate nothing is in use.
        public double META_secondaryDatumValue; // usually the CD value from the dab, but can be zero, postive or negative.  If name is "XXX" then set -999.9
        public double META_timeZoneValue;       // number of decimal hours... 0 = UTC, 1 = UTC+1, 5.5 UTC+5:30, -4 = UTC-4.. etc.
        public bool META_adjustedforBST;

        public string META_longportname; // The hydro long name of port
        public int META_latdeg;
        public int META_latmin;
        public char META_latNS; // N or S
        public int META_lngdeg;
        public int META_lngmin;
        public char META_lngEW; // E or W

        //
        // HLW arrays (can also be used for HW and LW data)
        //
        public int HLWsize;     // number of elements allocated in array (fixed after creation)
        /// <summary>
        /// Methods shrink this in place when they compact the arrays; the arrays keep their
        /// allocated length.
        /// </summary>
        public int HLWcount;    // number of elements in array that have valid contents.
        public int HLWmaxperday;
        /// <summary>
        /// A value below zero marks a tide for removal: AnalysePrediction and AnalysePrediction2
        /// subtract 100, so day 14 becomes -86, and CopyIntoAllArrays and RemoveNullPreds rely on
        /// that sign.
        /// </summary>
        public int[] HLWdd;
        public int[] HLWmm;
        public int[] HLWyy;
        public int[] HLWhr;
        public int[] HLWmn;
        public double[] HLWz; // water height in metres w.r.to primary datum (could be "LAT", "MSL" or "AOD"), but NOT adjusted to hard datum.
        public double[] HLWhours; // hours since 00:00 day 1 of port local time.
        public int[] HLWallidx; // can be empty - will usually be a list of integers starting from 0.  Length will be equal to HLWcount.

        //
        // added for Complex Tide Removal
        //
        public int allHLWcount;
        /// <summary>
        /// The allHLW arrays are a snapshot of the HLW arrays taken by CopyIntoAllArrays, keeping
        /// removed tides with allHLWdel set, so a removed tide can later be swapped back in.
        /// </summary>
        public int allHLWmaxperday;
        public int[] allHLWdd;
        public int[] allHLWmm;
        public int[] allHLWyy;
        public int[] allHLWhr;
        public int[] allHLWmn;
        public double[] allHLWz; // water height in metres w.r.to primary datum (could be "LAT", "MSL" or "AOD"), but NOT adjusted to hard datum.
        public bool[] allHLWdel; // If True - item should be ignored. If false it could be used.

        //
        // IVL arrays (used for Intervals Data - but also Level Height/single water height datum calcs.
        //
        public int IVLsize = 0;          // number of elements allocated in array (fixed after creation)
        /// <summary>
        /// IVLz[i] lies i * IVLinterval minutes after the start time held in the IVL date fields.
        /// </summary>
        public int IVLcount = 0;         // number of elements in array that have valid contents.
        public int IVLinterval = 0;      // = 1,2,3,4,5,6,10,12,15,20,30 or 60
        public int IVLdd = 0;           // date of first entry in IVL array (always zeroth element)
        public int IVLmm = 0;           // month of first entry in IVL array (always zeroth element)
        public int IVLyy = 0;           // year of first entry in IVL array (always zeroth element)
        public int IVLhr = 0;           // hour of first entry in IVL array (always zeroth element)
        public int IVLmn = 0;           // minute of first entry in IVL array (always zeroth element)
        public double[] IVLz;

        //
        // Formatting Codes
        //
        public int FMTdatum;        // -1 = unset
        public int FMTunits;        // -1 = unset
        public int FMTprecision;    // -1 = unset
        public int FMTextra;        // -1 = unset  Bit 1 - Question Mark List Data?
                                    //             Bit 2 - Apply Time Zone?   (0 = NO, 1 = YES)
                                    //             Bit 3 - Fit Single Key?    (0 = NO, 1 = YES)
                                    //             Bit 4 - HWOnly             (0 = NO, 1 = YES)
                                    //             Bit 5 - LWOnly             (0 = NO, 1 = YES)
                                    //             Bit 6 - include times after midnight  0 = no, 1 = yes
                                    //             Bit 7 - Tabular Mode       0 = no, 1 = yes
                                    //             Bit 8 - CSV Mode           0 = No (therefore Excel) 1 = yes.

        //
        // For Slot View data adjustment...
        //
        public bool slotDataAdjusted;
        /// <summary>
        /// slotIssueIndex and slotIssueType are parallel lists rebuilt by CountMaxPerDay: an index
        /// into the HLW arrays and a code 1 to 4 for a second HW before noon, HW after noon, LW
        /// before noon or LW after noon on the same day.
        /// </summary>
        public bool slotDataAdjustFail;
        public List<int> slotIssueIndex = new List<int>();
        public List<int> slotIssueType = new List<int>();

        //--------------------------------------------------------------
        // Section: Properties
        //--------------------------------------------------------------

        public string META_timeZoneName
        {
            // Formats the offset as a sign followed by hhmm, or "UTC" when it is within 0.001 of
            // zero.
            get
            {
                if (Math.Abs(META_timeZoneValue) < 0.001) return "UTC";

                int hours;
                int minutes;

                if (META_timeZoneValue > 0.0)
                {
                    // The small scale factors lift values that fall just short of a whole number
                    // before truncation; 5.5 gives hours 5 and minutes (int)(0.5 * 60.002) = 30,
                    // so "+0530".
                    hours = (int)Math.Abs(META_timeZoneValue * 1.0001);
                    minutes = (int)Math.Abs((META_timeZoneValue - hours) * 60.002);
                    return "+" + String.Format("{0:00}", hours) + String.Format("{0:00}", minutes);
                }

                // For a negative offset the hours are taken from the absolute value and the
                // fraction is found by adding them back: -3.5 gives hours 3 and minutes |(-3.5 +
                // 3) * 60.002| = 30, so "-0330".
                hours = (int)Math.Abs(META_timeZoneValue * 1.0001);
                minutes = (int)Math.Abs((META_timeZoneValue + hours) * 60.002);
                return "-" + String.Format("{0:00}", hours) + String.Format("{0:00}", minutes);
            }
        }

        /// <summary>
        /// Appends " (+DST)" to the zone name when the times were adjusted for summer time.
        /// </summary>
        public string META_timeZoneNameFull
        {
            get
            {
                string zz = META_timeZoneName;
                if (META_adjustedforBST) zz += " (+DST)";
                return zz;
            }
        }

        /// <summary>
        /// Like META_timeZoneNameFull but gives "UTC/DST" for zero offset and " / DST adjusted"
        /// otherwise.
        /// </summary>
        public string META_timeZoneNameFull2
        {
            get
            {
                string zz = META_timeZoneName;
                if (META_adjustedforBST)
                {
                    if (zz == "UTC") zz += "/DST";
                    else zz += " / DST adjusted";
                }
                return zz;
            }
        }

        /// <summary>
        /// Same as META_timeZoneNameFull2 except that zero offset with the adjustment reads
        /// "UTC/BST".
        /// </summary>
        public string META_timeZoneNameFull2b
        {
            get
            {
                string zz = META_timeZoneName;
                if (META_adjustedforBST)
                {
                    if (zz == "UTC") zz += "/BST";
                    else zz += " / DST adjusted";
                }
                return zz;
            }
        }

        /// <summary>
        /// A latitude degree above 90 means no position is known and yields an empty string;
        /// otherwise 50°7'N 1°5'W reads "50° 07' N ; 01° 05' W".
        /// </summary>
        public string META_location
        {
            get
            {
                if (META_latdeg <= 90)
                {
                    return String.Format("{0:00}° {1:00}' {2} ; {3:00}° {4:00}' {5}", META_latdeg, META_latmin, META_latNS, META_lngdeg, META_lngmin, META_lngEW);
                }
                return "";
            }
        }

        /// <summary>
        /// Same test as META_location, with "Lat" and "Long" labels and wider spacing.
        /// </summary>
        public string META_location2
        {
            get
            {
                if (META_latdeg > 90) return "";
                return String.Format("Lat  {0:00}° {1:00}' {2}   Long  {3:00}° {4:00}' {5}", META_latdeg, META_latmin, META_latNS, META_lngdeg, META_lngmin, META_lngEW);
            }
        }

        /// <summary>
        /// Uses the same over-90 latitude test as the two location strings.
        /// </summary>
        public bool META_haslocation
        {
            get
            {
                if (META_latdeg > 90) return false;
                return true;
            }
        }

        //--------------------------------------------------------------
        // Section: Construction
        //--------------------------------------------------------------

        public CResults()
        {
            // Everything starts empty; the format codes use -1 for unset, and no arrays exist
            // until a sized constructor or a copy method makes them.
            initialised = EPredType.UNDEFINED;
            stored = EPredType.UNDEFINED;
            META_portname = "";
            META_primaryDatumName = "";
            META_secondaryDatumName = "";
            META_secondaryDatumValue = 0;
            META_timeZoneValue = 0;
            META_adjustedforBST = false;

            IVLsize = 0;
            IVLcount = 0;
            IVLz = null;

            HLWsize = 0;
            HLWcount = 0;
            HLWdd = null;
            HLWmm = null;
            HLWyy = null;
            HLWhr = null;
            HLWmn = null;
            HLWz = null;
            HLWhours = null;

            allHLWcount = 0;
            allHLWdd = null;
            allHLWmm = null;
            allHLWyy = null;
            allHLWhr = null;
            allHLWmn = null;
            allHLWz = null;
            allHLWdel = null;

            FMTdatum = -1;
            FMTunits = -1;
            FMTprecision = -1;

            slotDataAdjusted = false;
            slotDataAdjustFail = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor, then allocates arrays for one result kind;
        /// PRED_UNDEF or a negative size leaves an empty object.
        /// </summary>
        public CResults(EPredType type, int size) : this()
        {
            if (type == EPredType.PRED_UNDEF) return;
            if (size < 0) return;

            switch (type)
            {
                case EPredType.PRED_HLW:
                case EPredType.PRED_HW:
                case EPredType.PRED_LW:

                    // HW-only and LW-only results share the HLW layout, so all three record
                    // PRED_HLW as the allocated kind. HLWhours is not allocated here;
                    // ComputeHLWhours builds it later.
                    initialised = EPredType.PRED_HLW;
                    HLWsize = size;
                    HLWdd = new int[size];
                    HLWmm = new int[size];
                    HLWyy = new int[size];
                    HLWhr = new int[size];
                    HLWmn = new int[size];
                    HLWz = new double[size];
                    break;
                case EPredType.PRED_INT:

                    initialised = EPredType.PRED_INT;
                    IVLsize = size;
                    IVLz = new double[size];
                    break;
            }


        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so fields it does not assign keep
        /// language defaults: null HLW arrays, zero counts and a zero stored value.
        /// </summary>
        public CResults(CResults res, int _IVLsize = 0) // copy contructor
        {
            META_portname = res.META_portname;
            META_primaryDatumName = res.META_primaryDatumName;
            META_secondaryDatumName = res.META_secondaryDatumName;
            META_secondaryDatumValue = res.META_secondaryDatumValue;
            META_timeZoneValue = res.META_timeZoneValue;
            // The summer-time flag is not carried over and starts false in the copy.
            META_adjustedforBST = false;

            META_longportname = res.META_longportname; // The hydro long name of port
            META_latdeg = res.META_latdeg;
            META_latmin = res.META_latmin;
            META_latNS = res.META_latNS; // N or S
            META_lngdeg = res.META_lngdeg;
            META_lngmin = res.META_lngmin;
            META_lngEW = res.META_lngEW; // E or W

            FMTdatum = res.FMTdatum;
            FMTextra = res.FMTextra;
            FMTprecision = res.FMTprecision;
            FMTunits = res.FMTunits;

            // A positive size gives the copy an empty interval array of that length; the caller
            // fills IVLz and sets IVLcount and stored.
            if (_IVLsize > 0)
            {
                initialised = EPredType.PRED_INT;
                IVLsize = _IVLsize;
                IVLz = new double[_IVLsize];
            }
        }

        //--------------------------------------------------------------
        // Section: Methods
        //--------------------------------------------------------------
        public static int SpaceNeeded(EPredType type, int sdd, int smm, int syy, int edd, int emm, int eyy, int intval = 0)
        {
            // Returns -1 for an undefined type or for an interval outside the allowed minute steps
            // that divide an hour.
            if (type == EPredType.PRED_UNDEF) return -1;
            if (type == EPredType.PRED_INT)
            {
                if (intval != 1 &&
                    intval != 2 &&
                    intval != 3 &&
                    intval != 4 &&
                    intval != 5 &&
                    intval != 6 &&
                    intval != 10 &&
                    intval != 12 &&
                    intval != 15 &&
                    intval != 20 &&
                    intval != 30 &&
                    intval != 60) return -1;
            }

            int space = 0;
            // Both sizes derive from this count: for high/low water, 168 gives 168 / 2 + 10 = 94
            // slots, and for intervals, 24 at a 10 minute step gives 24 * 60 / 10 = 144 slots.
            int diff = CPredict.NumHoursInInterval(sdd, smm, syy, edd, emm, eyy);

            if (type == EPredType.PRED_HLW ||
                type == EPredType.PRED_HW ||
                type == EPredType.PRED_LW)
            {
                space = diff / 2 + 10;
            }
            else if (type == EPredType.PRED_INT)
            {
                space = (int)(diff * 60.0 / (intval));
            }
            else
            {
                space = -1;
            }

            return space;
        }

        public string CreateLongDatumStatement() // creates a string to describle the current datum.
        {
            string zz = "";
            string t;
            double h;

            // A secondary value in the narrow band around -999.9, or the name "XXX", means no
            // secondary datum, so only the primary name is shown.
            if ((META_secondaryDatumValue < -999.89 && META_secondaryDatumValue > -999.91) || META_secondaryDatumName == "XXX")
            {
                zz = META_primaryDatumName;
            }
            else if (FMTdatum == (int)EFormatDatum.FMT_DATUM_PRIMARY)
            {
                // Heights are relative to the primary datum, so a negative secondary value means
                // the secondary datum lies below it: -2.5 gives "LAT : 2.50 metres below CD".
                if (META_secondaryDatumValue < 0.0)
                {
                    t = "below ";
                    h = -META_secondaryDatumValue;
                }
                else
                {
                    t = "above ";
                    h = META_secondaryDatumValue;
                }

                string u;
                if (FMTunits == (int)EFormatUnits.FMT_UNITS_FEET)
                {
                    // Metres are converted to feet with 3.28084, so 1.0 m prints as 3.28 feet.
                    h *= 3.28084;
                    u = " feet ";
                }
                else
                {
                    u = " metres ";
                }

                zz = META_primaryDatumName + " : " + String.Format("{0:0.00}", h) + u + t + META_secondaryDatumName;
            }
            else if (FMTdatum == (int)EFormatDatum.FMT_DATUM_SECONDARY)
            {
                // Heights are relative to the secondary datum, so the sense flips: -2.5 gives "CD
                // : 2.50 metres above LAT". If FMTdatum matches neither mode the result stays
                // empty.
                if (META_secondaryDatumValue < 0.0)
                {
                    t = "above ";
                    h = -META_secondaryDatumValue;
                }
                else
                {
                    t = "below ";
                    h = META_secondaryDatumValue;
                }

                string u;
                if (FMTunits == (int)EFormatUnits.FMT_UNITS_FEET)
                {
                    h *= 3.28084;
                    u = " feet ";
                }
                else
                {
                    u = " metres ";
                }

                zz = META_secondaryDatumName + " : " + String.Format("{0:0.00}", h) + u + t + META_primaryDatumName;
            }
            return zz;
        }

        /// <summary>
        /// Finds the largest number of tides on one day for the visible and snapshot arrays, then
        /// rebuilds the slot issue lists that FudgeAMPM consumes.
        /// </summary>
        public void CountMaxPerDay()
        {
            // The lists are cleared first so that every path, including the early returns, leaves
            // no stale issues.
            slotIssueIndex.Clear();
            slotIssueType.Clear();

            if (stored != EPredType.PRED_HLW && stored != EPredType.PRED_HW && stored != EPredType.PRED_LW)
            {
                HLWmaxperday = -1;
                allHLWmaxperday = -1;
                return;
            };

            //
            //  Special case of very small number of tides
            //
            if (HLWcount < 2)
            {
                // With fewer than two tides nothing can be compared; the snapshot maximum is set
                // to 0 whatever allHLWcount holds.
                HLWmaxperday = HLWcount;
                allHLWmaxperday = 0;
                return;
            }

            //
            // Count per day
            //
            int maxperday = 0;
            int currperday = 1;
            // Counts runs of equal day numbers, so the arrays must be in time order; days
            // 5,5,5,6,6 give 3. The check on the last index closes the final run, which has no
            // later day change.
            int currdd = HLWdd[0];

            for (int i = 1; i < HLWcount; i++)
            {
                if (HLWdd[i] == currdd)
                {
                    currperday++;
                }
                else
                {
                    if (currperday > maxperday) maxperday = currperday;
                    currperday = 1;
                    currdd = HLWdd[i];
                }
                if (i == HLWcount - 1 && currperday > maxperday) maxperday = currperday;
            }

            HLWmaxperday = maxperday;

            //
            // Count per day for allHLW arrays
            //

            if (allHLWcount < 2)
            {
                allHLWmaxperday = allHLWcount;
            }
            else
            {
                maxperday = 0;
                currperday = 1;
                currdd = allHLWdd[0];

                for (int i = 1; i < allHLWcount; i++)
                {
                    if (allHLWdd[i] == currdd)
                    {
                        currperday++;
                    }
                    else
                    {
                        if (currperday > maxperday) maxperday = currperday;
                        currperday = 1;
                        currdd = allHLWdd[i];
                    }
                    if (i == allHLWcount - 1 && currperday > maxperday) maxperday = currperday;
                }
                allHLWmaxperday = maxperday;
            }

            //
            // Count number of tides in each region in a day.
            // Presently omits checks only on HW and LW results
            //

            // no slot checks when there are many tides per day
            if (HLWmaxperday > 5) return;

            int numH_P1 = 0;
            int numH_P2 = 0;
            int numL_P1 = 0;
            int numL_P2 = 0;

            char lasttype = 'X';
            int currdate = HLWdd[0];
            bool alternate = true;

            // For mixed results the first tide's type comes from comparing the first two heights,
            // and types then alternate; HW-only or LW-only sets keep one type throughout. HLWcount
            // is at least 2 here, so HLWz[1] exists.
            if (stored == EPredType.PRED_HLW)
            {
                if (HLWz[0] > HLWz[1]) lasttype = 'H';
                else lasttype = 'L';
            }
            else if (stored == EPredType.PRED_HW)
            {
                lasttype = 'H';
                alternate = false;
            }
            else if (stored == EPredType.PRED_LW)
            {
                lasttype = 'L';
                alternate = false;
            }


            for (int i = 0; i < HLWcount; i++)
            {
                // Counters restart on each new day number, so only tides sharing a day and a
                // half-day are compared.
                if (HLWdd[i] != currdate)
                {
                    numH_P1 = 0;
                    numH_P2 = 0;
                    numL_P2 = 0;
                    numL_P1 = 0;
                    currdate = HLWdd[i];
                }

                // Hours 0 to 11 fall in the morning slot and 12 to 23 in the afternoon slot; the
                // second and later tides of one type in a slot are recorded. For alternating data
                // a flagged index is at least 2, since an earlier tide of the same type precedes
                // it.
                if (HLWhr[i] < 12 && lasttype == 'H')
                {
                    numH_P1++;
                    if (numH_P1 > 1)
                    {
                        slotIssueIndex.Add(i);
                        slotIssueType.Add(1);
                    }
                }
                else if (HLWhr[i] >= 12 && lasttype == 'H')
                {
                    numH_P2++;
                    if (numH_P2 > 1)
                    {
                        slotIssueIndex.Add(i);
                        slotIssueType.Add(2);
                    }
                }
                else if (HLWhr[i] < 12 && lasttype == 'L')
                {
                    numL_P1++;
                    if (numL_P1 > 1)
                    {
                        slotIssueIndex.Add(i);
                        slotIssueType.Add(3);
                    }
                }
                else if (HLWhr[i] >= 12 && lasttype == 'L')
                {
                    numL_P2++;
                    if (numL_P2 > 1)
                    {
                        slotIssueIndex.Add(i);
                        slotIssueType.Add(4);
                    }
                }
                else
                {
                    // lasttype is set to 'H' or 'L' above for every stored type that passes the
                    // first check, so this branch ends the process only if that no longer holds.
                    MessageBox.Show("Internal Error 29935 - please inform RALDAVEX","Critical error");
                    Environment.Exit(99);
                }

                if (alternate)
                {
                    lasttype = (lasttype == 'H') ? 'L' : 'H';
                }
            }
        }

        //
        // Attempts to 'fix' extra LW or HW tides at AM / PM boundaries
        //
        public int FudgeAMPM() // returns 0 if ok...
        {
            // Returns 0 when nothing needed changing or all fixes worked, 1 for non high/low data,
            // 2 for over five tides a day, 4 when a tide can move in neither direction and 5 when
            // the tide is too far from the boundary. It depends on slot lists from a prior
            // CountMaxPerDay.
            slotDataAdjustFail = false;
            if (stored != EPredType.PRED_HLW && stored != EPredType.PRED_HW && stored != EPredType.PRED_LW)
            {
                return 1; // not a high / low water result set
            }

            if (HLWmaxperday > 5) return 2; // too many tides per day to consider adjustment.

            if (slotIssueIndex.Count == 0) return 0; // No change required.

            //
            // Make space
            //

            allHLWcount = 0;
            // The snapshot is discarded because moved times would no longer match it;
            // CopyIntoAllArrays must be called again if it is needed.
            allHLWmaxperday = 0;
            allHLWdd = null;
            allHLWmm = null;
            allHLWyy = null;
            allHLWhr = null;
            allHLWmn = null;
            allHLWz = null;

            //
            // Fix
            //

            int alternateV = (stored == EPredType.PRED_HLW) ? 2 : 1;
            // Both flags are set for each issue below, since every code from CountMaxPerDay is 1
            // to 4.
            bool yesFudgeBack = true;
            bool yesFudgeForward = true;

            for (int ii = 0; ii < slotIssueIndex.Count; ii++)
            {
                // ctrV is the flagged tide and bkv the previous tide of the same type; in mixed
                // results same-type tides sit two apart, so alternateV is 2, otherwise 1. bkbkv
                // and fwv are the same-type tides before bkv and after ctrV.
                int ctrV = slotIssueIndex[ii];
                int bkv = slotIssueIndex[ii] - alternateV;
                int bkbkv = slotIssueIndex[ii] - 2*alternateV;
                int fwv = slotIssueIndex[ii] + alternateV;
                int cs = slotIssueType[ii];

                // All date parts start from the previous same-type tide. The first call writes its
                // stepped-back day into ddC, used below as the day before bkv; the second writes
                // its stepped-forward day and month and year into ddN, mmNV and yyNV, used as the
                // day after; ddP keeps bkv's own day.
                int yyPV = HLWyy[bkv];
                int mmPV = HLWmm[bkv];
                int yyNV = HLWyy[bkv];
                int mmNV = HLWmm[bkv];
                int ddC = HLWdd[bkv];
                int ddP = HLWdd[bkv];
                int ddN = HLWdd[bkv];

                int ddincr = 0;
                int mmincr = 0;

                
                CPredict.IncrementDayCounters(ref yyPV, ref mmPV, ref ddC, ref ddincr, ref mmincr, -1440);
                CPredict.IncrementDayCounters(ref yyNV, ref mmNV, ref ddN, ref ddincr, ref mmincr, 1440);
                


                // For a morning duplicate, moving bkv back to 23:59 of the day before is blocked
                // if bkbkv already sits in that day's afternoon, and moving ctrV forward to 12:00
                // is blocked if fwv already sits in bkv's afternoon.
                if (cs == 1 || cs == 3)
                {
                   
                    if (bkbkv < 0)
                    {
                        yesFudgeBack = false;
                    }
                    else if (HLWdd[bkbkv] == ddC && HLWhr[bkbkv] >= 12)
                    {
                        yesFudgeBack = false;
                    }
                    else
                    {
                        yesFudgeBack = true;
                    }

                    if (fwv >= HLWcount)
                    {
                        yesFudgeForward = false;
                    }
                    else if (HLWdd[fwv] == ddP && HLWhr[fwv] >= 12)
                    {
                        yesFudgeForward = false;
                    }
                    else
                    {
                        yesFudgeForward = true;
                    }
                }

                // For an afternoon duplicate, moving bkv back to 11:59 is blocked if bkbkv already
                // sits in that morning, and moving ctrV on to 00:00 of the next day is blocked if
                // fwv already sits in the next morning.
                if (cs == 2 || cs == 4)
                {
                    if (bkbkv < 0)
                    {
                        yesFudgeBack = false;
                    }
                    else if (HLWdd[bkbkv] == ddP && HLWhr[bkbkv] < 12)
                    {
                        yesFudgeBack = false;
                    }
                    else
                    {
                        yesFudgeBack = true;
                    }

                    if (fwv >= HLWcount)
                    {
                        yesFudgeForward = false;
                    }
                    else if (HLWdd[fwv] == ddN && HLWhr[fwv] < 12)
                    {
                        yesFudgeForward = false;
                    }
                    else
                    {
                        yesFudgeForward = true;
                    }
                }

                if (yesFudgeBack == false && yesFudgeForward == false)
                {
                    slotDataAdjustFail = true;
                    return 4;
                }

                if (yesFudgeBack == true && yesFudgeForward == false)
                {
                    // Only a tide within 20 minutes after midnight is moved, so the time shifts by
                    // at most 21 minutes.
                    if (cs == 1 || cs == 3)  // previous HW or LW just after midnight - move to the day before.
                    {
                        if (HLWhr[bkv] == 0 && HLWmn[bkv] <= 20)
                        {
                            HLWyy[bkv] = yyPV;
                            HLWmm[bkv] = mmPV;
                            HLWdd[bkv] = ddC;
                            HLWhr[bkv] = 23;
                            HLWmn[bkv] = 59;
                            slotDataAdjusted = true;
                        }
                        else
                        {
                            slotDataAdjustFail = true;
                            return 5; // couldn't fix.
                        }
                    }
                    else
                    {
                        if (HLWhr[bkv] == 12 && HLWmn[bkv] <= 20)  // previous HW or LW just after midday.
                        {
                            HLWhr[bkv] = 11;
                            HLWmn[bkv] = 59;
                            slotDataAdjusted = true;
                        }
                        else
                        {
                            slotDataAdjustFail = true;
                            return 5; // couldn't fix.
                        }
                    }
                }

                if (yesFudgeBack == false && yesFudgeForward == true)
                {
                    if (cs == 1 || cs == 3) // an extra HW or LW just before midday (omit change of day)
                    {
                        // Only a tide at 11:40 or later is pushed to 12:00, keeping the shift
                        // within 20 minutes.
                        if (HLWhr[ctrV] == 11 && HLWmn[ctrV] >= 40)
                        {
                            HLWhr[ctrV] = 12;
                            HLWmn[ctrV] = 0;
                            slotDataAdjusted = true;
                        }
                        else
                        {
                            slotDataAdjustFail = true;
                            return 5; // couldn't fix.
                        }
                    }
                    else
                    {
                        if (HLWhr[ctrV] == 23 && HLWmn[ctrV] >= 40) // an extra HW or LW just before midnight
                        {
                            HLWyy[ctrV] = yyNV;
                            HLWmm[ctrV] = mmNV;
                            HLWdd[ctrV] = ddN;
                            HLWhr[ctrV] = 0;
                            HLWmn[ctrV] = 0;
                            slotDataAdjusted = true;
                        }
                        else
                        {
                            slotDataAdjustFail = true;
                            return 5; // couldn't fix.
                        }
                    }
                }

                if (yesFudgeBack == true && yesFudgeForward == true)
                {
                    // When both moves are allowed, the tide nearer its boundary moves, provided it
                    // is within 20 minutes: bkv at 00:15 gives distprev 15, ctrV at 11:50 gives
                    // distnext (11 - 11) * 60 + (60 - 50) = 10, so ctrV moves to 12:00.
                    if (cs == 1 || cs == 3) {   // After midnight or before midday tides.
                        int distprev = HLWhr[bkv] * 60 + HLWmn[bkv];
                        int distnext = (11-HLWhr[ctrV]) * 60 + (60-HLWmn[ctrV]); 
                        if (distprev < distnext && distprev > 20) { slotDataAdjustFail = true; return 5; } // Give up trying to correct over-dense adjacent tides.
                        if (distnext < distprev && distnext > 20) { slotDataAdjustFail = true; return 5; } // Give up trying to correct over-dense adjacent tides.
                        if (distprev < distnext)
                        {
                            HLWyy[bkv] = yyPV;
                            HLWmm[bkv] = mmPV;
                            HLWdd[bkv] = ddC;
                            HLWhr[bkv] = 23;
                            HLWmn[bkv] = 59;
                            slotDataAdjusted = true;
                        } else
                        {
                            HLWhr[ctrV] = 12;
                            HLWmn[ctrV] = 0;
                            slotDataAdjusted = true;
                        }
                    } else
                    {
                        // The same choice around midday and midnight: bkv at 12:10 gives 10 and
                        // ctrV at 23:45 gives 15, so bkv moves back to 11:59.
                        int distprev = (HLWhr[bkv]-12) * 60 + HLWmn[bkv];
                        int distnext = (23 - HLWhr[ctrV]) * 60 + (60 - HLWmn[ctrV]);
                        if (distprev < distnext && distprev > 20) { slotDataAdjustFail = true; return 5; } // Give up trying to correct over-dense adjacent tides.
                        if (distnext < distprev && distnext > 20) { slotDataAdjustFail = true; return 5; } // Give up trying to correct over-dense adjacent tides.
                        if (distprev < distnext)
                        {
                            HLWhr[bkv] = 11;
                            HLWmn[bkv] = 59;
                            slotDataAdjusted = true;
                        } else
                        {
                            HLWyy[ctrV] = yyNV;
                            HLWmm[ctrV] = mmNV;
                            HLWdd[ctrV] = ddN;
                            HLWhr[ctrV] = 0;
                            HLWmn[ctrV] = 0;
                            slotDataAdjusted = true;
                        }


                    }
                }
            }

            //
            // recount
            //

            CountMaxPerDay();
            // Recounting rebuilds the slot lists and maxima from the adjusted times.
            return 0;
        }

        /// <summary>
        /// Marks the extra tides of a double high or double low water port by subtracting 100 from
        /// their day, keeping one main tide per half cycle. It reads indices 0 to 5 unchecked and
        /// returns 1 after a warning when the port type cannot be decided.
        /// </summary>
        public int AnalysePrediction(double z0) // only works on >1 week datapacks.
        {
            int n;

            int dHigh = 0;
            int dLow = 0;

            int inHigh = -1; // should be 0 or 1 at end of loop.
            int numPH = 0;
            int numPL = 0;

            // Classifies each tide against z0: dHigh and dLow count tides above and below it,
            // numPH counts consecutive pairs above and numPL consecutive pairs below, with inHigh
            // holding 0 after an above tide and 1 after a below one.
            for (n = 0; n < HLWcount; n++)
            {
                if (this.HLWz[n] > z0)
                {
                    dHigh++;
                    if (inHigh == 0) numPH++;
                    inHigh = 0;
                }
                else
                {
                    dLow++;
                    if (inHigh == 1) numPL++;
                    inHigh = 1;
                }
            }

            // A near balance is settled by which kind of consecutive pair occurs: heights 2.0,
            // 0.5, 2.1, 1.9, 0.4 with z0 = 1.0 give dHigh 3, dLow 2, numPH 1 and numPL 0, so dHigh
            // becomes 6 and the double-high branch below runs.
            if (dHigh <= dLow + 1 && dHigh >= dLow - 1)
            {
                // dynamically decide if we have high or low mean datum

                if (numPH > 0 && numPL == 0)
                {
                    dHigh += 3;
                }
                else if (numPH == 0 && numPL > 0)
                {
                    dLow += 3;
                }
                else
                {
                    MessageBox.Show("Unable to decide if location is primarily a double high or double low water port. Try calculating a longer period.", "Calculation problem!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return 1;
                }
            }

            // fill counters
            int yy1, mm1, yy2, mm2;
            int dd1, dd2, hr1, mn1, hr2, mn2;
            double z2;

            // More lows than highs: the highest of the first six tides becomes the anchor, and the
            // walk seeks each next main high.
            if (dHigh < dLow)
            {
                double zmx = -999.9;
                int idx0 = -1;
                int idxval = -1;

                for (n = 0; n < 6; n++)
                {
                    if (this.HLWz[n] > zmx)
                    {
                        zmx = HLWz[n];
                        idx0 = n; // initial props - this should be a maximum in first 6 tides.
                    }
                }

                while (true)
                {
                    //
                    // Initial Prop
                    //

                    if (idx0 + 1 >= HLWcount)
                    {
                        return 0;
                    }

                    dd1 = this.HLWdd[idx0];
                    mm1 = this.HLWmm[idx0];
                    yy1 = this.HLWyy[idx0];
                    hr1 = this.HLWhr[idx0];
                    mn1 = this.HLWmn[idx0];

                    dd2 = this.HLWdd[idx0 + 1];
                    mm2 = this.HLWmm[idx0 + 1];
                    yy2 = this.HLWyy[idx0 + 1];
                    hr2 = this.HLWhr[idx0 + 1];
                    mn2 = this.HLWmn[idx0 + 1];

                    double x = CPredict.HoursInInterval(dd1, mm1, yy1, hr1, mn1, dd2, mm2, yy2, hr2, mn2);

                    // A gap over 2.5 hours means the anchor stands alone; otherwise the next two
                    // tides are marked and the search starts after them.
                    if (x > 2.5) // limit of incepting double tide is about 2 hours 20 mins
                    {
                        idxval = idx0 + 1;
                    }
                    else if (idx0 + 3 < HLWcount)  // assumes types pattern H,x,L,H...
                    {
                        HLWdd[idx0 + 1] -= 100;
                        HLWdd[idx0 + 2] -= 100;
                        idxval = idx0 + 3;
                    }
                    else
                    {
                        // Near the end of the data the remaining tides after the anchor are marked
                        // and the walk stops.
                        if (idx0 + 1 < HLWcount) HLWdd[idx0 + 1] -= 100;
                        if (idx0 + 2 >= HLWcount) break;
                        HLWdd[idx0 + 2] -= 100;
                        break;
                    }

                    int num = 1;

                    while (true)
                    {
                        // Running off the end marks the tides skipped since idxval and ends the
                        // analysis.
                        if (idxval + num >= HLWcount)
                        {
                            if (num == 1) return 0;
                            for (int q = 1; q < num; q++)
                            if (idxval + q < HLWcount) HLWdd[idxval + q] -= 100;
                            return 0;
                        }

                        dd2 = this.HLWdd[idxval + num];
                        mm2 = this.HLWmm[idxval + num];
                        yy2 = this.HLWyy[idxval + num];
                        hr2 = this.HLWhr[idxval + num];
                        mn2 = this.HLWmn[idxval + num];
                        z2 = this.HLWz[idxval + num];
                        x = CPredict.HoursInInterval(dd1, mm1, yy1, hr1, mn1, dd2, mm2, yy2, hr2, mn2); // hours since last point

                        // Only odd offsets from idxval are tested, each measured from the anchor;
                        // the first one over 10.416 hours later and above z0 becomes the new
                        // anchor, and the even count of tides between idxval and it are marked.
                        if (x > 10.416 && z2 > z0) // if tide before this one was assumed to be in double tide, then we expect this one to be HIGH and more than 5 hours after
                        {
                            idx0 = idxval + num;
                            if (num > 1)
                            {
                                for (int q = 1; q < num; q++)
                                {
                                    HLWdd[idxval + q] -= 100;
                                }
                            }
                            break; // loop 1 if max found and reallocated as next tide is high.
                        }

                        num = num + 2;
                    }
                }
            }

            // More highs than lows mirrors the branch above, anchoring on the lowest of the first
            // six tides and seeking each next main low.
            if (dHigh > dLow)
            {
                double zmn = 999.9;
                int idx0 = -1;
                int idxval = -1;

                for (n = 0; n < 6; n++)
                {
                    if (this.HLWz[n] < zmn)
                    {
                        zmn = HLWz[n];
                        idx0 = n; // initial props - this should be a minimum in first 6 tides.
                    }
                }

                while (true)
                {
                    //
                    // Initial Prop
                    //

                    if (idx0 + 1 >= HLWcount)
                    {
                        return 0;
                    }

                    dd1 = this.HLWdd[idx0];
                    mm1 = this.HLWmm[idx0];
                    yy1 = this.HLWyy[idx0];
                    hr1 = this.HLWhr[idx0];
                    mn1 = this.HLWmn[idx0];

                    dd2 = this.HLWdd[idx0 + 1];
                    mm2 = this.HLWmm[idx0 + 1];
                    yy2 = this.HLWyy[idx0 + 1];
                    hr2 = this.HLWhr[idx0 + 1];
                    mn2 = this.HLWmn[idx0 + 1];

                    double x = CPredict.HoursInInterval(dd1, mm1, yy1, hr1, mn1, dd2, mm2, yy2, hr2, mn2);

                    if (x > 2.5) // limit of incepting double tide is about 2 hours 20 mins
                    {
                        idxval = idx0 + 1;
                    }
                    else if (idx0 + 3 < HLWcount)  // assumes types pattern L,x,H,L...
                    {
                        HLWdd[idx0 + 1] -= 100;
                        HLWdd[idx0 + 2] -= 100;
                        idxval = idx0 + 3;
                    }
                    else
                    {
                        if (idx0 + 1 < HLWcount) HLWdd[idx0 + 1] -= 100;
                        if (idx0 + 2 >= HLWcount) break;
                        HLWdd[idx0 + 2] -= 100;
                        break;
                    }

                    int num = 1;

                    while (true)
                    {
                        if (idxval + num >= HLWcount)
                        {
                            if (num == 1) return 0;
                            for (int q = 1; q < num; q++)
                                if (idxval + q < HLWcount) HLWdd[idxval + q] -= 100;
                            return 0;
                        }

                        dd2 = this.HLWdd[idxval + num];
                        mm2 = this.HLWmm[idxval + num];
                        yy2 = this.HLWyy[idxval + num];
                        hr2 = this.HLWhr[idxval + num];
                        mn2 = this.HLWmn[idxval + num];
                        z2 = this.HLWz[idxval + num];
                        x = CPredict.HoursInInterval(dd1, mm1, yy1, hr1, mn1, dd2, mm2, yy2, hr2, mn2); // hours since last point

                        // The mirror test needs a tide over 10.416 hours after the anchor and
                        // below z0.
                        if (x > 10.416 && z2 < z0) // if tide before this one was assumed to be in double tide, then we expect this one to be LOW and more than 5 hours after
                        {
                            idx0 = idxval + num;

                            if (num > 1)
                            {
                                
                                for (int q = 1; q < num; q++)
                                {
                                    HLWdd[idxval + q] -= 100;
                                    
                                }
                                
                            }
                            break; // loop 1 if min found and reallocated as next tide is low.
                        }
                        
                        num = num + 2;
                    }
                }
                
            }

            if (dHigh == dLow)
            {
                System.Windows.MessageBox.Show("Critical error in AnalysePrediction(). Valnevan will now terminate", "Critical Error 17833", MessageBoxButton.OK, MessageBoxImage.Warning);
                Environment.Exit(-1);
            }

            return 0;
        }

        //
        // Complex Tide Removal for HLW results sets ONLY.
        //
        public int AnalysePrediction2(double z0) // only works on >1 week datapacks.
        {
            // Needs at least 20 tides and mixed high and low data; either failure shows a message
            // and returns 1.
            if (HLWcount < 20)
            {
                MessageBox.Show("Not enough data for analysis - predict a longer period (at least a week)", "Complex tides issue");
                return 1;
            }

            if (stored != EPredType.PRED_HLW)
            {
                MessageBox.Show("Complex tide removal only works with high AND low water predictions", "Complex tides issue");
                return 1;
            }

            int n;
            double hrzmax = -999999.9;
            double hrzmin = 999999.9;

            int idxv = -1;

            //
            // Find initial H or L in first 6 tides, 
            //

            for (n = 0; n < 6; n++)
            {
                // The highest of the first six tides becomes the first anchor, a high; a spread
                // under 0.2 between the highest and lowest of them is too flat to choose one, so
                // the method returns 2 without marking anything.
                if (this.HLWz[n] > hrzmax)
                {
                    hrzmax = HLWz[n];
                    idxv = n; // initial props - this should be a maximum in first 6 tides.
                }
                if (this.HLWz[n] < hrzmin)
                {
                    hrzmin = HLWz[n];
                }
            }
            if (hrzmax - hrzmin < 0.2)
            {
                MessageBox.Show("A very rare situation has occurred where a very small variation in the first 6 tides predicted has meant Valnevan can't identify the primary tides.  Try predicting a slightly different period by changing the start date by three or four days.\n\nThe data shown has NOT had any extra tides removed.", "Complex tides issue", MessageBoxButton.OK, MessageBoxImage.Warning);
                return 2;
            }

            bool breakme = false;

            int dd1, mm1, yy1, hr1, mn1;
            int dd2, mm2, yy2, hr2, mn2;

            char type = 'H';

            while (true)
            {
                double eval;
                if (type == 'H') eval = 999999.9;
                else eval = -999999.9;
                int imark = 0;

                //
                // Quit before new idxv
                //
                int vv;
                // From an anchor, looks at every second tide within 12 hours and keeps the lowest
                // after a high or the highest after a low. If the first one is already beyond 12
                // hours it is taken as is.
                for (vv = 1; ; vv += 2)
                {
                    if (idxv + vv >= this.HLWcount)
                    {
                        breakme = true;
                        break;
                    }

                    dd1 = this.HLWdd[idxv];
                    mm1 = this.HLWmm[idxv];
                    yy1 = this.HLWyy[idxv];
                    hr1 = this.HLWhr[idxv];
                    mn1 = this.HLWmn[idxv];

                    dd2 = this.HLWdd[idxv + vv];
                    mm2 = this.HLWmm[idxv + vv];
                    yy2 = this.HLWyy[idxv + vv];
                    hr2 = this.HLWhr[idxv + vv];
                    mn2 = this.HLWmn[idxv + vv];

                    double x = CPredict.HoursInInterval(dd1, mm1, yy1, hr1, mn1, dd2, mm2, yy2, hr2, mn2);
                    if (x > 12)
                    {
                        if (vv == 1) imark = idxv + 1;
                        break;
                    }
                    // check for eval
                    if (type == 'H' && HLWz[idxv + vv] < eval)
                    {
                        eval = HLWz[idxv + vv];
                        imark = idxv + vv;
                    }
                    if (type == 'L' && HLWz[idxv + vv] > eval)
                    {
                        eval = HLWz[idxv + vv];
                        imark = idxv + vv;
                    }
                }
                // Reaching the end of the data stops the walk and leaves the tail unmarked.
                if (breakme) break; // ignore missing tides at end.

                // delete
                for (int kk = idxv + 1; kk < imark; kk++) HLWdd[kk] -= 100;

                idxv = imark;

                if (type == 'H')
                {
                    type = 'L';
                }
                else
                {
                    type = 'H';
                }
            }
            return 0;
        }

        //
        //  Removes null predictions.
        //
        public void RemoveNullPreds()
        {
            // Compacts the visible arrays in place, dropping entries whose day is negative, and
            // checks each against the snapshot flags, ending the process on a mismatch. It
            // therefore needs CopyIntoAllArrays to have run on the same marked data first.
            int dest = 0;

            if (allHLWcount > 0 && allHLWcount != HLWcount)
            {
                MessageBox.Show("Removing Null Predictions - this should never happen.", "Critical Error (28775)");
                Environment.Exit(1);
            }

            if (stored == EPredType.PRED_HLW || stored == EPredType.PRED_HW || stored == EPredType.PRED_LW)
            {
                for (int i = 0; i < HLWcount; i++)
                {
                    if (HLWdd[i] < 0)
                    {
                        // Every dropped entry must be flagged deleted in the snapshot, since both
                        // come from the same marking.
                        if (allHLWdel[i] == false)
                        {
                            MessageBox.Show("Removing Null Predictions (2) - this should never happen.", "Critical Error (28786)");
                            Environment.Exit(1);
                        }
                    }
                    else if (i == dest)
                    {
                        // Until the first drop each kept entry is already in place, so nothing is
                        // copied.
                        dest++;
                    }
                    else
                    {
                        HLWdd[dest] = HLWdd[i];
                        HLWmm[dest] = HLWmm[i];
                        HLWyy[dest] = HLWyy[i];
                        HLWhr[dest] = HLWhr[i];
                        HLWmn[dest] = HLWmn[i];
                        HLWz[dest] = HLWz[i];
                        // A kept entry that is flagged deleted in the snapshot also stops the
                        // process.
                        if (allHLWdel[i] == true)
                        {
                            MessageBox.Show("Removing Null Predictions (3) - this should never happen.", "Critical Error (28787)");
                            Environment.Exit(1);
                        }
                        dest++;
                    }
                }
                HLWcount = dest;
            }
        }

        //
        // Find highs or only, based on commandline or menu request.. must be called after RemoveNullPreds
        //
        public void RemoveHighsOrLows(EPredType ptype)
        {
            // Keeps only highs or only lows from a mixed result, relying on strict alternation, so
            // marked tides should be removed first. HLWhours and HLWallidx are not rebuilt here.
            if (ptype != EPredType.PRED_HW && ptype != EPredType.PRED_LW) return;
            if (stored != EPredType.PRED_HLW) return;

            // detect is 1 when the first tide is a high, since it is above the next one.
            int detect = (HLWz[0] > HLWz[1]) ? 1 : 2;

            if (ptype == EPredType.PRED_HW && detect == 1 || ptype == EPredType.PRED_LW && detect == 2)
            {
                // Keeping the first tide's type keeps the even indices: 7 tides give last 3,
                // keeping 0, 2, 4, 6 and a count of 4.
                int last = (HLWcount - 1) / 2;
                for (int i = 1; i <= last; i++)
                {
                    HLWdd[i] = HLWdd[i * 2];
                    HLWmm[i] = HLWmm[i * 2];
                    HLWyy[i] = HLWyy[i * 2];
                    HLWhr[i] = HLWhr[i * 2];
                    HLWmn[i] = HLWmn[i * 2];
                    HLWz[i] = HLWz[i * 2];
                }
                HLWcount = last + 1;
            }
            
            if (ptype == EPredType.PRED_HW && detect == 2 || ptype == EPredType.PRED_LW && detect == 1)
            {
                // Keeping the other type keeps the odd indices: 7 tides give last 7 / 2 - 1 = 2,
                // keeping 1, 3, 5 and a count of 3.
                int last = HLWcount / 2 - 1;
                for (int i = 0; i <= last; i++)
                {
                    HLWdd[i] = HLWdd[i * 2 + 1];
                    HLWmm[i] = HLWmm[i * 2 + 1];
                    HLWyy[i] = HLWyy[i * 2 + 1];
                    HLWhr[i] = HLWhr[i * 2 + 1];
                    HLWmn[i] = HLWmn[i * 2 + 1];
                    HLWz[i] = HLWz[i * 2 + 1];
                }
                HLWcount = last + 1;
            }

            stored = ptype;

            //
            // Repeat for remove ditto.
            //

            if (allHLWcount < 1) return;

            // The snapshot is thinned the same way, carrying the deletion flags with the entries,
            // and its type is detected on its own.
            detect = (allHLWz[0] > allHLWz[1]) ? 1 : 2;

            if (ptype == EPredType.PRED_HW && detect == 1 || ptype == EPredType.PRED_LW && detect == 2)
            {
                int last = (allHLWcount - 1) / 2;
                for (int i = 1; i <= last; i++)
                {
                    allHLWdd[i] = allHLWdd[i * 2];
                    allHLWmm[i] = allHLWmm[i * 2];
                    allHLWyy[i] = allHLWyy[i * 2];
                    allHLWhr[i] = allHLWhr[i * 2];
                    allHLWmn[i] = allHLWmn[i * 2];
                    allHLWz[i] = allHLWz[i * 2];
                    allHLWdel[i] = allHLWdel[i * 2];
                }
                allHLWcount = last + 1;
            }

            if (ptype == EPredType.PRED_HW && detect == 2 || ptype == EPredType.PRED_LW && detect == 1)
            {
                int last = allHLWcount / 2 - 1;
                for (int i = 0; i <= last; i++)
                {
                    allHLWdd[i] = allHLWdd[i * 2 + 1];
                    allHLWmm[i] = allHLWmm[i * 2 + 1];
                    allHLWyy[i] = allHLWyy[i * 2 + 1];
                    allHLWhr[i] = allHLWhr[i * 2 + 1];
                    allHLWmn[i] = allHLWmn[i * 2 + 1];
                    allHLWz[i] = allHLWz[i * 2 + 1];
                    allHLWdel[i] = allHLWdel[i * 2 + 1];
                }
                allHLWcount = last + 1;
            }

        }

        //
        // Remove data before start date - or after end date. day based..
        //
        public void RemoveExtraDays(int sdd, int smm, int syy, int edd, int emm, int eyy)
        {
            // Dates become yyyymmdd integers so that numeric order matches date order; both ends
            // are inclusive.
            int ssdate = syy * 10000 + smm * 100 + sdd;
            int sedate = eyy * 10000 + emm * 100 + edd;

            int comp;
            int dest = 0;

            if (stored == EPredType.PRED_HLW || stored == EPredType.PRED_HW || stored == EPredType.PRED_LW)
            {
                // Keeps tides within the range and shifts them down in order, so the arrays stay
                // sorted.
                for (int i = 0; i < HLWcount; i++)
                {
                    comp = HLWyy[i] * 10000 + HLWmm[i] * 100 + HLWdd[i];
                    if (comp >= ssdate && comp <= sedate) // within time limit, don't remove
                    {
                        if (dest != i)
                        {
                            // copy
                            HLWdd[dest] = HLWdd[i];
                            HLWmm[dest] = HLWmm[i];
                            HLWyy[dest] = HLWyy[i];
                            HLWhr[dest] = HLWhr[i];
                            HLWmn[dest] = HLWmn[i];
                            HLWz[dest] = HLWz[i];
                        }
                        dest++;
                    }                    
                }
                HLWcount = dest;

                //
                // Repeat for allHLW
                //

                dest = 0;
                // The snapshot is trimmed with the same range so both still cover the same days.
                if (allHLWcount > 0)
                {
                    for (int i = 0; i < allHLWcount; i++)
                    {
                        comp = allHLWyy[i] * 10000 + allHLWmm[i] * 100 + allHLWdd[i];
                        if (comp >= ssdate && comp <= sedate) // within time limit, don't remove
                        {
                            if (dest != i)
                            {
                                // copy
                                allHLWdd[dest] = allHLWdd[i];
                                allHLWmm[dest] = allHLWmm[i];
                                allHLWyy[dest] = allHLWyy[i];
                                allHLWhr[dest] = allHLWhr[i];
                                allHLWmn[dest] = allHLWmn[i];
                                allHLWz[dest] = allHLWz[i];
                                allHLWdel[dest] = allHLWdel[i];
                            }
                            dest++;
                        }
                    }
                    allHLWcount = dest;
                }

                


            }
        }

        /// <summary>
        /// Each entry is the hours from midnight of the first tide's date to that tide, so a first
        /// tide at 06:30 gets 6.5. The array is rebuilt with the current count.
        /// </summary>
        public void ComputeHLWhours()
        {
            if (stored != EPredType.PRED_HLW && stored != EPredType.PRED_HW && stored != EPredType.PRED_LW) return;

            HLWhours = new double[HLWcount];
            for (int i = 0; i < HLWcount; i++)
                HLWhours[i] = CPredict.HoursInInterval(HLWdd[0], HLWmm[0], HLWyy[0], 0, 0, HLWdd[i], HLWmm[i], HLWyy[i], HLWhr[i], HLWmn[i]);
        }

        /// <summary>
        /// Copies the visible arrays into new snapshot arrays. A marked day such as -86 is restored
        /// to 14 with allHLWdel set, so the snapshot holds every tide with real dates.
        /// </summary>
        public void CopyIntoAllArrays()
        {
            this.allHLWcount = this.HLWcount;
            this.allHLWmaxperday = this.HLWmaxperday;
            this.allHLWdd = new int[HLWcount];
            this.allHLWmm = new int[HLWcount];
            this.allHLWyy = new int[HLWcount];
            this.allHLWhr = new int[HLWcount];
            this.allHLWmn = new int[HLWcount];
            this.allHLWz = new double[HLWcount];
            this.allHLWdel = new bool[HLWcount];

            for (int i = 0; i < HLWcount; i++)
            {   
                this.allHLWdd[i] = this.HLWdd[i];
                this.allHLWmm[i] = this.HLWmm[i];
                this.allHLWyy[i] = this.HLWyy[i];
                this.allHLWhr[i] = this.HLWhr[i];
                this.allHLWmn[i] = this.HLWmn[i];
                this.allHLWz[i] = this.HLWz[i];
                if (this.allHLWdd[i] < 0)
                {
                    this.allHLWdd[i] += 100;
                    this.allHLWdel[i] = true;
                }
            }

        }

        /// <summary>
        /// For each visible tide stores the index of its snapshot entry, skipping deleted ones.
        /// Flags F, T, T, F, F with three visible tides give 0, 3, 4. This holds only if the
        /// visible tides are the unflagged snapshot entries in order, as RemoveNullPreds leaves
        /// them.
        /// </summary>
        public void FillIndexSyncArray()
        {
            if (allHLWcount < 1) return;

            HLWallidx = new int[HLWcount];
            int allidx = 0;
           
            for (int i = 0; i < HLWcount; i++)
            {
                if (allidx > allHLWcount)
                {
                    MessageBox.Show("Problem in FillIndexSyncArray", "Critical Error (37291)");
                    Environment.Exit(1);
                }

                while (allHLWdel[allidx] == true) allidx++;
                HLWallidx[i] = allidx;
                allidx++;
            }
        }

        public int MatchIndex(int idx)
        {
            return 0;
        }

        /// <summary>
        /// Gives the first and last snapshot indices whose date falls within the range, or -1 for
        /// both when the snapshot is empty or has no entry on or after the start.
        /// </summary>
        public void Dates2Indices(int sdd, int smm, int syy, int edd, int emm, int eyy, out int startidx, out int endidx)
        {
            startidx = -1;
            endidx = -1;

            if (allHLWcount < 1) return;
            // The end moves to the following day, so the search stops at the first entry past the
            // whole end day and steps back one.
            CPredict.IncrementDateByOne(ref eyy, ref emm, ref edd); // go one past to be safe

            int comp1 = (syy * 100 + smm) * 100 + sdd;
            int comp2 = (eyy * 100 + emm) * 100 + edd;

            int comp;
            bool have = false;

            for (int i = 0; i < allHLWcount; i++)
            {
                comp = (allHLWyy[i] * 100 + allHLWmm[i]) * 100 + allHLWdd[i];
                if (have == false && comp >= comp1)
                {
                    startidx = i;
                    have = true;
                }
                if (have == true && comp >= comp2)
                {
                    endidx = i - 1;
                    break;
                }
            }
            // When no entry passes the end date, the range runs to the last snapshot entry.
            if (startidx != -1 && endidx == -1) endidx = allHLWcount - 1; // runs to end of table
        }

        /// <summary>
        /// Puts snapshot entry idxSwap in place of visible tide idxSelect and swaps their deletion
        /// flags. It needs HLWhours and HLWallidx built, and idxSwap must lie between the
        /// neighbours' snapshot indices or the checks below end the process.
        /// </summary>
        public void SwapTwoTides(int idxSelect, int idxSwap)
        {
            int idxClear = this.HLWallidx[idxSelect];

            HLWdd[idxSelect] = allHLWdd[idxSwap];
            HLWmm[idxSelect] = allHLWmm[idxSwap];
            HLWyy[idxSelect] = allHLWyy[idxSwap];
            HLWhr[idxSelect] = allHLWhr[idxSwap];
            HLWmn[idxSelect] = allHLWmn[idxSwap];
            HLWz[idxSelect] = allHLWz[idxSwap];
            // Hours are recomputed from midnight of the first visible tide's date, matching
            // ComputeHLWhours.
            HLWhours[idxSelect] = (CPredict.HoursInInterval(HLWdd[0], HLWmm[0], HLWyy[0], 0, 0, HLWdd[idxSelect], HLWmm[idxSelect], HLWyy[idxSelect], HLWhr[idxSelect], HLWmn[idxSelect]));
            this.HLWallidx[idxSelect] = idxSwap;

            allHLWdel[idxClear] = true;
            allHLWdel[idxSwap] = false;

            //
            // Strict checking for memory corruption
            //

            for (int i = 1; i < this.HLWcount; i++)
            {
                // Snapshot indices must rise strictly along the visible tides, so each visible
                // tide maps to a distinct later entry.
                if (this.HLWallidx[i] <= this.HLWallidx[i - 1])
                {
                    MessageBox.Show("Integrity Check on CResults object failed", "Critical Error (66513_A)");
                    Environment.Exit(1);
                }
            }

            for (int i = 0; i < HLWcount; i++)
            {
                int allIIndex = HLWallidx[i];
                // No visible tide may point at a snapshot entry flagged as deleted.
                if (allHLWdel[allIIndex] == true)
                {
                    MessageBox.Show("Integrity Check on CResults object failed", "Critical Error (66513_B)");
                    Environment.Exit(1);
                }
            }

        }

        /// <summary>
        /// Replaces heights past a limit: 'H' with limit 5.0 and set value 5.0 turns 5.3 into 5.0,
        /// 'L' does the same below the limit, and other characters change nothing. High and low
        /// water results are clamped in both the visible and snapshot arrays.
        /// </summary>
        public void AdjustForThreshold(char ThresholdType, double ThresholdVal, double ThresholdSetTo)
        {
            if (stored == EPredType.PRED_INT)
            {
                if (ThresholdType == 'H')
                {
                    for (int i = 0; i < IVLcount; i++)
                    {
                        if (IVLz[i] > ThresholdVal) IVLz[i] = ThresholdSetTo;
                    }
                }
                if (ThresholdType == 'L')
                {
                    for (int i = 0; i < IVLcount; i++)
                    {
                        if (IVLz[i] < ThresholdVal) IVLz[i] = ThresholdSetTo;
                    }
                }
            }
            else if (stored == EPredType.PRED_HLW || stored == EPredType.PRED_HW || stored == EPredType.PRED_LW)
            {
                if (ThresholdType == 'H')
                {
                    for (int i = 0; i < HLWcount; i++)
                    {
                        if (HLWz[i] > ThresholdVal) HLWz[i] = ThresholdSetTo;
                    }

                    if (allHLWcount > 0)
                    {
                        for (int i = 0; i < allHLWcount; i++)
                        {
                            if (allHLWz[i] > ThresholdVal) allHLWz[i] = ThresholdSetTo;
                        }
                    }
                }
                if (ThresholdType == 'L')
                {
                    for (int i = 0; i < HLWcount; i++)
                    {
                        if (HLWz[i] < ThresholdVal) HLWz[i] = ThresholdSetTo;
                    }

                    if (allHLWcount > 0)
                    {
                        for (int i = 0; i < allHLWcount; i++)
                        {
                            if (allHLWz[i] < ThresholdVal) allHLWz[i] = ThresholdSetTo;
                        }
                    }
                }
            }
        }
    }
}
