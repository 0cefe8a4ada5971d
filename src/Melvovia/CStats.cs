/*
 * Holds one port's tide statistics as public fields: position, highest and lowest astronomical
 * tide (overall and for a date period), mean water levels and ranges, tide type, formatting
 * choices and datum and time-zone metadata. Three read-only properties build display strings from
 * those fields on each read. The six-argument constructor sets only the period dates, and every
 * other field is filled in afterwards by assignment.
 */
using System;

namespace Melvovia
{
    public class CStats
    {
        public string portname;
        public double lat, lng;
        public int LatDeg;
        public int LatMin;
        public char LatNS;
        public int LngDeg;
        public int LngMin;
        public char LngEW;

        public int PredTypesAvail = 0; // Harmonic and/or NTP/NS

        // combined tide predictions
        public Double HAT = 0; // highest astro tide
        public Double LAT = 0; // lowest astro tide

        public Double HATperiod = 0; // highest astro tide in current time/date period
        public Double LATperiod = 0; // lowest astro tide in current time/date period
        public string HATDate;
        public string LATDate;
        public string HATperiodDate;
        public string LATperiodDate;

        public Double MHWS = 0; // mean high water spring
        public Double MHWN = 0; // mean high water neap
        public Double MLWN = 0; // mean low water neap
        public Double MLWS = 0; // mean low water spring
        public Double MHW = 0;  // mean high water
        public Double MLW = 0;  // mean low water

        public Double MeanSpringRange = 0;
        public Double MeanNeapRange = 0;
        public Double MeanRange = 0;

        public Double TideType = 0;

        public string TideTypeString;

        public Double ShallowWaterInfluence = 0;

        public string SwiString;

        // both tide prediction systems

        // mean higher high water interval
        public Double MHWI = 0;

        public Double AgeOfTide = 0;
        public Double AgeOfDiurnalTide = 0;

        public int period_sdd;
        public int period_smm;
        public int period_syy;
        public int period_edd;
        public int period_emm;
        public int period_eyy;

        public int FMT_dps = 0;
        public int FMT_units = 0;
        public int FMT_datum = 0;

        public string META_primaryDatumName;
        public string META_secondaryDatumName;
        public Double META_secondaryDatumShift;
        public double META_timeZoneValue; // hours (fractions allowed)
        public string META_longDatumString;
        public string META_statusInfo;

        public string strLocation
        {
            get
            {
                // A latitude above 90 degrees cannot be a real position, so it yields an empty
                // string rather than a formatted one. For example, 50, 5, 'N', 1, 30, 'W' gives
                // "50° 05' N, 01° 30' W".
                if (LatDeg <= 90)
                {
                    return String.Format("{0:00}° {1:00}' {2}, {3:00}° {4:00}' {5}",
                        LatDeg, LatMin, LatNS, LngDeg, LngMin, LngEW);
                }
                else
                {
                    return "";
                }
            }
        }

        public string strPeriod
        {
            get
            {
                // The empty first entry lets month numbers 1 to 12 index the array directly. A
                // month of 0, as after the parameterless constructor, gives an empty name, and any
                // month outside 0 to 12 throws IndexOutOfRangeException.
                string[] strArrMonths = new string[] { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

                // For example, 3, 7, 2024 formats as "03-Jul-2024".
                string str1 = String.Format("{0:00}-{1}-{2:0000}", period_sdd, strArrMonths[period_smm], period_syy);
                string str2 = String.Format("{0:00}-{1}-{2:0000}", period_edd, strArrMonths[period_emm], period_eyy);

                return str1 + " to " + str2;
            }
        }

        public string META_timeZoneName
        {
            get
            {
                // Offsets within a thousandth of an hour of zero are reported as "UTC" rather than
                // "+0000".
                if (Math.Abs(META_timeZoneValue) < 0.001)
                {
                    return "UTC";
                }
                string sd;
                string sh;
                int Hours;
                int Mins;
                if (META_timeZoneValue > 0.000)
                {
                    string sign = "+";
                    // The factors 1.0001 and 60.002 nudge values upward before truncation, so a
                    // value stored slightly low, such as 5.4999999 for 5.5, still truncates to the
                    // intended hour and minute. Tracing 5.5: 5.50055 truncates to 5 hours, then
                    // 0.5 * 60.002 = 30.001 truncates to 30 minutes, giving "+0530".
                    Hours = (int)(Math.Abs(META_timeZoneValue * 1.0001));
                    Mins = (int)(Math.Abs((META_timeZoneValue - Hours) * 60.002));
                    sh = String.Format("{0:00}", Mins);
                    sd = String.Format("{0:00}", Hours);
                    return sign + sd + sh;
                }
                else
                {
                    string sign = "-";
                    Hours = (int)(Math.Abs(META_timeZoneValue * 1.0001));
                    // Adding the whole hours leaves the negative fraction, and Abs makes it
                    // positive. For -3.5, the hours are 3 and (-0.5 * 60.002) gives 30 minutes, so
                    // the result is "-0330".
                    Mins = (int)(Math.Abs((META_timeZoneValue + Hours) * 60.002));
                    sh = String.Format("{0:00}", Mins);
                    sd = String.Format("{0:00}", Hours);
                    return sign + sd + sh;
                }
            }
        }

        public CStats()
        { }

        public CStats(int _sdd, int _smm, int _syy, int _edd, int _emm, int _eyy)
        {
            this.period_sdd = _sdd;
            this.period_smm = _smm;
            this.period_syy = _syy;
            this.period_edd = _edd;
            this.period_emm = _emm;
            this.period_eyy = _eyy;
        }
    }
}
