/*
 * Holds the layout settings for a custom tide table as public fields: a string group and three
 * integer groups per text element (F, S, W and I), line counts, show flags, footer text,
 * selectors, month and column counts, and position offsets.
 */
namespace Melvovia
{
	public class CCustomTideTableParams
	{
		public string TitleF, SubtitleF, MonthF, DateF, DataF, FooterF;

		public int TitleS, SubtitleS, MonthS, DateS, DataS, FooterS;

		public int TitleW, SubtitleW, MonthW, DateW, DataW, FooterW;

		public int TitleI, SubtitleI, MonthI, DateI, DataI, FooterI;

		public int TitleLines, ColumnLines, FooterLines;

		public bool ShowDays, ShowMoons, ShowLatLng, ShowFooter, ShowTimeHeight;

		public string Footer;

		public int PortnameSelect;

		public int TimeZoneStmt;

		public int DatumStmt;

		public int MonthsPerPage, ColumnsPerMonth, NumColumns;

		public int XDateOffset, XTimeOffset, XHeightOffset, YDateOffset;

		public int YMarginOffset, XMarginOffset;

		/// <summary>
		/// Each new instance starts from the defaults below, and SetATTDefaults can be called again
		/// later to reset every field.
		/// </summary>
		public CCustomTideTableParams() => SetATTDefaults();

		public void SetATTDefaults()
		{
			TitleF = "Arial";
			SubtitleF = "Arial";
			MonthF = "Arial";
			DateF = "Arial Narrow Bold";
			DataF = "Arial";
			FooterF = "Arial";
			TitleS = 160;
			SubtitleS = 110;
			MonthS = 130;
			DateS = 160;
			DataS = 95;
			FooterS = 100;
			TitleW = 3;
			SubtitleW = 3;
			MonthW = 3;
			DateW = 0;
			DataW = 0;
			FooterW = 0;
			TitleI = 0;
			SubtitleI = 0;
			MonthI = 0;
			DateI = 0;
			DataI = 0;
			FooterI = 0;
			TitleLines = 0;
			ColumnLines = 0;
			FooterLines = 0;
			ShowDays = true;
			ShowMoons = true;
			ShowLatLng = true;
			ShowFooter = true;
			ShowTimeHeight = true;
			Footer = "Data computed by Valnevan-4 (Harbourline Systems Inc)";
			PortnameSelect = 1;
			TimeZoneStmt = 1;
			DatumStmt = 1;
			MonthsPerPage = 4;
			ColumnsPerMonth = 2;
			// Derived once here: 4 months times 2 columns gives 8. Later changes to MonthsPerPage
			// or ColumnsPerMonth do not update NumColumns.
			NumColumns = ((MonthsPerPage * ColumnsPerMonth));
			XDateOffset = 26;
			XTimeOffset = 60;
			XHeightOffset = 94;
			YDateOffset = 0;
			XMarginOffset = 0;
			YMarginOffset = 0;
		}
	}
} // end of namespace Melvovia
