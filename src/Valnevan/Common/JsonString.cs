/*
 * Parses a notifications response by plain string splitting, keeps only the entries whose version
 * range includes the running program's version, and formats them as text. The constructor cuts the
 * input at each '{', pulls quoted values by key from each piece, and fills parallel arrays indexed
 * 0 to NumEntries-1. Both formatting methods read only those arrays. One shows entries created
 * after a given time and reports whether any were errors. The other shows all errors plus recent
 * info entries.
 */
using System;
using System.Windows;

namespace Melvovia {
    public class JsonString {

        /// <summary>
        /// This value is compared directly with each entry's range, so it must use the same
        /// major*10000+minor*100+patch form that VersionString2Int produces.
        /// </summary>
        private int ExeVersionInt;

        /// <summary>
        /// The parallel arrays are sized to maxobjects, and only the first NumEntries slots hold
        /// kept entries.
        /// </summary>
        public string[] severity;
        public string[] body;
        public string[] contact;
        public string[] created;
        public string[] timesince_created;
        public int[] target_ver_min;
        public int[] target_ver_max;

        public int NumEntries;
        /// <summary>
        /// Returns the quoted text after the first occurrence of key. For example, a piece
        /// containing "severity":"error" leaves ":"error"... after the split; the quotes after the
        /// colon sit at 2 and 8, so Substring(3, 5) gives error.
        /// </summary>
        private string GetValue(string key, string src) {
            string[] s1 = { key };
            string[] s4 = new string[20];
            s4 = src.Split(s1, StringSplitOptions.RemoveEmptyEntries);
            // Split yields a single piece when the key does not occur, giving an empty result.
            if (s4.Length == 1)
                return "";
            int iv = s4[1].IndexOf(':');
            int iv2 = s4[1].IndexOf("\"", iv + 1);
            int iv3 = s4[1].IndexOf("\"", iv2 + 1);

            return s4[1].Substring(iv2 + 1, iv3 - iv2 - 1);
        }
        /// <summary>
        /// An empty string gives -1 with no message. Fewer than three parts or a non-numeric part
        /// throws inside the try, which shows a message and gives -1.
        /// </summary>
        public void VersionString2Int(string sver, ref int iver) {
            if (sver == "") {
                iver = -1;
                return;
            }
            // format "4.2.1" => 40201
            string[] s4 = new string[5];

            s4 = sver.Split(new char[] { '.', ',' }, 5);

            try {
                iver = (int.Parse(s4[0]) * 10000) + (int.Parse(s4[1]) * 100) + (int.Parse(s4[2]));
            } catch {
                MessageBox.Show("Error interpreting the noficications response from the server #1.");
                iver = -1;
            }
        }

        private string OrigString = "";

        /// <summary>
        /// maxobjects caps both the number of pieces split from the input and the capacity of every
        /// array. The last piece keeps any remaining text.
        /// </summary>
        public JsonString(string src, int _ExeVersion, int maxobjects = 250) {
            OrigString = src;
            ExeVersionInt = _ExeVersion;
            string[] s1 = new string[maxobjects];
            severity = new string[maxobjects];
            body = new string[maxobjects];
            contact = new string[maxobjects];
            created = new string[maxobjects];
            timesince_created = new string[maxobjects];
            target_ver_min = new int[maxobjects];
            target_ver_max = new int[maxobjects];
            // split the data along '{'
            s1 = OrigString.Split(new char[] { '{' }, maxobjects);
            // Input with no '{' produces no entries.
            if (s1.Length <= 1) {
                NumEntries = 0;
                return;
            }
            // remove any entries with a wrong version number...
            int iSt = 1;

            // The text before the first '{' is skipped unless it contains "body" after its first
            // character.
            if (s1[0].IndexOf("body") > 0)
                iSt = 0;
            int j = 0;
            string ss;
            int iMyMinVer = 0;
            int iMyMaxVer = 0;
            for (int i = iSt; i < s1.Length; i++) {
                ss = GetValue("target_ver_min", s1[i]);
                VersionString2Int(ss, ref iMyMinVer);

                // A missing or unreadable minimum means no lower bound, and a missing maximum
                // becomes 99999. An entry with neither bound therefore applies to every version.
                if (iMyMinVer == -1)
                    iMyMinVer = 0;
                ss = GetValue("target_ver_max", s1[i]);
                VersionString2Int(ss, ref iMyMaxVer);

                if (iMyMaxVer == -1)
                    iMyMaxVer = 99999;
                // Kept entries are packed from index 0 using j, so dropped entries leave no gaps.
                // An entry without a severity counts as info.
                if (ExeVersionInt >= iMyMinVer && ExeVersionInt <= iMyMaxVer) {
                    severity[j] = GetValue("severity", s1[i]);
                    body[j] = GetValue("body", s1[i]);
                    contact[j] = GetValue("contact", s1[i]);
                    created[j] = GetValue("created", s1[i]);
                    timesince_created[j] = GetValue("timesince_created", s1[i]);
                    target_ver_min[j] = iMyMinVer;
                    target_ver_max[j] = iMyMaxVer;
                    if (severity[j] == "")
                        severity[j] = "info";
                    j++;
                }

            }
            NumEntries = j;
        }

        // Get the notification string only for entries created since LastNotify.
        // ShowDlg is set when critical notifications were found.
        public string GetNotificationsString(DateTime LastNotify, ref bool ShowDlg) {
            int iy,im,id,ih, im1;
            bool FlgErr = false, FlgInfo = false;
            string sERR = "", sInfo = "";
            for (int i = 0; i < NumEntries; i++) {
                // created must hold the year at 0-3, month at 5-6, day at 8-9, hour at 11-12 and
                // minute at 14-15; anything else makes Convert or DateTime throw.
                iy = Convert.ToInt32(created[i].Substring(0, 4));
                im = Convert.ToInt32(created[i].Substring(5, 2));
                id = Convert.ToInt32(created[i].Substring(8, 2));
                ih = Convert.ToInt32(created[i].Substring(11, 2));
                im1 = Convert.ToInt32(created[i].Substring(14, 2));
                DateTime dtc = new DateTime(iy,im,id,ih,im1,0);
                // Only entries strictly later than LastNotify are shown. Severities other than
                // error and info are skipped.
                if (LastNotify.Ticks < dtc.Ticks) {
                    if (severity[i] == "error") {
                        if (!FlgErr) {  
                            sERR += "CRITICAL NOTIFICATIONS (Most recent at the top)\n\n";
                        }
                        sERR += "  > " + created[i].Substring(0, 10) + ": " + body[i] + "\n\n";
                        FlgErr = true;
                    }
                    if (severity[i] == "info") {
                        if (!FlgInfo) {
                            sInfo += "STANDARD NOTIFICATIONS\n\n";
                        }
                        sInfo += "  > " + created[i].Substring(0, 10) + ": " + body[i] + "\n";
                        FlgInfo = true;
                    }
                }
            }
            // Each section gets a fixed placeholder when empty, so the result always has both
            // sections. ShowDlg is true only when a new error entry exists.
            if (!FlgErr) {
                sERR = "CRITICAL NOTIFICATIONS: None found\n\n";
                ShowDlg = false;
            } else
                ShowDlg = true;
            if (!FlgInfo)
                sInfo = "STANDARD NOTIFICATIONS: None found\n";
            return sERR + sInfo;
        }

        // Older form: all critical notifications, plus info notifications from the last 30 days...
        public string GetNotificationsStringOLD(int select = 0) {
            string s1 = "";
            bool flg = true;
            bool IsSet = false;
            bool FlgInfo1 = false;
            for (int i = 0; i < NumEntries; i++) {
                if (severity[i] == "error") {
                    if (flg) {
                        if (select != 2)
                            s1 += "CRITICAL NOTIFICATIONS (Most recent at the top)\n\n";
                        flg = false;
                    }
                    s1 += "  > " + created[i].Substring(0, 10) + ": " + body[i] + "\n\n";
                    IsSet = true;
                }
            }
            if (select == 0) {      // only show info notes if required
                flg = true;
                int iy, im, id, ih, im1;

                for (int i = 0; i < NumEntries; i++) {
                    iy = Convert.ToInt32(created[i].Substring(0, 4));
                    im = Convert.ToInt32(created[i].Substring(5, 2));
                    id = Convert.ToInt32(created[i].Substring(8, 2));
                    ih = Convert.ToInt32(created[i].Substring(11, 2));
                    im1 = Convert.ToInt32(created[i].Substring(14, 2));
                    DateTime dt = new DateTime(iy, im, id, ih, im1, 0);
                    // Age is measured from the local clock against the parsed creation time as-is,
                    // with no time-zone conversion.
                    TimeSpan ts = DateTime.Now - dt;
                    double d1 = ts.TotalDays;
                    if (severity[i] == "info" && d1 < 30) {
                        if (flg) {

                            s1 += "NOTIFICATIONS (in last 30 days)\n\n";
                            flg = false;
                        }
                        s1 += "  > " + created[i].Substring(0, 10) + ": " + body[i] + "\n\n";
                        FlgInfo1 = true;
                    }
                }
            }
            // The fallback replaces the whole text whenever nothing was added, including when
            // select hides info entries and there are no errors.
            if (NumEntries == 0 || (!FlgInfo1 && !IsSet)) {
                s1 = "NOTIFICATIONS\n\n  > There are currently no notifications to display";
            }
            return s1;
        }
    }
}
