using System;
using System.Windows;

namespace Melvovia
{
	public class CPort
	{
		private bool valid;

		public string PortName { get; set; }

		public bool HasGeoLocation
		{
			get
			{
				if(LatDeg > 90)
				{
					return false;
				}

				return true;
			}
		}

		public int PortType;

		public int PortRec;

		public int PortRef;

		public int LatDeg;

		public int LatMin;

		public char LatNS;

		public int LngDeg;

		public int LngMin;

		public char LngEW;

		public int LatLngMapZoomLevel;

		public int LatLngMapTextPosition;

		public bool Ntslf;

		public char ThresholdType;

		public double ThresholdVal;

		public double ThresholdSetTo;

		public int ndc;

		public int nswc;

		public double Z0;

		public string MainDatumName;

		public double SecondaryDatumValue;

		public string SecondaryDatumName;

		public double[] H;

		public double[] G;

		public int[] K;

		public TypeSWC[] SWC;

		public double SWCM2phase;

		public double tzone;

		public string RefPortName;

		public double SecportSpecialDatum;

		public string SecportTimeZone;

		public int[] tm;

		public int[] tmdif;

		public double[] ht;

		public double[] htdif;

		public string portStatusText;

		public string portLongName;

		public bool isLicensed;

		public CPort(string _PortName, int _PortType, int _PortRec, int _PortRef, int _ndc, int _nswc, double _Z0, string _MainDatumName, double _SecDatum, string _SecDatumName, double[] _H, double[] _G, int[] _K, TypeSWC[] _SWC, double _SWCM2phase, double _tzone, bool _Ntslf)
		{
			PortName = _PortName;
			PortType = _PortType;
			PortRec = _PortRec;
			PortRef = _PortRef;
			ndc = _ndc;
			nswc = _nswc;
			Ntslf = _Ntslf;
			Z0 = _Z0;
			if(_MainDatumName == null)
			{
				MainDatumName = "Chart Datum";
			}
			else
			{
				MainDatumName = _MainDatumName;
			}

			SecondaryDatumValue = _SecDatum;
			SecondaryDatumName = _SecDatumName;
			H = _H;
			G = _G;
			K = _K;
			SWC = _SWC;
			SWCM2phase = _SWCM2phase;
			tzone = _tzone;
			LatDeg = 999;
			LatMin = 999;
			LatNS = 'X';
			LngDeg = 999;
			LngMin = 999;
			LngEW = 'X';
			LatLngMapZoomLevel = 0;
			LatLngMapTextPosition = 0;
			ThresholdType = 'X';
			ThresholdVal = 0.0;
			ThresholdSetTo = 0.0;
			valid = true;
		}

		public CPort() => valid = false;

		public override string ToString() => $"CPort object. valid = {valid} ; Name = {PortName}";

		public string GetDetails()
		{
			if(ndc > 0)
			{
				return $"Port Name:  {PortName}\nNumber HCs: {ndc}\nZ0 (chart datum): {Z0}\nSecondary Datum: {SecondaryDatumValue} ({SecondaryDatumName})\nFirst HC:   H={H[0]}  G={G[0]}  K={K[0]}\n";
			}
			else
			{
				return $"Port Name:  {PortName}\nNumber HCs: {ndc}\nNo Harmonics Found!\n";
			}
		}

		public int AddDiffsInformation(string _RefPortName, double _datumvalue, double _specialdatum, string _datumname, string _tzone, int[] _tm, double[] _ht, int[] _tmdif, double[] _htdif)
		{
			RefPortName = _RefPortName;
			SecportSpecialDatum = _specialdatum;
			SecportTimeZone = _tzone;
			if(SecportSpecialDatum > 0.001 || SecportSpecialDatum < -0.001)
			{
				MainDatumName = "Special Datum";
			}

			if(SecondaryDatumName == "XXX")
			{
				SecondaryDatumName = _datumname;
				SecondaryDatumValue = _datumvalue;
			}
			else
			{
				MessageBox.Show("Should not happen. Secport Datum Issue 001");
				Environment.Exit(999);
			}

			tm = _tm;
			ht = _ht;
			tmdif = _tmdif;
			htdif = _htdif;
			return 0;
		}

		public string TZoneString()
		{
			if(Math.Abs(tzone) < 0.001)
			{
				return "UTC";
			}

			int num;
			string text;
			string text2;
			if(tzone > 0.0)
			{
				string text3 = "+";
				num = (int)(Math.Abs(tzone * 1.0001));
				int num2 = (int)(Math.Abs((tzone - (double)num) * 60.002));
				text2 = $"{num2:00}";
				text = $"{num:00}";
				return text3 + text + text2;
			}

			string text4 = "-";
			num = (int)(Math.Abs(tzone * 1.0001));
			int num3 = (int)(Math.Abs((tzone + (double)num) * 60.002));
			text2 = $"{num3:00}";
			text = $"{num:00}";
			return text4 + text + text2;
		}

		public void ExpandSecondaryDatumName()
		{
			if(SecondaryDatumName == "ACD")
			{
				SecondaryDatumName = "Chart Datum";
			}
			else if(SecondaryDatumName == "ODN")
			{
				SecondaryDatumName = "Ordnance Datum (Newlyn)";
			}
			else if(SecondaryDatumName == "ODD")
			{
				SecondaryDatumName = "Ordnance Datum (Dublin)";
			}
			else if(SecondaryDatumName == "ODB")
			{
				SecondaryDatumName = "Ordnance Datum (Belfast)";
			}
			else if(SecondaryDatumName == "ODL")
			{
				SecondaryDatumName = "Ordnance Datum (Local)";
			}
			else if(SecondaryDatumName == "SPL")
			{
				SecondaryDatumName = "Special Local Datum";
			}
		}

		public string CreateDatumInfoString(int _units = 1)
		{
			if((SecondaryDatumValue < -999.89 && SecondaryDatumValue > -999.91) || SecondaryDatumName == "XXX")
			{
				return MainDatumName + " (only datum available)";
			}

			string text;
			double num;
			if(SecondaryDatumValue < 0.0)
			{
				text = "below ";
				num = 0.0 - SecondaryDatumValue;
			}
			else
			{
				text = "above ";
				num = SecondaryDatumValue;
			}

			string text2;
			if(_units == 2)
			{
				num *= 3.28084;
				text2 = " feet ";
			}
			else
			{
				text2 = " metres ";
			}

			return MainDatumName + " is " + $"{num:0.00}" + text2 + text + SecondaryDatumName;
		}

		public int Predict(EPredType ptype, int sdd, int smm, int syy, int edd, int emm, int eyy, int interval, out CResults results)
		{
			results = null;
			CPredict.reset();
			CPredict.PortType = PortType;
			CPredict.sdd = sdd;
			CPredict.smm = smm;
			CPredict.syy = syy;
			CPredict.edd = edd;
			CPredict.emm = emm;
			CPredict.eyy = eyy;
			CPredict.interval = interval;
			CPredict.ptype = ptype;
			CPredict.portname = PortName;
			CPredict.ndc = ndc;
			CPredict.nswc = nswc;
			CPredict.z0 = Z0;
			CPredict.SecondaryDatumValue = SecondaryDatumValue;
			CPredict.SecondaryDatumName = SecondaryDatumName;
			Array.Copy(H, CPredict.H, H.Length);
			Array.Copy(G, CPredict.G, G.Length);
			Array.Copy(K, CPredict.K, K.Length);
			if(nswc > 0)
			{
				Array.Copy(SWC, CPredict.SWC, SWC.Length);
				CPredict.SWCM2phase = SWCM2phase;
			}

			if(PortType == 2)
			{
				Array.Copy(tm, CPredict.tm, tm.Length);
				Array.Copy(ht, CPredict.ht, ht.Length);
				Array.Copy(tmdif, CPredict.tmdif, tmdif.Length);
				Array.Copy(htdif, CPredict.htdif, htdif.Length);
				CPredict.SecportSpecialDatum = SecportSpecialDatum;
			}

			int num = CPredict.DoPrediction(out results);
			if(num != 0)
			{
				return num;
			}

			if(ThresholdType == 'H' || ThresholdType == 'L')
			{
				results.AdjustForThreshold(ThresholdType, ThresholdVal, ThresholdSetTo);
			}

			results.META_portname = PortName;
			results.META_primaryDatumName = MainDatumName;
			results.META_secondaryDatumName = SecondaryDatumName;
			results.META_secondaryDatumValue = SecondaryDatumValue;
			results.META_timeZoneValue = tzone;
			results.META_adjustedforBST = false;
			results.META_longportname = portLongName;
			results.META_latdeg = LatDeg;
			results.META_latmin = LatMin;
			results.META_latNS = LatNS;
			results.META_lngdeg = LngDeg;
			results.META_lngmin = LngMin;
			results.META_lngEW = LngEW;
			return 0;
		}

		public int ComputeStats(EPredType ptype, int sdd, int smm, int syy, int edd, int emm, int eyy, ref CStats stats)
		{
			string[] array = new string[13]
			{
		"",
		"Jan",
		"Feb",
		"Mar",
		"Apr",
		"May",
		"Jun",
		"Jul",
		"Aug",
		"Sep",
		"Oct",
		"Nov",
		"Dec"
			};
			if(ptype != EPredType.PRED_STAT)
			{
				stats = null;
				return 1;
			}

			if(nswc > 0)
			{
				stats = null;
				return 2;
			}

			stats.portname = PortName;
			stats.LatDeg = LatDeg;
			stats.LatMin = LatMin;
			stats.LatNS = LatNS;
			stats.LngDeg = LngDeg;
			stats.LngMin = LngMin;
			stats.LngEW = LngEW;
			stats.lat = LatDeg + (double)LatMin / 60.0;
			stats.lat *= ((LatNS == 'S') ? (-1) : 1);
			stats.lng = LngDeg + (double)LngMin / 60.0;
			stats.lng *= ((LngEW == 'W') ? (-1) : 1);
			stats.portname = PortName;
			stats.META_primaryDatumName = MainDatumName;
			stats.META_secondaryDatumName = SecondaryDatumName;
			stats.META_secondaryDatumShift = SecondaryDatumValue;
			stats.META_timeZoneValue = tzone;
			stats.META_statusInfo = portStatusText;
			stats.META_longDatumString = CreateDatumInfoString(stats.FMT_units);
			stats.PredTypesAvail = PredTypesAvailable();
			EPredType ePredType = EPredType.UNDEFINED;
			if((stats.PredTypesAvail & 8) > 0)
			{
				ePredType = EPredType.PRED_HLW;
			}
			else if((stats.PredTypesAvail & 4) > 0)
			{
				ePredType = EPredType.PRED_HW;
			}
			else if((stats.PredTypesAvail & 2) > 0)
			{
				ePredType = EPredType.PRED_LW;
			}

			CResults results = null;
			if(Predict(ePredType, sdd, smm, syy, edd, emm, eyy, 60, out results) != 0)
			{
				MessageBox.Show("Problem computing stats.", "Error");
				return 1;
			}

			results.RemoveExtraDays(sdd, smm, syy, edd, emm, eyy);
			double num = -999999.9;
			double num2 = 999999.9;
			int num3 = -1;
			int num4 = -1;
			for(int i = 0; i < results.HLWcount; i++)
			{
				if(results.HLWz[i] > num)
				{
					num = results.HLWz[i];
					num3 = i;
				}

				if(results.HLWz[i] < num2)
				{
					num2 = results.HLWz[i];
					num4 = i;
				}
			}

			stats.HATperiod = num;
			stats.HATperiodDate = $"{results.HLWdd[num3]:00}-{array[results.HLWmm[num3]]}-{results.HLWyy[num3]:0000}";
			stats.LATperiod = num2;
			stats.LATperiodDate = $"{results.HLWdd[num4]:00}-{array[results.HLWmm[num4]]}-{results.HLWyy[num4]:0000}";
			if(ePredType == EPredType.PRED_HW)
			{
				stats.LATperiod = -999.9;
				stats.LATperiodDate = "Information can't be computed.";
			}

			if(ePredType == EPredType.PRED_LW)
			{
				stats.HATperiod = -999.9;
				stats.HATperiodDate = "Information can't be computed.";
			}

			if(Predict(ePredType, 3, 1, 1997, 30, 12, 2016, 30, out results) != 0)
			{
				MessageBox.Show("Problem computing stats.", "Error");
				return 1;
			}

			num = -999999.9;
			num2 = 999999.9;
			num3 = -1;
			num4 = -1;
			for(int j = 0; j < results.HLWcount; j++)
			{
				if(results.HLWz[j] > num)
				{
					num = results.HLWz[j];
					num3 = j;
				}

				if(results.HLWz[j] < num2)
				{
					num2 = results.HLWz[j];
					num4 = j;
				}
			}

			stats.HAT = num;
			stats.HATDate = $"{results.HLWdd[num3]:00}-{array[results.HLWmm[num3]]}-{results.HLWyy[num3]:0000}";
			stats.LAT = num2;
			stats.LATDate = $"{results.HLWdd[num4]:00}-{array[results.HLWmm[num4]]}-{results.HLWyy[num4]:0000}";
			if(ePredType == EPredType.PRED_HW)
			{
				stats.LAT = -999.9;
				stats.LATDate = "Information can't be computed.";
			}

			if(ePredType == EPredType.PRED_LW)
			{
				stats.HAT = -999.9;
				stats.HATDate = "Information can't be computed.";
			}

			double num5 = -999.9;
			double num6 = -999.9;
			double num7 = -999.9;
			double num8 = -999.9;
			double num9 = -999.9;
			double num10 = -999.9;
			double num11 = -999.9;
			double num12 = -999.9;
			double num13 = -999.9;
			double num14 = -999.9;
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = false;
			bool flag5 = false;
			bool flag6 = false;
			for(int k = 0; k < ndc; k++)
			{
				if(K[k] == 31)
				{
					num5 = H[k];
					num6 = G[k];
					flag = true;
				}

				if(K[k] == 36)
				{
					num7 = H[k];
					num8 = G[k];
					flag2 = true;
				}

				if(K[k] == 10)
				{
					num9 = H[k];
					num10 = G[k];
					flag3 = true;
				}

				if(K[k] == 17)
				{
					num11 = H[k];
					num12 = G[k];
					flag4 = true;
				}

				if(K[k] == 48)
				{
					num13 = H[k];
					flag5 = true;
				}

				if(K[k] == 50)
				{
					num14 = H[k];
					flag6 = true;
				}
			}

			if(PortType == 1 || PortType == 4)
			{
				if(flag && flag2)
				{
					stats.MHWS = Z0 + num5 + num7;
					stats.MHWN = Z0 + num5 - num7;
					stats.MLWN = Z0 - (num5 - num7);
					stats.MLWS = Z0 - (num5 + num7);
					stats.MHW = Z0 + num5;
					stats.MLW = Z0 - num5;
					stats.MeanSpringRange = stats.MHWS - stats.MLWS;
					stats.MeanNeapRange = stats.MHWN - stats.MLWN;
					stats.MeanRange = stats.MHW - stats.MLW;
					double num15 = num8 - num6;
					if(num15 < 0.0)
					{
						num15 += 360.0;
					}

					stats.AgeOfTide = num15 / 1.0158958;
					num15 = num12 - num10;
					if(num15 < 0.0)
					{
						num15 += 360.0;
					}

					stats.AgeOfDiurnalTide = num15 / 1.098033;
				}

				if(flag && flag2 && flag3 && flag4)
				{
					stats.TideType = (num9 + num11) / (num5 + num7);
					if(stats.TideType < 0.25)
					{
						stats.TideTypeString = "Semi-diurnal";
					}
					else if(stats.TideType < 1.5)
					{
						stats.TideTypeString = "Mixed (mainly semi-diurnal)";
					}
					else if(stats.TideType < 3.0)
					{
						stats.TideTypeString = "Mixed (mainly diurnal)";
					}
					else
					{
						stats.TideTypeString = "Diurnal";
					}
				}

				if(flag && flag2 && flag5 && flag6)
				{
					stats.ShallowWaterInfluence = (num13 + num14) / (num5 + num7);
					if(stats.ShallowWaterInfluence < 0.1)
					{
						stats.SwiString = "Very low shallow water influence";
					}
					else if(stats.ShallowWaterInfluence < 0.2)
					{
						stats.SwiString = "Moderate shallow water influence";
					}
					else if(stats.ShallowWaterInfluence < 0.3)
					{
						stats.SwiString = "Significant shallow water influence";
					}
					else
					{
						stats.SwiString = "Very significant shallow water influence";
					}
				}

				if(flag)
				{
					stats.MHWI = num6 / 28.9841042;
				}
			}

			if(PortType == 2)
			{
				stats.ShallowWaterInfluence = -999.9;
				stats.SwiString = "";
				stats.TideType = -999.9;
				stats.TideTypeString = "";
				stats.AgeOfTide = -999.9;
				stats.AgeOfDiurnalTide = -999.9;
				stats.MHWI = -999.9;
				stats.MHW = -999.9;
				stats.MLW = -999.9;
				stats.MeanRange = -999.9;
				if(ePredType == EPredType.PRED_HLW || ePredType == EPredType.PRED_HW)
				{
					stats.MHWS = ht[1] + htdif[1];
					stats.MHWN = ht[2] + htdif[2];
				}
				else
				{
					stats.MHWS = -999.9;
					stats.MHWN = -999.9;
				}

				if(ePredType == EPredType.PRED_HLW || ePredType == EPredType.PRED_LW)
				{
					stats.MLWN = ht[3] + htdif[3];
					stats.MLWS = ht[4] + htdif[4];
				}
				else
				{
					stats.MLWN = -999.9;
					stats.MLWS = -999.9;
				}

				if(ePredType == EPredType.PRED_HLW)
				{
					stats.MeanSpringRange = stats.MHWS - stats.MLWS;
					stats.MeanNeapRange = stats.MHWN - stats.MLWN;
				}
				else
				{
					stats.MeanSpringRange = -999.9;
					stats.MeanNeapRange = -999.9;
				}
			}

			return 0;
		}

		public int PredTypesAvailable()
		{
			bool flag = true;
			bool flag2 = true;
			bool flag3 = true;
			bool flag4 = true;
			bool flag5 = true;
			if(PortType == 2)
			{
				flag2 = false;
			}

			if(nswc > 0)
			{
				flag2 = false;
			}

			if(PortType == 2)
			{
				if(tm[1] == -9999 || tm[2] == -9999 || tmdif[1] == -9999 || tmdif[2] == -9999 || ht[1] < -99.0 || ht[2] < -99.0 || htdif[1] < -99.0 || htdif[2] < -99.0)
				{
					flag3 = false;
				}

				if(tm[3] == -9999 || tm[4] == -9999 || tmdif[3] == -9999 || tmdif[4] == -9999 || ht[3] < -99.0 || ht[4] < -99.0 || htdif[3] < -99.0 || htdif[4] < -99.0)
				{
					flag4 = false;
				}
			}

			if(nswc > 0)
			{
				flag5 = false;
				if(Math.Abs(SWC[1].rh1) < 0.001 && Math.Abs(SWC[1].rt1) < 0.001 && Math.Abs(SWC[1].xh1) < 0.001 && Math.Abs(SWC[1].xt1) < 0.001)
				{
					flag3 = false;
				}

				if(Math.Abs(SWC[1].rh2) < 0.001 && Math.Abs(SWC[1].rt2) < 0.001 && Math.Abs(SWC[1].xh2) < 0.001 && Math.Abs(SWC[1].xt2) < 0.001)
				{
					flag4 = false;
				}
			}

			if(!flag3 || !flag4)
			{
				flag = false;
			}

			return (flag5 ? 16 : 0) + (flag ? 8 : 0) + (flag3 ? 4 : 0) + (flag4 ? 2 : 0) + (flag2 ? 1 : 0);
		}
	}
} // end of namespace Melvovia
