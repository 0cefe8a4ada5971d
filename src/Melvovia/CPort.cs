/*
 * Represents one tide station: its harmonic constants, optional secondary-port differences and
 * shallow-water coefficients, position, datum names and a high or low water threshold. Predict
 * copies the station's data into static CPredict fields, runs CPredict.DoPrediction and stamps the
 * returned CResults with station metadata. Every prediction therefore passes through that shared
 * static state, and two predictions must not run at once. ComputeStats builds on Predict, calling
 * it twice and deriving datum levels from the constituents, while PredTypesAvailable reports as a
 * bit mask which prediction kinds the stored data supports. For PortType 2, AddDiffsInformation
 * must run before Predict, PredTypesAvailable or ComputeStats, because all three read tm, ht,
 * tmdif and htdif.
 */
using System;
using System.Windows;

namespace Melvovia
{
	public class CPort
	{
		/// <summary>
		/// Only the full constructor sets this to true; the parameterless constructor leaves it
		/// false. It is only reported through ToString.
		/// </summary>
		private bool valid;

		public string PortName { get; set; }

		/// <summary>
		/// The constructor stores 999 in LatDeg as a no-position marker. Any degree value above 90
		/// counts as missing, and any value up to 90 counts as a real position.
		/// </summary>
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

		/// <summary>
		/// H, G and K are parallel arrays read at indexes 0 to ndc-1. K holds the integer code that
		/// ComputeStats uses to pick out individual constituents.
		/// </summary>
		public double[] H;

		public double[] G;

		public int[] K;

		public TypeSWC[] SWC;

		public double SWCM2phase;

		public double tzone;

		public string RefPortName;

		public double SecportSpecialDatum;

		public string SecportTimeZone;

		/// <summary>
		/// For secondary ports, these difference arrays are read at indexes 1 to 4. Slots 1 and 2
		/// feed the high-water checks and levels, and slots 3 and 4 the low-water ones. A time of
		/// -9999 or a height below -99 marks a missing entry.
		/// </summary>
		public int[] tm;

		public int[] tmdif;

		public double[] ht;

		public double[] htdif;

		public string portStatusText;

		public string portLongName;

		public bool isLicensed;

		/// <summary>
		/// Builds a station from harmonic data. The arrays are stored by reference. Position fields
		/// get the 999 and 'X' no-data markers, and ThresholdType 'X' means Predict applies no
		/// threshold.
		/// </summary>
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
			// A null datum name falls back to the generic chart datum label.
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

		/// <summary>
		/// Leaves every field at its default, with all arrays null, and marks the object invalid.
		/// </summary>
		public CPort() => valid = false;

		public override string ToString() => $"CPort object. valid = {valid} ; Name = {PortName}";

		/// <summary>
		/// Reads only the first constituent of H, G and K, and only when ndc is positive, so an
		/// empty harmonic set never indexes the arrays.
		/// </summary>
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

		/// <summary>
		/// Attaches secondary-port differences. SecondaryDatumName must still hold the "XXX" marker
		/// on entry; otherwise a message box is shown and the process exits with code 999, so this
		/// can succeed only once per object. The four arrays are stored by reference.
		/// </summary>
		public int AddDiffsInformation(string _RefPortName, double _datumvalue, double _specialdatum, string _datumname, string _tzone, int[] _tm, double[] _ht, int[] _tmdif, double[] _htdif)
		{
			RefPortName = _RefPortName;
			SecportSpecialDatum = _specialdatum;
			SecportTimeZone = _tzone;
			// A special datum outside ±0.001 counts as present and renames the main datum, which
			// later shows in CreateDatumInfoString and in the prediction metadata.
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

		/// <summary>
		/// Formats tzone as "UTC" or a signed hhmm offset. Example: 5.5 gives hours 5 and minutes
		/// (int)(0.5*60.002) = 30, so "+0530". -3.5 gives hours 3 and minutes
		/// (int)|(-3.5+3)*60.002| = 30, so "-0330".
		/// </summary>
		public string TZoneString()
		{
			if(Math.Abs(tzone) < 0.001)
			{
				return "UTC";
			}

			// The factors 1.0001 and 60.002 lift values sitting just below a whole number. A
			// stored 0.99999 therefore truncates to 1 hour and 0 minutes rather than 0 hours.
			int hours = (int)(Math.Abs(tzone * 1.0001));
			int minutes;
			if(tzone > 0.0)
			{
				minutes = (int)(Math.Abs((tzone - hours) * 60.002));
				return "+" + $"{hours:00}" + $"{minutes:00}";
			}

			minutes = (int)(Math.Abs((tzone + hours) * 60.002));
			return "-" + $"{hours:00}" + $"{minutes:00}";
		}

		/// <summary>
		/// Replaces a known three-letter code with its long name; any other value, including "XXX",
		/// is left unchanged.
		/// </summary>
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

		/// <summary>
		/// Example: SecondaryDatumValue -2.5 with _units 2 gives 2.5*3.28084 = 8.20, producing
		/// "&lt;main&gt; is 8.20 feet below &lt;secondary&gt;". Any _units value other than 2 keeps
		/// the figure in metres.
		/// </summary>
		public string CreateDatumInfoString(int _units = 1)
		{
			// A value of -999.9, tested with a ±0.01 window because it is a double, and the "XXX"
			// name both mean no secondary datum is known.
			if((SecondaryDatumValue < -999.89 && SecondaryDatumValue > -999.91) || SecondaryDatumName == "XXX")
			{
				return MainDatumName + " (only datum available)";
			}

			string side;
			double height;
			if(SecondaryDatumValue < 0.0)
			{
				side = "below ";
				height = -SecondaryDatumValue;
			}
			else
			{
				side = "above ";
				height = SecondaryDatumValue;
			}

			string unitsText;
			if(_units == 2)
			{
				height *= 3.28084;
				unitsText = " feet ";
			}
			else
			{
				unitsText = " metres ";
			}

			return MainDatumName + " is " + $"{height:0.00}" + unitsText + side + SecondaryDatumName;
		}

		/// <summary>
		/// When the prediction fails, returns CPredict's nonzero code unchanged and leaves results
		/// as DoPrediction set it. On success, results carry the threshold adjustment and station
		/// metadata.
		/// </summary>
		public int Predict(EPredType ptype, int sdd, int smm, int syy, int edd, int emm, int eyy, int interval, out CResults results)
		{
			results = null;
			// Clearing the shared static state first keeps fields from a previous station, such as
			// SWC or the secondary differences, out of this run, because those are copied only
			// under the conditions below.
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
			// Array.Copy writes into CPredict's own arrays, which must be at least as long as this
			// station's arrays or the copy throws.
			Array.Copy(H, CPredict.H, H.Length);
			Array.Copy(G, CPredict.G, G.Length);
			Array.Copy(K, CPredict.K, K.Length);
			if(nswc > 0)
			{
				Array.Copy(SWC, CPredict.SWC, SWC.Length);
				CPredict.SWCM2phase = SWCM2phase;
			}

			// Only secondary ports carry difference arrays; for other types they may be null and
			// are skipped.
			if(PortType == 2)
			{
				Array.Copy(tm, CPredict.tm, tm.Length);
				Array.Copy(ht, CPredict.ht, ht.Length);
				Array.Copy(tmdif, CPredict.tmdif, tmdif.Length);
				Array.Copy(htdif, CPredict.htdif, htdif.Length);
				CPredict.SecportSpecialDatum = SecportSpecialDatum;
			}

			int retval = CPredict.DoPrediction(out results);
			if(retval != 0)
			{
				return retval;
			}

			// Thresholds apply only for 'H' or 'L'; the constructor's 'X' leaves the results
			// untouched.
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

		/// <summary>
		/// Fills the caller's stats object, which must be non-null on entry because its FMT_units
		/// is read and its fields are written. Returns 1 and nulls stats for a ptype other than
		/// PRED_STAT, and 2 and nulls stats when nswc is positive. Returns 1 after a message box
		/// when a prediction fails, otherwise 0.
		/// </summary>
		public int ComputeStats(EPredType ptype, int sdd, int smm, int syy, int edd, int emm, int eyy, ref CStats stats)
		{
			string[] monthNames = new string[13]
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
			// Signed decimal degrees: LatDeg 51, LatMin 30 and 'N' give 51.5, while 'S' gives
			// -51.5. Longitude turns negative for 'W'.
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
			EPredType availType = EPredType.UNDEFINED;
			// Picks the richest supported kind in the order high-and-low, high only, low only.
			// When none of bits 8, 4 or 2 is set, UNDEFINED is passed on to Predict.
			if((stats.PredTypesAvail & 8) > 0)
			{
				availType = EPredType.PRED_HLW;
			}
			else if((stats.PredTypesAvail & 4) > 0)
			{
				availType = EPredType.PRED_HW;
			}
			else if((stats.PredTypesAvail & 2) > 0)
			{
				availType = EPredType.PRED_LW;
			}

			CResults results = null;
			// The first pass covers the caller's period at interval 60, and RemoveExtraDays
			// receives the same date range before the extremes are searched.
			if(Predict(availType, sdd, smm, syy, edd, emm, eyy, 60, out results) != 0)
			{
				MessageBox.Show("Problem computing stats.", "Error");
				return 1;
			}

			results.RemoveExtraDays(sdd, smm, syy, edd, emm, eyy);
			double highest = -999999.9;
			double lowest = 999999.9;
			int highestIdx = -1;
			int lowestIdx = -1;
			// Linear scan for the highest and lowest HLWz. It keeps the index of the first
			// occurrence of each, so that its date can be formatted as dd-Mon-yyyy.
			for(int i = 0; i < results.HLWcount; i++)
			{
				if(results.HLWz[i] > highest)
				{
					highest = results.HLWz[i];
					highestIdx = i;
				}

				if(results.HLWz[i] < lowest)
				{
					lowest = results.HLWz[i];
					lowestIdx = i;
				}
			}

			stats.HATperiod = highest;
			stats.HATperiodDate = $"{results.HLWdd[highestIdx]:00}-{monthNames[results.HLWmm[highestIdx]]}-{results.HLWyy[highestIdx]:0000}";
			stats.LATperiod = lowest;
			stats.LATperiodDate = $"{results.HLWdd[lowestIdx]:00}-{monthNames[results.HLWmm[lowestIdx]]}-{results.HLWyy[lowestIdx]:0000}";
			// With only highs or only lows predicted, the opposite extreme is replaced by the
			// -999.9 sentinel and a text note.
			if(availType == EPredType.PRED_HW)
			{
				stats.LATperiod = -999.9;
				stats.LATperiodDate = "Information can't be computed.";
			}

			if(availType == EPredType.PRED_LW)
			{
				stats.HATperiod = -999.9;
				stats.HATperiodDate = "Information can't be computed.";
			}

			// The second pass uses a fixed multi-year window at interval 30, whatever dates the
			// caller gave, and its extremes become HAT and LAT.
			if(Predict(availType, 3, 1, 1997, 30, 12, 2016, 30, out results) != 0)
			{
				MessageBox.Show("Problem computing stats.", "Error");
				return 1;
			}

			highest = -999999.9;
			lowest = 999999.9;
			highestIdx = -1;
			lowestIdx = -1;
			for(int j = 0; j < results.HLWcount; j++)
			{
				if(results.HLWz[j] > highest)
				{
					highest = results.HLWz[j];
					highestIdx = j;
				}

				if(results.HLWz[j] < lowest)
				{
					lowest = results.HLWz[j];
					lowestIdx = j;
				}
			}

			stats.HAT = highest;
			stats.HATDate = $"{results.HLWdd[highestIdx]:00}-{monthNames[results.HLWmm[highestIdx]]}-{results.HLWyy[highestIdx]:0000}";
			stats.LAT = lowest;
			stats.LATDate = $"{results.HLWdd[lowestIdx]:00}-{monthNames[results.HLWmm[lowestIdx]]}-{results.HLWyy[lowestIdx]:0000}";
			if(availType == EPredType.PRED_HW)
			{
				stats.LAT = -999.9;
				stats.LATDate = "Information can't be computed.";
			}

			if(availType == EPredType.PRED_LW)
			{
				stats.HAT = -999.9;
				stats.HATDate = "Information can't be computed.";
			}

			double hM2 = -999.9;
			double gM2 = -999.9;
			double hS2 = -999.9;
			double gS2 = -999.9;
			double hO1 = -999.9;
			double gO1 = -999.9;
			double hK1 = -999.9;
			double gK1 = -999.9;
			double hM4 = -999.9;
			double hMS4 = -999.9;
			bool hasM2 = false;
			bool hasS2 = false;
			bool hasO1 = false;
			bool hasK1 = false;
			bool hasM4 = false;
			bool hasMS4 = false;
			// Constituents are found by K code: 31, 36, 10, 17, 48 and 50 are read into the M2,
			// S2, O1, K1, M4 and MS4 variables. If a code appears twice, the later entry wins.
			// Absent codes keep -999.9 with their flag false.
			for(int k = 0; k < ndc; k++)
			{
				if(K[k] == 31)
				{
					hM2 = H[k];
					gM2 = G[k];
					hasM2 = true;
				}

				if(K[k] == 36)
				{
					hS2 = H[k];
					gS2 = G[k];
					hasS2 = true;
				}

				if(K[k] == 10)
				{
					hO1 = H[k];
					gO1 = G[k];
					hasO1 = true;
				}

				if(K[k] == 17)
				{
					hK1 = H[k];
					gK1 = G[k];
					hasK1 = true;
				}

				if(K[k] == 48)
				{
					hM4 = H[k];
					hasM4 = true;
				}

				if(K[k] == 50)
				{
					hMS4 = H[k];
					hasMS4 = true;
				}
			}

			// Harmonic levels are derived only for PortType 1 or 4. Types other than 1, 2 and 4
			// leave these stats as the caller supplied them.
			if(PortType == 1 || PortType == 4)
			{
				if(hasM2 && hasS2)
				{
					// Example: Z0 3.0, hM2 1.5 and hS2 0.5 give MHWS 5.0, MHWN 4.0, MLWN 2.0 and
					// MLWS 1.0, for a mean spring range of 4.0 and a neap range of 2.0.
					stats.MHWS = Z0 + hM2 + hS2;
					stats.MHWN = Z0 + hM2 - hS2;
					stats.MLWN = Z0 - (hM2 - hS2);
					stats.MLWS = Z0 - (hM2 + hS2);
					stats.MHW = Z0 + hM2;
					stats.MLW = Z0 - hM2;
					stats.MeanSpringRange = stats.MHWS - stats.MLWS;
					stats.MeanNeapRange = stats.MHWN - stats.MLWN;
					stats.MeanRange = stats.MHW - stats.MLW;
					// The phase lag is wrapped into 0 to 360 before being divided by the rate. A
					// lag of -10 becomes 350, giving an AgeOfTide of about 344.5.
					double phaseLag = gS2 - gM2;
					if(phaseLag < 0.0)
					{
						phaseLag += 360.0;
					}

					stats.AgeOfTide = phaseLag / 1.0158958;
					phaseLag = gK1 - gO1;
					if(phaseLag < 0.0)
					{
						phaseLag += 360.0;
					}

					stats.AgeOfDiurnalTide = phaseLag / 1.098033;
				}

				if(hasM2 && hasS2 && hasO1 && hasK1)
				{
					// Ratio of diurnal to semi-diurnal amplitudes. hO1 0.1, hK1 0.1, hM2 1.5 and
					// hS2 0.5 give 0.2/2.0 = 0.1, which is below 0.25, so the result is
					// Semi-diurnal.
					stats.TideType = (hO1 + hK1) / (hM2 + hS2);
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

				if(hasM2 && hasS2 && hasM4 && hasMS4)
				{
					// The bands are half-open: exactly 0.1 is Moderate and exactly 0.2 is
					// Significant.
					stats.ShallowWaterInfluence = (hM4 + hMS4) / (hM2 + hS2);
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

				if(hasM2)
				{
					// Example: gM2 of 145 gives about 5.0.
					stats.MHWI = gM2 / 28.9841042;
				}
			}

			// Secondary ports have no harmonics here, so harmonic-only values get -999.9. High and
			// low levels come from ht plus htdif in slots 1-2 and 3-4, matching the availability
			// checks in PredTypesAvailable.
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
				if(availType == EPredType.PRED_HLW || availType == EPredType.PRED_HW)
				{
					stats.MHWS = ht[1] + htdif[1];
					stats.MHWN = ht[2] + htdif[2];
				}
				else
				{
					stats.MHWS = -999.9;
					stats.MHWN = -999.9;
				}

				if(availType == EPredType.PRED_HLW || availType == EPredType.PRED_LW)
				{
					stats.MLWN = ht[3] + htdif[3];
					stats.MLWS = ht[4] + htdif[4];
				}
				else
				{
					stats.MLWN = -999.9;
					stats.MLWS = -999.9;
				}

				if(availType == EPredType.PRED_HLW)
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

		/// <summary>
		/// Encodes the supported prediction kinds as bits: 16 stats, 8 high and low, 4 high, 2 low,
		/// 1 intervals. A secondary port with complete differences and nswc 0 returns 16+8+4+2 =
		/// 30; any other port type with nswc 0 returns 31.
		/// </summary>
		public int PredTypesAvailable()
		{
			bool highsAndLows = true;
			bool intervals = true;
			bool highs = true;
			bool lows = true;
			bool stats = true;
			if(PortType == 2)
			{
				intervals = false;
			}

			if(nswc > 0)
			{
				intervals = false;
			}

			if(PortType == 2)
			{
				if(tm[1] == -9999 || tm[2] == -9999 || tmdif[1] == -9999 || tmdif[2] == -9999 || ht[1] < -99.0 || ht[2] < -99.0 || htdif[1] < -99.0 || htdif[2] < -99.0)
				{
					highs = false;
				}

				if(tm[3] == -9999 || tm[4] == -9999 || tmdif[3] == -9999 || tmdif[4] == -9999 || ht[3] < -99.0 || ht[4] < -99.0 || htdif[3] < -99.0 || htdif[4] < -99.0)
				{
					lows = false;
				}
			}

			if(nswc > 0)
			{
				stats = false;
				// Only SWC[1] is checked. rh1, rt1, xh1 and xt1 all within ±0.001 of zero clear
				// highs, and the matching values ending in 2 clear lows.
				if(Math.Abs(SWC[1].rh1) < 0.001 && Math.Abs(SWC[1].rt1) < 0.001 && Math.Abs(SWC[1].xh1) < 0.001 && Math.Abs(SWC[1].xt1) < 0.001)
				{
					highs = false;
				}

				if(Math.Abs(SWC[1].rh2) < 0.001 && Math.Abs(SWC[1].rt2) < 0.001 && Math.Abs(SWC[1].xh2) < 0.001 && Math.Abs(SWC[1].xt2) < 0.001)
				{
					lows = false;
				}
			}

			// High-and-low needs both halves available.
			if(!highs || !lows)
			{
				highsAndLows = false;
			}

			return (stats ? 16 : 0) + (highsAndLows ? 8 : 0) + (highs ? 4 : 0) + (lows ? 2 : 0) + (intervals ? 1 : 0);
		}
	}
} // end of namespace Melvovia
