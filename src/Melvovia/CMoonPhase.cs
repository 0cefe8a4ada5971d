using System;

namespace Melvovia
{
	internal class CMoonPhase
	{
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

		public MOONPH[] MoonPhase = new MOONPH[100];

		public CMoonPhase()
		{
			MoonYear = 0;
			MoonCount = 0;
		}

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
			int num = yy * 10000 + mm * 100 + dd;
			for(int i = 0; i < MoonCount; i++)
			{
				if(num == MoonPhase[i].IntDate)
				{
					result = MoonPhase[i].phase;
					break;
				}
			}

			return result;
		}

		private void ajjday(double anjd, ref int m, ref int iday, ref int ihr, ref int imin)
		{
			double d = anjd + 0.5;
			int num = (int)(d);
			double num2 = d - (double)num;
			int num3;
			if(num < 2361222)
			{
				num3 = num;
			}
			else
			{
				int num4 = (int)(((double)num - 1867216.25) / 36524.25);
				num3 = num + 1 + num4 - num4 / 4;
			}

			int num5 = num3 + 1524;
			int num6 = (int)(((double)num5 - 122.1) / 365.25);
			int num7 = (int)(365.25 * num6);
			int num8 = (int)(((double)num5 - num7) / 30.6001);
			int num9 = (int)(30.6001 * num8);
			double num10 = (double)num5 - (double)num7 - (double)num9 + num2;
			if(num8 <= 13)
			{
				m = num8 - 1;
			}

			if(num8 > 13)
			{
				m = num8 - 13;
			}

			iday = (int)(num10);
			ihr = (int)((num10 - (double)iday) * 24.0);
			imin = (int)(((num10 - (double)iday) * 24.0 - (double)ihr) * 60.0);
		}

		private void phm(double phase, double date, ref int imon, ref int iday, ref int ihr, ref int imin)
		{
			double num = (date - 1900.0) * 12.3685;
			double num2 = (double)((int)((date - 1900.0) * 12.3685));
			double num3 = num - num2;
			double num4 = phase - num3;
			double num5 = phase - num3;
			bool flag = Math.Abs(num4) > 0.5;
			if(flag)
			{
				num4 = 1.0 - Math.Abs(num4);
				bool flag2 = num5 > 0.0;
				if(flag2)
				{
					num4 = -num4;
				}
			}

			num += num4;
			double num6 = num / 1236.85;
			double num7 = 0.01745329251994;
			double num8 = (166.56 + 132.87 * num6 - 0.009173 * num6 * num6) * num7;
			double num9 = 2415020.75933 + 29.53058868 * num + 0.0001178 * num6 * num6 - 1.55E-07 * num6 * num6 * num6 + 0.00033 * Math.Sin(num8);
			double num10 = 359.2242 + 29.10535608 * num - 4.44E-05 * num6 * num6 - 3.47E-06 * num6 * num6 * num6;
			num10 -= (double)((int)(num10 / 360.0)) * 360.0;
			double num11 = 306.0253 + 385.81691806 * num + 0.0107306 * num6 * num6 + 1.236E-05 * num6 * num6 * num6;
			num11 -= (double)((int)(num11 / 360.0)) * 360.0;
			double num12 = 21.2964 + 390.67050646 * num - 0.0016528 * num6 * num6 - 2.39E-06 * num6 * num6 * num6;
			num12 -= (double)((int)(num12 / 360.0)) * 360.0;
			double num13 = (0.1734 - 0.000393 * num6) * Math.Sin(num10 * num7) +
						   0.0021 * Math.Sin(2.0 * num10 * num7) -
						   0.4068 * Math.Sin(num11 * num7) +
						   0.0161 * Math.Sin(2.0 * num11 * num7) -
						   0.0004 * Math.Sin(3.0 * num11 * num7) +
						   0.0104 * Math.Sin(2.0 * num12 * num7) -
						   0.0051 * Math.Sin((num10 + num11) * num7) -
						   0.0074 * Math.Sin((num10 - num11) * num7) +
						   0.0004 * Math.Sin((2.0 * num12 + num10) * num7) -
						   0.0004 * Math.Sin((2.0 * num12 - num10) * num7) -
						   0.0006 * Math.Sin((2.0 * num12 + num11) * num7) +
						   0.001 * Math.Sin((2.0 * num12 - num11) * num7) +
						   0.0005 * Math.Sin((num10 + 2.0 * num11) * num7);
			double num14 = (0.1721 - 0.0004 * num6) * Math.Sin(num10 * num7) +
						   0.0021 * Math.Sin(2.0 * num10 * num7) -
						   0.628 * Math.Sin(num11 * num7) +
						   0.0089 * Math.Sin(2.0 * num11 * num7) -
						   0.0004 * Math.Sin(3.0 * num11 * num7) +
						   0.0079 * Math.Sin(2.0 * num12 * num7) -
						   0.0119 * Math.Sin((num10 + num11) * num7) -
						   0.0047 * Math.Sin((num10 - num11) * num7) +
						   0.0003 * Math.Sin((2.0 * num12 + num10) * num7) -
						   0.0004 * Math.Sin((2.0 * num12 - num10) * num7) -
						   0.0006 * Math.Sin((2.0 * num12 + num11) * num7) +
						   0.0021 * Math.Sin((2.0 * num12 - num11) * num7) +
						   0.0003 * Math.Sin((num10 + 2.0 * num11) * num7) +
						   0.0004 * Math.Sin((num10 - 2.0 * num11) * num7) -
						   0.0003 * Math.Sin((2.0 * num10 + num11) * num7) +
						   0.0028 -
						   0.0004 * Math.Cos(num10 * num7) +
						   0.0003 * Math.Cos(num11 * num7);
			double num15 = (0.1721 - 0.0004 * num6) * Math.Sin(num10 * num7) +
						   0.0021 * Math.Sin(2.0 * num10 * num7) -
						   0.628 * Math.Sin(num11 * num7) +
						   0.0089 * Math.Sin(2.0 * num11 * num7) -
						   0.0004 * Math.Sin(3.0 * num11 * num7) +
						   0.0079 * Math.Sin(2.0 * num12 * num7) -
						   0.0119 * Math.Sin((num10 + num11) * num7) -
						   0.0047 * Math.Sin((num10 - num11) * num7) +
						   0.0003 * Math.Sin((2.0 * num12 + num10) * num7) -
						   0.0004 * Math.Sin((2.0 * num12 - num10) * num7) -
						   0.0006 * Math.Sin((2.0 * num12 + num11) * num7) +
						   0.0021 * Math.Sin((2.0 * num12 - num11) * num7) +
						   0.0003 * Math.Sin((num10 + 2.0 * num11) * num7) +
						   0.0004 * Math.Sin((num10 - 2.0 * num11) * num7) -
						   0.0003 * Math.Sin((2.0 * num10 + num11) * num7) -
						   0.0028 +
						   0.0004 * Math.Cos(num10 * num7) -
						   0.0003 * Math.Cos(num11 * num7);
			double num16 = 0.0;
			bool flag3 = phase < 0.24;
			if(flag3)
			{
				num16 = num9 + num13;
			}

			bool flag4 = phase > 0.24 && phase < 0.26;
			if(flag4)
			{
				num16 = num9 + num14;
			}

			bool flag5 = phase > 0.49 && phase < 0.51;
			if(flag5)
			{
				num16 = num9 + num13;
			}

			bool flag6 = phase > 0.74;
			if(flag6)
			{
				num16 = num9 + num15;
			}

			ajjday(num16, ref imon, ref iday, ref ihr, ref imin);
		}

		public int Compute(int yr)
		{
			bool flag = yr < 1753 || yr > 2200;
			if(flag)
			{
				return 1;
			}

			MoonYear = yr;
			double num = 0.05;
			int num2 = 0;
			int num4 = 0;
			int num7 = 0;
			int num8 = 0;
			int num9 = 0;
			int num10 = 0;
			int num11 = 0;
			for(int i = 1; i <= 4; i++)
			{
				double num3 = 0.0;
				double num5 = (double)(i - 1) * 0.25;
				int m = 1;
				while(m <= 21)
				{
					double num6 = (double)MoonYear + num3;
					phm(num5, num6, ref num8, ref num9, ref num10, ref num11);
					num4 = num8 * 1000000 + num9 * 10000 + num10 * 100 + num11;
					bool flag2 = m < 4 && num8 > 10;
					if(flag2)
					{
						num3 += num;
					}
					else
					{
						bool flag3 = m > 18 && num8 < 2;
						if(flag3)
						{
							break;
						}

						bool flag4 = num4 == num2;
						if(flag4)
						{
							num3 += num;
						}
						else
						{
							bool flag5 = num4 != num2;
							if(flag5)
							{
								MoonPhase[num7].phase = i;
								MoonPhase[num7].dd = num9;
								MoonPhase[num7].mm = num8;
								MoonPhase[num7].yy = MoonYear;
								MoonPhase[num7].hr = num10;
								MoonPhase[num7].mn = num11;
								MoonPhase[num7].IntDate = MoonYear * 10000 + num8 * 100 + num9;
								num2 = num4;
							}

							num3 += num;
							num7++;
						}
					}

					m++;
				}
			}

			MoonCount = num7;
			for(int j = num7; j < 100; j++)
			{
				MoonPhase[j].phase = 0;
				MoonPhase[j].IntDate = -1;
			}

			return 0;
		}
	}
} // end of namespace Melvovia
