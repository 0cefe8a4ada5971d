/*
 * Builds a per-year table of the moon's principal phases and answers whether a given day holds
 * one. MoonPhaseCheck calls Compute when the requested year differs from MoonYear. Compute calls
 * phm repeatedly; phm estimates the Julian day of the phase nearest a decimal year and converts it
 * through ajjday into month, day, hour and minute. The results fill the shared MoonPhase array and
 * MoonCount, which MoonPhaseCheck then scans linearly by a packed date integer.
 */
using System;

namespace Melvovia
{
	internal class CMoonPhase
	{
		/// <summary>
		/// One found phase. phase is 1 to 4 in Compute's loop order, matching the 0, 0.25, 0.5 and
		/// 0.75 values passed to phm, and IntDate packs the day as yy*10000 + mm*100 + dd.
		/// </summary>
		public struct MOONPH
		{
			public int phase;

			public int dd;

			public int mm;

			public int yy;

			public int hr;

			public int mn;

			public int IntDate;
		}

		public const int MAXMOONS = 100;

		public int MoonYear;

		public int MoonCount;

		/// <summary>
		/// Only the first MoonCount entries belong to MoonYear; Compute rewrites them and marks the
		/// rest with IntDate -1.
		/// </summary>
		public MOONPH[] MoonPhase = new MOONPH[100];

		public CMoonPhase()
		{
			MoonYear = 0;
			MoonCount = 0;
		}

		/// <summary>
		/// Returns the phase number on a phase day, 0 on any other day, and -1 when no phases are
		/// stored.
		/// </summary>
		public int MoonPhaseCheck(int dd, int mm, int yy)
		{
			if(MoonYear != yy)
			{
				Compute(yy);
			}

			if(MoonCount == 0)
			{
				return -1;
			}

			int result = 0;
			// Example: day 5 of month 3 in year Y packs to Y*10000 + 305, the same form Compute
			// stores in IntDate.
			int date = yy * 10000 + mm * 100 + dd;
			for(int i = 0; i < MoonCount; i++)
			{
				if(date == MoonPhase[i].IntDate)
				{
					result = MoonPhase[i].phase;
					break;
				}
			}

			return result;
		}

		// Julian day to month, day, hour and minute (the Gregorian calendar from JD 2361222, 14 September 1752)
		private void ajjday(double anjd, ref int m, ref int iday, ref int ihr, ref int imin)
		{
			// Adding 0.5 moves the day boundary from noon to midnight, so z is the civil day
			// number and fraction is the time of day.
			double jd = anjd + 0.5;
			int z = (int)jd;
			double fraction = jd - z;
			int a;
			if(z < 2361222)
			{
				a = z;
			}
			else
			{
				int alpha = (int)((z - 1867216.25) / 36524.25);
				a = z + 1 + alpha - alpha / 4;
			}

			int b = a + 1524;
			int c = (int)((b - 122.1) / 365.25);
			int d = (int)(365.25 * c);
			int e = (int)((b - d) / 30.6001);
			int monthDays = (int)(30.6001 * e);
			double day = b - d - monthDays + fraction;
			if(e <= 13)
			{
				m = e - 1;
			}

			if(e > 13)
			{
				m = e - 13;
			}

			iday = (int)day;
			// Hour and minute are truncated, not rounded: a day fraction of 0.5625 gives 13.5
			// hours, so hour 13 and minute 30.
			ihr = (int)((day - iday) * 24.0);
			imin = (int)(((day - iday) * 24.0 - ihr) * 60.0);
		}

		// The date of the phase (0 new, 0.25 first quarter, 0.5 full, 0.75 last quarter) nearest the decimal year 'date'
		private void phm(double phase, double date, ref int imon, ref int iday, ref int ihr, ref int imin)
		{
			// k counts lunations since 1900 at 12.3685 per year; its fractional part is how far
			// into the current lunation the date lies.
			double k = (date - 1900.0) * 12.3685;
			double fraction = k - (int)k;
			double difference = phase - fraction;
			double shift = difference;
			// Moves k to the nearest lunation holding the target phase. With fraction 0.9 and
			// phase 0 the difference is -0.9, so shift becomes +0.1 and k rounds up to the next
			// whole lunation. With fraction 0.1 and phase 0.75 the shift is -0.35.
			if(Math.Abs(shift) > 0.5)
			{
				shift = 1.0 - Math.Abs(shift);
				if(difference > 0.0)
				{
					shift = -shift;
				}
			}

			k += shift;
			double t = k / 1236.85;
			const double rad = Math.PI / 180.0;
			double arg = (166.56 + 132.87 * t - 0.009173 * t * t) * rad;
			double meanjd = 2415020.75933 + 29.53058868 * k + 0.0001178 * t * t - 1.55E-07 * t * t * t + 0.00033 * Math.Sin(arg);
			double sunAnomaly = 359.2242 + 29.10535608 * k - 4.44E-05 * t * t - 3.47E-06 * t * t * t;
			// Subtracting whole turns keeps each angle below 360 in size; negative angles stay
			// negative, which Math.Sin handles.
			sunAnomaly -= (int)(sunAnomaly / 360.0) * 360.0;
			double moonAnomaly = 306.0253 + 385.81691806 * k + 0.0107306 * t * t + 1.236E-05 * t * t * t;
			moonAnomaly -= (int)(moonAnomaly / 360.0) * 360.0;
			double latitudeArg = 21.2964 + 390.67050646 * k - 0.0016528 * t * t - 2.39E-06 * t * t * t;
			latitudeArg -= (int)(latitudeArg / 360.0) * 360.0;
			double newFullCorrection = (0.1734 - 0.000393 * t) * Math.Sin(sunAnomaly * rad) +
						   0.0021 * Math.Sin(2.0 * sunAnomaly * rad) -
						   0.4068 * Math.Sin(moonAnomaly * rad) +
						   0.0161 * Math.Sin(2.0 * moonAnomaly * rad) -
						   0.0004 * Math.Sin(3.0 * moonAnomaly * rad) +
						   0.0104 * Math.Sin(2.0 * latitudeArg * rad) -
						   0.0051 * Math.Sin((sunAnomaly + moonAnomaly) * rad) -
						   0.0074 * Math.Sin((sunAnomaly - moonAnomaly) * rad) +
						   0.0004 * Math.Sin((2.0 * latitudeArg + sunAnomaly) * rad) -
						   0.0004 * Math.Sin((2.0 * latitudeArg - sunAnomaly) * rad) -
						   0.0006 * Math.Sin((2.0 * latitudeArg + moonAnomaly) * rad) +
						   0.001 * Math.Sin((2.0 * latitudeArg - moonAnomaly) * rad) +
						   0.0005 * Math.Sin((sunAnomaly + 2.0 * moonAnomaly) * rad);
			double quarterCorrection = (0.1721 - 0.0004 * t) * Math.Sin(sunAnomaly * rad) +
						   0.0021 * Math.Sin(2.0 * sunAnomaly * rad) -
						   0.628 * Math.Sin(moonAnomaly * rad) +
						   0.0089 * Math.Sin(2.0 * moonAnomaly * rad) -
						   0.0004 * Math.Sin(3.0 * moonAnomaly * rad) +
						   0.0079 * Math.Sin(2.0 * latitudeArg * rad) -
						   0.0119 * Math.Sin((sunAnomaly + moonAnomaly) * rad) -
						   0.0047 * Math.Sin((sunAnomaly - moonAnomaly) * rad) +
						   0.0003 * Math.Sin((2.0 * latitudeArg + sunAnomaly) * rad) -
						   0.0004 * Math.Sin((2.0 * latitudeArg - sunAnomaly) * rad) -
						   0.0006 * Math.Sin((2.0 * latitudeArg + moonAnomaly) * rad) +
						   0.0021 * Math.Sin((2.0 * latitudeArg - moonAnomaly) * rad) +
						   0.0003 * Math.Sin((sunAnomaly + 2.0 * moonAnomaly) * rad) +
						   0.0004 * Math.Sin((sunAnomaly - 2.0 * moonAnomaly) * rad) -
						   0.0003 * Math.Sin((2.0 * sunAnomaly + moonAnomaly) * rad);
			double quarterShift = 0.0028 - 0.0004 * Math.Cos(sunAnomaly * rad) + 0.0003 * Math.Cos(moonAnomaly * rad);
			double phasejd = 0.0;
			// Phase values outside these four windows leave phasejd at 0. The quarter shift is
			// added for the first quarter and subtracted for the last.
			if(phase < 0.24)
			{
				phasejd = meanjd + newFullCorrection;
			}

			if(phase > 0.24 && phase < 0.26)
			{
				phasejd = meanjd + quarterCorrection + quarterShift;
			}

			if(phase > 0.49 && phase < 0.51)
			{
				phasejd = meanjd + newFullCorrection;
			}

			if(phase > 0.74)
			{
				phasejd = meanjd + quarterCorrection - quarterShift;
			}

			// Only month, day, hour and minute come back, so the caller must infer the year
			// itself.
			ajjday(phasejd, ref imon, ref iday, ref ihr, ref imin);
		}

		/// <summary>
		/// Years outside the accepted range return 1 and leave both the table and MoonYear
		/// unchanged; otherwise the table is rebuilt and 0 is returned.
		/// </summary>
		public int Compute(int yr)
		{
			if(yr < 1753 || yr > 2200)
			{
				return 1;
			}

			MoonYear = yr;
			// A step of 0.05 year is about 18.3 days, which is shorter than a lunation.
			// Consecutive steps can therefore find the same event, and 21 steps span just over a
			// year.
			double step = 0.05;
			int lastKey = 0;
			int key = 0;
			int count = 0;
			int month = 0;
			int day = 0;
			int hour = 0;
			int minute = 0;
			for(int i = 1; i <= 4; i++)
			{
				double offset = 0.0;
				double phase = (i - 1) * 0.25;
				for(int m = 1; m <= 21; m++)
				{
					double date = MoonYear + offset;
					phm(phase, date, ref month, ref day, ref hour, ref minute);
					key = month * 1000000 + day * 10000 + hour * 100 + minute;
					// In the first three steps, a November or December result belongs to the
					// previous year and is skipped.
					if(m < 4 && month > 10)
					{
						offset += step;
					}
					else
					{
						// From step 19 on, a January result belongs to the next year and ends the
						// search for this phase.
						if(m > 18 && month < 2)
						{
							break;
						}

						// A repeat of the last stored event is skipped. The key packs month, day,
						// hour and minute: month 3, day 12 at 14:05 gives 3121405.
						if(key == lastKey)
						{
							offset += step;
						}
						else
						{
							MoonPhase[count].phase = i;
							MoonPhase[count].dd = day;
							MoonPhase[count].mm = month;
							MoonPhase[count].yy = MoonYear;
							MoonPhase[count].hr = hour;
							MoonPhase[count].mn = minute;
							MoonPhase[count].IntDate = MoonYear * 10000 + month * 100 + day;
							lastKey = key;
							offset += step;
							count++;
						}
					}
				}
			}

			MoonCount = count;
			// Clearing the unused slots removes entries left over from an earlier year.
			for(int j = count; j < 100; j++)
			{
				MoonPhase[j].phase = 0;
				MoonPhase[j].IntDate = -1;
			}

			return 0;
		}
	}
} // end of namespace Melvovia
