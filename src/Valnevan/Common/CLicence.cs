/*
 * Locates a binary licence file, decodes its fields in the constructor into get-only properties,
 * and answers validity, date-range and display queries from them. The constructor tries eight
 * fixed locations in turn and uses the first file that exists. If none exists or the file cannot
 * be opened, it sets the licence type to -1 and leaves every other property at its default.
 * IsValid, CheckDate and ToString only read these properties, so they rely on the constructor
 * having completed a read.
 */
using System;
using System.IO;
using System.Windows;

namespace Melvovia
{
    /// <summary>
    /// Every property is get-only, so all licence values are set once, inside the constructor.
    /// </summary>
    class CLicence
    {

        /// <summary>
        /// filename is appended to each search folder. ProgPath is joined to it with no separator,
        /// so it must already end with one for the last candidate to resolve.
        /// </summary>
        public CLicence(string filename,string ProgPath)
        {
            // Look in each location in order looking for the licence...
            // 1. CommonApplicationData\Melvovia - this is the preferred location, or
            // 2. User profile folder
            // 3. User profile folder\Melvovia
            // 4. Desktop
            // 5. User App Data
            // 6. Documents
            // 7. Documents\Melvovia
            // 8. Program folder

            string fullfile, s1;
            // All eight candidate paths are built up front so that, when none exists, the message
            // box can list every one of them.
            s1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Poltips4\" + filename;
            // fullfile starts as the second candidate, so when that file exists the empty branch
            // below keeps it without reassignment.
            fullfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\" + filename;
            string fullfile1 = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Poltips4\" + filename;
            string fullfile2 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + filename;
            string fullfile2a = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + filename;
            string fullfile2b = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + filename;
            string fullfile2c = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Poltips4\" + filename;
            string fullfile3 = ProgPath + filename;

            // The nested checks give strict priority: the first existing file wins even if later
            // locations also hold a licence.
            if (File.Exists(s1))
            {
                fullfile = s1;
            }
            else
            {
                if (File.Exists(fullfile))
                {
                    // do nothing, we have the license...
                }
                else
                {
                    if (File.Exists(fullfile1))
                    {
                        fullfile = fullfile1;
                    }
                    else
                    {
                        if (File.Exists(fullfile2))
                            fullfile = fullfile2;
                        else
                        {
                            if (File.Exists(fullfile2a))
                                fullfile = fullfile2a;
                            else
                            {
                                if (File.Exists(fullfile2b))
                                    fullfile = fullfile2b;
                                else
                                {
                                    if (File.Exists(fullfile2c))
                                        fullfile = fullfile2c;
                                    else
                                    {
                                        if (File.Exists(fullfile3))
                                            fullfile = fullfile3;
                                        else
                                        {
                                            // No licence was found anywhere. The type of -1 makes
                                            // IsValid return false, and all other properties keep
                                            // their defaults.
                                            MessageBox.Show(s1 + "\n" + fullfile + "\n" + fullfile1 + "\n" + fullfile2 + "\n" + fullfile2a + "\n" + fullfile2b + "\n" + fullfile2c + "\n" + fullfile3 + "\n", "Licence not fond in any of these locations...");
                                            LIC_LicenceType = -1;
                                            return;
                                        }
                               
                                    }
                                }

                            }
                        }

                    }
                }

            }
            // If we are here we know that the licence file exists...
            FileStream lfs;
            // An exception while opening is shown in full and treated like a missing licence.
            try
            {
                lfs = File.Open(fullfile, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e)
            {
                MessageBox.Show("Licence Read Failed creating the FileStream object\n\n" + e.ToString(), "CRITICAL ERROR 0002");
                LIC_LicenceType = -1;
                return;
            }

            BinaryReader lbw;
            try
            {
                lbw = new BinaryReader(lfs);
            }
            catch
            {
                MessageBox.Show("Licence Read Failed creating the Binary Reader", "CRITICAL ERROR 0003");
                LIC_LicenceType = -1;
                return;
            }

            double[] dBits = new double[2];
            double[] dBits1 = new double[2];
            double dy0, dy1, dy01;

            // decode and read the 2 years encoded in 2 numbers...
            dy0 = lbw.ReadDouble();
            // The second stored double holds the sum of both encoded values, so subtracting the
            // first recovers the second encoded value.
            dy1 = lbw.ReadDouble() - dy0;

            // Each year is taken as the cube root of the encoded value's distance from 1.2, signed
            // by the encoded value, then multiplied by 3.7 and offset by 1990.
            dy01 = Math.Pow(Math.Abs(dy0 - 1.2), 0.3333333333);
            dy01 *= (dy0 < 0) ? -1 : 1;
            dBits1[0] = dy01 * 3.7 + 1990;

            dy01 = Math.Pow(Math.Abs(dy1 - 1.2), 0.3333333333);
            dy01 *= (dy1 < 0) ? -1 : 1;
            dBits1[1] = dy01 * 3.7 + 1990;

            // These steps measure how far each positive decoded year lies from the nearest whole
            // number. Adding 0.5, dropping the integer part and subtracting 0.5 does this: for
            // example, 2020.0004 becomes 2020.5004, then 0.5004, then 0.0004.
            dBits[0] = dBits1[0] + 0.5;
            dBits[1] = dBits1[1] + 0.5;
            dBits[0] = dBits[0] - (int)(dBits[0]);
            dBits[1] = dBits[1] - (int)(dBits[1]);

            dBits[0] -= 0.5;
            dBits[1] -= 0.5;


            // A year more than 0.001 from a whole number counts as damage. Environment.Exit then
            // ends the whole process with code 1, instead of marking the licence invalid.
            if (Math.Abs(dBits[0]) > 0.001 || Math.Abs(dBits[1]) > 0.001)
            {
                MessageBox.Show("Licence file is damaged - contact the Tide Software Office.\n\nValnevan will now close.","error");
                Environment.Exit(1);
            }

            // Adding 0.5 before truncating rounds to the nearest year. After the check above, each
            // value is already within 0.001 of that year.
            LIC_StartYear = (int)(dBits1[0] + 0.5);
            LIC_EndYear = (int)(dBits1[1] + 0.5);
            
            
            // The remaining fields follow in a fixed order: six 32-bit integers, a 128-character
            // name, then the limited-ports flag. Reading them out of order would misassign every
            // later value.
            LIC_LicenceType = lbw.ReadInt32();

            LIC_Network = lbw.ReadInt32();
            LIC_CustomTT = lbw.ReadInt32();
            LIC_HC = lbw.ReadInt32();
            LIC_Demo = lbw.ReadInt32();
            LIC_Company = lbw.ReadInt32();

            char[] Ch = new char[128];
            // ReadChars counts characters in the reader's encoding (UTF-8 by default), not bytes.
            // Trailing NUL padding is trimmed from the name.
            Ch = lbw.ReadChars(128);
            LIC_CompanyName = new string(Ch);
            LIC_CompanyName = LIC_CompanyName.TrimEnd('\0');

            LIC_LimitedPorts = lbw.ReadInt32();

            // The port count and list are read only when the flag is positive. Otherwise
            // LIC_NumPorts stays 0 and LIC_Ports stays null.
            if (LIC_LimitedPorts > 0)
            {
                LIC_NumPorts = lbw.ReadInt32();
                LIC_Ports = new string[LIC_NumPorts];
                for (int i = 0; i < LIC_NumPorts; i++)
                {
                    // Each port name fills a fixed 32-character slot and is cut at its first NUL.
                    char[] lCh = new char[32];
                    lCh = lbw.ReadChars(32);
                    LIC_Ports[i] = new string(lCh);
                    int index1 = LIC_Ports[i].IndexOf('\0');
                    LIC_Ports[i] = LIC_Ports[i].Substring(0, index1);
                }
            }
            return;
        }

        /// <summary>
        /// Is the licence valid
        /// </summary>
        /// <returns>
        ///   True if the licence is valid, False if invalid</returns>
        public bool IsValid()
        {
            // Only types 0 to 3 count as valid, so the -1 set on any read failure makes this
            // return false.
            if (LIC_LicenceType < 0 || LIC_LicenceType > 3)
                return false;
            return true;
        }

        /// <summary>
        /// Checks dates to see if the licence is valid for the range specified
        /// </summary>
        /// <param name="sdd">Start date day</param>
        /// <param name="smm">Start date month</param> 
        /// <param name="syy">Start date year</param>
        /// <param name="edd">End date day</param>
        /// <param name="emm">End date month</param>
        /// <param name="eyy">End date year</param>
        /// <returns>True if the dates fall within the licence dates</returns>
        public bool CheckDate(int sdd, int smm, int syy, int edd, int emm, int eyy)
        {
            // Start and end are tested separately, and day and month matter only for one boundary
            // day on each side. For example, with a 2020 to 2022 licence, the range 31/12/2019 to
            // 1/1/2023 passes. A start of 30/12/2019 fails.
            bool flg1 = false, flg2 = false;
            if (syy >= LIC_StartYear && syy <= LIC_EndYear)
                flg1 = true;
            if (syy == LIC_StartYear - 1 && smm == 12 && sdd == 31)
                flg1 = true;
            if (eyy >= LIC_StartYear && eyy <= LIC_EndYear)
                flg2 = true;
            if (eyy == LIC_EndYear + 1 && emm == 1 && edd == 1)
                flg2 = true;
            if (flg1 && flg2)
                return true;

            return false;
        }

        public override string ToString()
        {
            // Each flag value is used directly as an index into its label array, so the values
            // must lie within these arrays' ranges. Custom tide tables and own harmonics share
            // ttlt.
            string[] llt = { "Standard", "Custom/Publish", "UserData", "TSO Internal" };
            string[] nnlt = { "None", "Up to 3 users", "Up to 5 users", "Unlimited within organisation" };
            string[] ttlt = { "Not available (contact TSO if required)", "Available" };
            string[] dlt = { "Full version", "Demo version only" };
            string[] lplt = { "No - all ports available", "Yes" };
            string s1;

            string TempStr = String.Format("{0} to {1}\n", LIC_StartYear, LIC_EndYear);

            s1 = "This software is licenced to: " + LIC_CompanyName + "\n"
                   + "Licence duration:   " + TempStr
                   + "Licence type:       " + llt[LIC_LicenceType] + "\n"
                   + "Full / Demo:        " + dlt[LIC_Demo] + "\n"
                   + "Network licence:    " + nnlt[LIC_Network] + "\n"
                   + "Custom tide tables: " + ttlt[LIC_CustomTT] + "\n"
                   + "Use own harmonics:  " + ttlt[LIC_HC] + "\n"
                   + "Limited ports:      " + lplt[LIC_LimitedPorts] + "\n";

            // Ports are listed only when the flag is exactly 1, although the constructor reads
            // them for any positive value.
            if (LIC_LimitedPorts == 1)
            {
                for (int i = 0; i < LIC_NumPorts; i++)
                {
                    s1 = s1 + "  > " + LIC_Ports[i] + "\n";
                }
            }

            if (LIC_Demo == 1)
            {
                s1 += "\nThis is a demo version of Valnevan-4.  The software may reduce the accuracy of the predicted data.  Therefore it should not be used for any purpose other than to evaluate the functionality of the software.\n";
            }
            return s1;

        }

        public int LIC_StartYear { get; }
        public int LIC_EndYear { get; }
        public int LIC_LicenceType { get; }
        //   0=Standard
        //   1=Custom/Publish
        //   2=UserData
        //   3=Internal use
        public int LIC_Network { get; }
        //   0 = No network licence
        //   1 = Up to 3 users
        //   2 = Up to 5 users
        //   3 = Unlimited users in the organisation
        public int LIC_CustomTT { get; }
        // 0 = No  1 = Yes
        public int LIC_HC { get; }
        // 0 = standard harmonics 1 = own harmonics
        public int LIC_Demo { get; }
        // 0 = Standard version 1 = Demo version
        public int LIC_Company { get; }

        public string LIC_CompanyName { get; }
        public int LIC_LimitedPorts { get; }
        public int LIC_NumPorts { get; }
        public string[] LIC_Ports { get; }
    }
}
