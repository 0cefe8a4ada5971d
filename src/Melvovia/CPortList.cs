/*
 * Builds an in-memory table of ports from one or two index.dat files, then reads each port's data
 * on demand from the companion data files. The constructor parses each index line into parallel
 * arrays that share one index, so entry i of every array describes the same port. It pulls the
 * type, record numbers, status text, long name, threshold tags and optional coordinates from the
 * line, then rejects duplicate names. The intended order is construction, then SetLicencedFlag,
 * then GetPort, because GetPort copies the Licensed flag that SetLicencedFlag fills. GetPort picks
 * its source by port type: constant.dat for type 1, usercon.dat for type 4, and constant.dat plus
 * diffs.dat for type 2.
 */
using System;
using System.IO;
using System.Windows;


namespace Melvovia
{
    class CPortList
    {
        private const int MAXHC = 115;

        /// <summary>
        /// Every file path is built by plain concatenation, so ProgPath and ProgDataPath must
        /// already end with a directory separator.
        /// </summary>
        public readonly string indexFilename;
        public readonly string indexFilename2;
        public readonly string conFilename;
        /// <summary>
        /// Set in the constructor to either the program folder or the data folder, depending on
        /// UserconInExeFolder.
        /// </summary>
        public readonly string uconFilename;
        public readonly string diffsFilename;
        public readonly string latlongFilename;
        /// <summary>
        /// Ends up as the count of ports actually kept, so only indexes 0 to NumPorts-1 of the
        /// arrays below hold data, even though the arrays stay at their full allocated length.
        /// </summary>
        public readonly int NumPorts;

        public string[] PortName;       //maximumsize=30 chars. 2022
        public int[] PortType;          //1,2 or 4 - following the NTSLF definitions as is the case everywhere in PT3. 2022
        /// <summary>
        /// Record key for the port's own data: a constant.dat record number for type 1, the first
        /// usercon.dat line of the block for type 4, and the diffs.dat line for type 2. All three
        /// are 1-based.
        /// </summary>
        public int[] PortRec;           // 2022
        /// <summary>
        /// For type 2 ports, the constant.dat record used for harmonics, matched through
        /// GetReferencePortName against the PortRec of a type 1 port.
        /// </summary>
        public int[] PortRef;           // 2022
        /// <summary>
        /// Text taken from columns 42 to 121 of the index line, trimmed. It can carry the tags
        /// [TGN], [#LT:..], [#HT:..] and {lat,lon} that the constructor parses.
        /// </summary>
        public string[] PortStatus;     // 2022

        //Plus a few other thing I've added since to have some extended functionality
        public string[] PortLongName;   // 2022
        /// <summary>
        /// True only when the status text contains "[TGN]".
        /// </summary>
        public bool[] Ntslf;            // 2022


        //Licensing
        public bool[] Licensed;

        //Added later to allow use of the location database
        public double[] Latitude;
        /// <summary>
        /// Together with Latitude, holds the decimal coordinates from a {lat,lon} status tag. Both
        /// stay at 999.9 when the tag is absent or unreadable, and GetPort treats a latitude below
        /// 90 as present.
        /// </summary>
        public double[] Longitude;

        //Added later to allow use of the visual thresholds
        public char[] ThresholdType;
        /// <summary>
        /// Together with ThresholdType ('X' none, 'L' from a [#LT:] tag, 'H' from a [#HT:] tag),
        /// holds the two numbers read from the tag. Both values are 0.0 when the type is 'X'.
        /// </summary>
        public double[] ThresholdVal;
        public double[] ThresholdSetTo;


        /// <summary>
        /// Any structural error in an index line shows a message and ends the process. Malformed
        /// threshold or location tags only produce a warning and leave that port's values at their
        /// defaults.
        /// </summary>
        public CPortList(int x, string ProgPath, string ProgDataPath, bool UserconInExeFolder)
        {
            indexFilename = ProgPath + "index.dat";
            indexFilename2 = ProgDataPath + "index.dat";
            conFilename = ProgPath + "constant.dat";
            diffsFilename = ProgPath + "diffs.dat";
            latlongFilename = ProgPath + "latlong.txt";

            // Counts how many index files the loop below may read. With usercon.dat in the program
            // folder only the program-folder index is read; otherwise both are read, program
            // folder first.
            int num_file_sources = 0;
            if(UserconInExeFolder)
            {
                uconFilename = ProgPath + "usercon.dat";
                num_file_sources = 1;
            }
            else
            {
                uconFilename = ProgDataPath + "usercon.dat";
                num_file_sources = 2;
            }



            //Read the index file(s) to find the ports.  If neither file exists the program closes

            int tide_files_present = 0;
            // A bit mask: 1 means the program-folder index exists and 2 means the data-folder
            // index exists. With only the data-folder file present and UserconInExeFolder true,
            // the mask is 2 and the single pass skips it, so no ports are loaded.
            if (File.Exists(indexFilename)) { tide_files_present++; }
            if (File.Exists(indexFilename2)) { tide_files_present += 2; }
            // With neither file present the process exits here. The NumPorts assignment only
            // satisfies the readonly field rule before Exit.
            if (tide_files_present == 0) { MessageBox.Show("Can't find either:\n\n" + indexFilename + "\n  or\n" + indexFilename2 + ".\n\nUnable to continue. Reinstall the software and try again.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Hand); NumPorts = 0; System.Environment.Exit(1); }

            int fc = 0;
            // Fixed capacity shared by both files: all kept lines from both index files are
            // appended to the same arrays through j, so at most 1000 ports fit.
            NumPorts = 1000;

            PortName = new string[NumPorts];
            PortType = new int[NumPorts];
            PortRec = new int[NumPorts];
            PortRef = new int[NumPorts];
            PortStatus = new string[NumPorts];

            PortLongName = new string[NumPorts];
            Ntslf = new bool[NumPorts];

            Licensed = new bool[NumPorts];

            Latitude = new double[NumPorts];
            Longitude = new double[NumPorts];

            ThresholdType = new char[NumPorts];
            ThresholdVal = new double[NumPorts];
            ThresholdSetTo = new double[NumPorts];

            string line;

            string[] zz;
            int[] iii;
            // Next free slot. It carries over from the first file into the second, so the second
            // file's ports follow the first file's.
            int j = 0;

            // Set when any threshold or location tag cannot be parsed, so the warning is shown
            // once per file rather than once per bad line. The flags are not cleared between
            // files.
            bool any_ins = false;
            bool any_locns = false;

            iii = new int[3];
            for (int i = 0; i < num_file_sources; i++)
            {
                StreamReader sr;
                // The mask bit decides whether source i is opened; a missing file is simply
                // skipped.
                if (i == 0 && ((tide_files_present & 1) > 0)) { sr = new StreamReader(indexFilename); }
                else if (i == 1 && ((tide_files_present & 2) > 0)) { sr = new StreamReader(indexFilename2); }
                else { continue; }
                

                while (!sr.EndOfStream)
                {
                    line = "";
                    try
                    {
                        line = sr.ReadLine();
                    }
                    catch
                    {
                        MessageBox.Show("Problem with reading the index.dat file (#72653).  Unable to read the 3 numeric values.", "Valnevan Error");
                        System.Environment.Exit(1);
                    }

                    //An ordinary port has a type of 1, 2, 4 (or possibly 3).  Lines with a type above 4 are ignored.
                    //Port names are truncated to 30 characters.

                    if (line == null || line == "" || line.Length < 40) { continue; }


                    zz = null;
                    try
                    {
                        // Columns 31 to 40 hold the three integers type, rec and ref separated by
                        // spaces. A line of exactly 40 characters passes the length guard but
                        // makes this Substring throw, which leads to the exit path.
                        zz = line.Substring(31, 10).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    catch
                    {
                        MessageBox.Show("Problem with reading the index.dat file (#33784).  Unable to read the 3 numeric values.", "Valnevan Error");
                        System.Environment.Exit(1);
                    }


                    // Splitting drops empty entries, so "  1 23  4" yields 3 tokens, while a
                    // missing or extra number gives a count other than 3 and ends the process.
                    if (zz.Length != 3) { MessageBox.Show("Problem with reading the index.dat file (#85634).  Can't extract precisely 3 numeric values.", "Valnevan Error"); System.Environment.Exit(1); }

                    try
                    {
                        iii[0] = Convert.ToInt32(zz[0]);
                        iii[1] = Convert.ToInt32(zz[1]);
                        iii[2] = Convert.ToInt32(zz[2]);
                    }
                    catch
                    {
                        MessageBox.Show("Problem with reading the index.dat file (#24368).  Unable to read the 3 numeric values.", "Valnevan Error");
                        System.Environment.Exit(1);
                    }

                    // The type is accepted in the range 0 to 8; the message text says 1 to 8.
                    if (iii[0] < 0 || iii[0]>8) { MessageBox.Show("Problem with reading the index.dat file (#18673).  First numberic value must be in range 1 to 8.", "Valnevan Error"); System.Environment.Exit(1); }


                    // Types 5 to 8 are counted in fc and not stored, so they take no slot and do
                    // not advance j.
                    if (iii[0] > 4) { fc++; continue; }

                    try
                    {
                        // The name is the first 30 columns with trailing whitespace removed, so
                        // names are compared without padding by DuplicatePortCheck, SearchByName
                        // and GetLocation.
                        PortName[j] = line.Substring(0, 30).TrimEnd(new char[] { ' ', '\t', '\n', '\r' });
                    }
                    catch
                    {
                        MessageBox.Show("Problem with reading the index.dat file (#89953).  Problem reading the port name", "Valnevan Error");
                        System.Environment.Exit(1);
                    }

                    PortType[j] = iii[0];
                    PortRec[j] = iii[1];
                    PortRef[j] = iii[2];

                    // Lines of 42 characters or fewer carry no status or long name, and both are
                    // stored as empty strings so later Contains calls never see null.
                    int L = line.Length;
                    if (L <= 42)
                    {
                        PortStatus[j] = "";
                        PortLongName[j] = "";
                    }
                    else
                    {
                        try
                        {
                            // Status is at most 80 characters, columns 42 to 121. For example, a
                            // 100-character line gives a status of columns 42 to 99 and no long
                            // name.
                            if (L > 122 ) { PortStatus[j] = line.Substring(42, 80).TrimEnd(new char[] { ' ', '\t', '\n', '\r' }); }
                            else { PortStatus[j] = line.Substring(42, L - 42).TrimEnd(new char[] { ' ', '\t', '\n', '\r' }); }
                            
                            // Everything from column 122 on is the long name. At exactly 122
                            // characters this yields an empty string.
                            if (L >= 122) { PortLongName[j] = line.Substring(122).TrimEnd(new char[] { ' ', '\t', '\n', '\r' }); }
                            else { PortLongName[j] = ""; }
                        }
                        catch
                        {
                            MessageBox.Show("Problem with reading the index.dat file (#53328).  Problem reading status or longname", "Valnevan Error");
                            System.Environment.Exit(1);
                        }
                    }

                    Ntslf[j] = false;
                    // Case-sensitive: only the exact text [TGN] sets the flag.
                    if (PortStatus[j] != "" && PortStatus[j].Contains("[TGN]")) { Ntslf[j] = true; }



                    //Look for threshold variable:
                    ThresholdType[j] = (char)'X';
                    ThresholdVal[j] = 0.0;
                    ThresholdSetTo[j] = 0.0;

                    // A tag such as "[#LT:1.5 2.0]" is cut at the first ']' after it and split on
                    // space, tab and ':' into "[#LT", "1.5" and "2.0". The last two become
                    // ThresholdVal and ThresholdSetTo, with type 'L'.
                    if (PortStatus[j].Contains("[#LT:"))
                    {
                        int i1 = PortStatus[j].IndexOf("[#LT:");
                        int i2 = PortStatus[j].IndexOf("]", i1);
                        if (i2 - i1 < 6) { MessageBox.Show("Problem with threshold value specified in index.dat", "Valnevan Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                        else
                        {
                            // When i2 is -1 (no closing bracket) the difference is negative, so
                            // the length guard above catches it before this Substring runs.
                            // "[#LT:]" gives a difference of 5 and is also rejected.
                            zz = PortStatus[j].Substring(i1, i2 - i1).Split(new char[] { ' ', '\t', ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (zz.Length != 3)
                            {
                                any_ins = true;
                                ThresholdType[j] = (char)'X';
                                ThresholdVal[j] = 0.0;
                                ThresholdSetTo[j] = 0.0;
                            }
                            else
                            {
                                ThresholdType[j] = (char)'L';
                                try
                                {
                                    ThresholdVal[j] = Convert.ToDouble(zz[1]);
                                    ThresholdSetTo[j] = Convert.ToDouble(zz[2]);
                                }
                                catch
                                {
                                    any_ins = true;
                                    ThresholdType[j] = (char)'X';
                                    ThresholdVal[j] = 0.0;
                                    ThresholdSetTo[j] = 0.0;
                                }
                            }
                        }
                    }

                    // Parsed the same way as the low tag, but with type 'H'. This runs after the
                    // low tag, so when both tags are present the high tag's values replace the low
                    // ones.
                    if (PortStatus[j].Contains("[#HT:"))
                    {
                        int i1 = PortStatus[j].IndexOf("[#HT:");
                        int i2 = PortStatus[j].IndexOf("]", i1);
                        if (i2 - i1 < 6) { MessageBox.Show("Problem with threshold value specified in index.dat", "Valnevan Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                        else
                        {
                            zz = PortStatus[j].Substring(i1, i2 - i1).Split(new char[] { ' ', '\t', ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (zz.Length != 3)
                            {
                                any_ins = true;
                                ThresholdType[j] = (char)'X';
                                ThresholdVal[j] = 0.0;
                                ThresholdSetTo[j] = 0.0;
                            }
                            else
                            {
                                ThresholdType[j] = (char)'H';
                                try
                                {
                                    ThresholdVal[j] = Convert.ToDouble(zz[1]);
                                    ThresholdSetTo[j] = Convert.ToDouble(zz[2]);
                                }
                                catch
                                {
                                    any_ins = true;
                                    ThresholdType[j] = (char)'X';
                                    ThresholdVal[j] = 0.0;
                                    ThresholdSetTo[j] = 0.0;
                                }
                            }
                        }
                    }


                    //Look for location coordinates:
                    Latitude[j] = 999.9;
                    Longitude[j] = 999.9;

                    if (PortStatus[j].Contains("{"))
                    {
                        int i1 = PortStatus[j].IndexOf("{");
                        int i2 = PortStatus[j].IndexOf("}", i1);
                        if (i2 - i1 < 3) { MessageBox.Show("Problem with location values specified in index.dat", "Valnevan Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                        else
                        {
                            // The Substring skips the braces themselves, so "{}" (difference 1) is
                            // rejected by the guard above rather than producing an empty token
                            // list.
                            zz = PortStatus[j].Substring(i1 + 1, i2 - i1 - 1).Split(new char[] { ' ', '\t', ',',';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (zz.Length != 2)
                            {
                                any_locns = true;
                                Latitude[j] = 999.9;
                                Longitude[j] = 999.9;
                            }
                            else
                            {
                                try
                                {
                                    Latitude[j] = Convert.ToDouble(zz[0]);
                                    Longitude[j] = Convert.ToDouble(zz[1]);
                                }
                                catch
                                {
                                    any_locns = true;
                                    Latitude[j] = 999.9;
                                    Longitude[j] = 999.9;
                                }
                            }
                        }
                    }


                    // Only lines that got this far occupy a slot; skipped lines leave no gap in
                    // the arrays.
                    j++;

                }

                // Reported after each file's lines are read, not per line.
                if (any_ins) { MessageBox.Show("Problem with one of the embedded threshold settings in index.dat file.\n\nThreshold will not be applied for that location", "Valnevan Error"); }
                if (any_locns) { MessageBox.Show("Problem with one of the embedded location settings in index.dat file and can't be used.", "Valnevan Error"); }

                sr.Close();
            }

            // Shrinks the logical count to the ports actually stored. An empty result is allowed,
            // with a message, and the constructor continues.
            NumPorts = j;
            if (NumPorts == 0) { MessageBox.Show("No ports found.  If you have a UserData licence you will need to add your own.  If you purchased a standard or publishers licence, please try reinstalling the software or contact Harbourline Data Services (products@harbourline.example)", "Valnevan Error"); }

            //Check no duplicates
            DuplicatePortCheck();

        }


        /// <summary>
        /// Compares every pair of stored names exactly and case-sensitively, in O(n²), across both
        /// index files. The first duplicate found shows its name and ends the process.
        /// </summary>
        public void DuplicatePortCheck()
        {
            for (int i = 0; i < NumPorts - 1; i++)
            {
                for (int j = i + 1; j < NumPorts; j++)
                {
                    if (PortName[i] == PortName[j]) { MessageBox.Show("The port name " + PortName[i] + " appears twice in the index file. Duplicate port names are not allowed\n\nValnevan-4 will now close.", "Duplicate port name in index", MessageBoxButton.OK, MessageBoxImage.Error); Environment.Exit(1); }
                }
            }
        }


        /// <summary>
        /// Fills Licensed for every stored port from the licence. It always returns 0; a licence
        /// port missing from the index ends the process instead.
        /// </summary>
        public int SetLicencedFlag (CLicence lic)
        {
            // Limited licence: type 4 ports are licensed only with LIC_HC == 1, every other port
            // starts unlicensed, and then each name in LIC_Ports licenses the first type 0 to 3
            // port with that exact name.
            if (lic.LIC_LimitedPorts == 1)
            {
                //set all ports of TYP 4 to Licensed if the user has a high capacity licence:
                for (int i = 0; i < NumPorts; i++)
                {
                    if (PortType[i] == 4 && lic.LIC_HC == 1) { Licensed[i] = true; }
                    else { Licensed[i] = false; }
                }


                // Each licence entry must match a non-type-4 port; type 4 ports are never matched
                // by name here.
                for (int j = 0; j < lic.LIC_NumPorts; j++)
                {
                    bool found = false;
                    for (int i = 0; i < NumPorts; i++)
                    {
                        if (PortType[i] < 4 && lic.LIC_Ports[j].Equals(PortName[i]))
                        {
                            Licensed[i] = true;
                            found = true;
                            break;
                        }
                    }
                    if (!found) { MessageBox.Show("Port in licence not found in index.dat", "Critical error"); Environment.Exit(1); }
                }

            }
            else 
            {
                // Unlimited licence: all non-type-4 ports are licensed, and type 4 ports only with
                // LIC_HC == 1. Otherwise they keep the false value the arrays were created with.
                for (int i = 0; i < NumPorts; i++)
                {
                    if (PortType[i] != 4 || (PortType[i]==4 && lic.LIC_HC==1))
                    {
                        Licensed[i] = true;
                    }
                }
            }

            return 0;
        }


        //Search port by name - exact match or containing the given text
        public int SearchByName(string pname, bool exactmatch = true)
        {
            // Returns the first matching index, or -1. Both modes are case-sensitive, and an empty
            // pname with exactmatch false matches index 0 whenever any port exists, since every
            // string contains "".
            if (exactmatch) { for (int i = 0; i < NumPorts; i++) { if (pname == PortName[i]) { return i; } } }
            if (!exactmatch) { for (int i=0;i<NumPorts;i++) { if (PortName[i].Contains(pname)) { return i; } }}
            return -1;
        }


        //Find reference port based on the rec number
        public string GetReferencePortName(int rec)
        {
            // Only type 1 ports are candidates; the first one whose PortRec equals rec wins, and
            // null means none exists.
            for (int i = 0; i < NumPorts; i++)
            {
                if (PortRec[i] == rec && PortType[i] == 1) { return PortName[i]; }
            }
            return null;
        }


        //Get the tide constants - extracted constants.dat - all reference ports only(type 1) - rec is the key
        public int GetConstants(int rec, out int ndc, out int nswc, out float[] datums, out string secDatumName, out double[] HH, out double[] GG, out int[] KK, out TypeSWC[] SWC, out double SWCM2phase)
        {
            // Missing file: every out value gets an empty default and the result is 1, so callers
            // such as GetPort can stop early.
            if (!File.Exists(conFilename)) { MessageBox.Show("Can't find " + conFilename + " file."); ndc=0; nswc=0; datums=null; secDatumName=""; HH=null; GG=null; KK=null; SWC=null; SWCM2phase=0.0; return 1; }

            // Records in constant.dat are read in sequence with no index, so record rec (1-based)
            // is reached by reading past the rec-1 records before it. rec of 1 or less skips
            // nothing.
            FileStream fs = File.Open(conFilename, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);

            ndc = 0;
            nswc = 0;

            //Skip the unwanted parts of the file
            for (int i = 0; i < rec-1; i++)
            {
                //Check still valid
                try { ndc = br.ReadInt16(); nswc = br.ReadInt16(); }
                catch { MessageBox.Show("Problem reading harmonics file constant.dat (#53432)", "Valnevan Error"); Environment.Exit(1); }
                // Each skipped record's two Int16 counts are range-checked before being used to
                // size the skip, so a corrupt count cannot produce a huge ReadBytes.
                if (ndc < 0 || ndc > 250 || nswc < 0 || nswc > 30)
                {
                    HH = null; GG = null; KK = null; datums = null; secDatumName = null; SWC = null; SWCM2phase = 0.0;
                    MessageBox.Show("Problem reading harmonics file constant.dat (#53455)", "Valnevan Error"); return 1;
                }

                // Body size after the two counts: 100 bytes of name, datums and datum name (4*25),
                // 8 bytes per ndc for two float arrays, 32 bytes per nswc for eight float arrays,
                // 4 bytes for the phase value when nswc > 0, and 2 bytes each for the Int16
                // arrays. For example, ndc=60 and nswc=0 gives 4*(25+120)+120 = 700 bytes.
                int num_bytes = 4 * (25 + ndc * 2 + nswc * 8 + (nswc > 0 ? 1 : 0)) + ndc * 2 + nswc * 2;
                
                try { br.ReadBytes(num_bytes); }
                catch { MessageBox.Show("Problem reading harmonics file constant.dat (#78553)", "Valnevan Error"); Environment.Exit(1); }
            }


            try
            {
                ndc = br.ReadInt16();
                nswc = br.ReadInt16();
            }
            catch
            {
                MessageBox.Show("Problem reading number of harmonics in constant.dat (#75498)", "Valnevan Error");
                Environment.Exit(1);
            }

            // Here a bad count for the wanted record ends the process, whereas a bad count in a
            // skipped record returns 1.
            if (ndc < 0 || ndc > 250 || nswc < 0 || nswc > 30)
            {
                MessageBox.Show("Problem reading number of harmonics in constant.dat (#75505)", "Valnevan Error");
                Environment.Exit(1);
            }


            HH = new double[ndc];
            GG = new double[ndc];
            KK = new int[ndc];

            datums = new float[6];
            SWC = null;
            SWCM2phase = 0.0;

            // Sized nswc+1 and filled from index 1, so SWC[0] is never set by this reader.
            if (nswc > 0) { SWC = new TypeSWC[nswc + 1]; }
            secDatumName = "";

            try
            {
                // The 72 characters are read only to advance the stream. The byte arithmetic above
                // assumes each character is one byte in the reader's default UTF-8 encoding.
                String name2 = new string(br.ReadChars(72));

                datums[0] = br.ReadSingle();
                datums[1] = br.ReadSingle();
                datums[2] = br.ReadSingle();
                datums[3] = br.ReadSingle();
                datums[4] = br.ReadSingle();
                datums[5] = br.ReadSingle();
                secDatumName = new string(br.ReadChars(4));
                // A 4-character datum name ending in a NUL character is cut to 3 characters.
                if (secDatumName[3] == 0) { secDatumName = secDatumName.Substring(0, 3); }
            }
            catch
            {
                MessageBox.Show("Problem reading portname/datum information in constant.dat (#35672)", "Valnevan Error");
                Environment.Exit(1);
            }

            try
            {
                for (int i = 0; i < ndc; i++) { HH[i] = br.ReadSingle(); }
                for (int i = 0; i < ndc; i++) { GG[i] = br.ReadSingle(); }
                for (int i = 0; i < ndc; i++)
                {
                    KK[i] = br.ReadInt16();
                    // Values above 1000 are reduced by 880, so 1005 becomes 125;
                    // GetConstantsUsercon applies the same rule to its KK values.
                    if (KK[i] > 1000) { KK[i] -= 880; }
                }
            }
            catch
            {
                MessageBox.Show("Problem reading main harmonic constants in constant.dat (#36723)", "Valnevan Error");
                Environment.Exit(1);
            }

            try
            {
                if (nswc > 0)
                {
                    SWCM2phase = br.ReadSingle();

                    // Each of the eight float fields is stored as a complete block over all nswc
                    // entries, not interleaved per entry, so the order of these loops must match
                    // the file.
                    for (int i = 1; i <= nswc; i++) { SWC[i].rh1 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].rh2 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].rt1 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].rt2 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].xh1 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].xh2 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].xt1 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].xt2 = br.ReadSingle(); }
                    for (int i = 1; i <= nswc; i++) { SWC[i].k = br.ReadInt16(); }
                }
            }
            catch
            {
                MessageBox.Show("Problem reading shallow water harmonics in constant.dat (#37002)", "Valnevan Error");
                Environment.Exit(1);
            }

            fs.Close();
            return 0;
        }


        /// <summary>
        /// Reads a text block from usercon.dat starting at 1-based line rec: a counts line, one
        /// line read and discarded, a z0 line, a secondary datum line, ndc harmonic lines, then the
        /// SWC phase line and nswc SWC lines when nswc &gt; 0. Returns 0 on success, 1 for a
        /// missing file, 2 for parse or range errors and 3 when rec lies past the end of the file.
        /// </summary>
        public int GetConstantsUsercon(int rec, out int ndc, out int nswc, out double z0, out string MainDatumName, out double SecDatumValue, out string SecDatumName, out double[] HH, out double[] GG, out int[] KK, out TypeSWC[] SWC, out double SWCM2phase)
        {
            HH = null;
            GG = null;
            KK = null;
            SWC = null;
            // -999.99, "Undefined" and -1 are the values callers see when a read fails partway.
            SWCM2phase = -999.99;       //NotSet
            MainDatumName = "Undefined";
            SecDatumName = "Undefined";
            z0 = -999.99;
            SecDatumValue = -999.99;
            ndc = -1;
            nswc = -1;            
            string line;
            string[] sss;

            if (!File.Exists(uconFilename)) { MessageBox.Show("Can't find " + uconFilename + " file.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Hand); return 1; }
            StreamReader sr = new StreamReader(uconFilename);

            int i;
            try
            {
                // ReadLine returns null past the end rather than throwing, so running off the end
                // shows up as a null line and return code 3.
                for (i = 1; i < rec; i++) { sr.ReadLine(); }  //Skip the first rec-1 lines
                line = sr.ReadLine();
                if (line == null) { ndc = 0; nswc = 0; MessageBox.Show("Program appears to have read past end of usercon.dat file - check the line number given in the index file."); sr.Close(); return 3; }
                
                sss = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                ndc = Int32.Parse(sss[0]);
                nswc = Int32.Parse(sss[1]);
            }
            catch
            {
                MessageBox.Show("Problem reading usercon.dat file - numeric value not found where one was expected", "Valnevan Message");
                sr.Close();
                return 2;
            }

            // The SWC limit is 22 here, whereas the binary reader allows up to 30.
            if (ndc < 0 || ndc > 250 || nswc < 0 || nswc > 22)
            {
                ndc = 0; nswc = 0;
                MessageBox.Show("usercon.dat file contains an error around line " + rec.ToString() + ".\nTwo numbers required to specify harmonics.");
                sr.Close();
                return 2;
            }


            try
            {
                // The second line of the block is read and thrown away; z0 is the first
                // space-separated token of the third line.
                line = sr.ReadLine();
                line = sr.ReadLine();
                sss = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                z0 = Double.Parse(sss[0]);
            }
            catch
            {
                MessageBox.Show("Problem reading usercon.dat file - portname error or non-numeric value for Z0 value read", "Valnevan Message");
                sr.Close();
                return 2;
            }



            // The text between the first and last double quote of the z0 line becomes the main
            // datum name, and a line with no quotes defaults to "Chart Datum". A single quote mark
            // ends the process.
            int ix1 = line.IndexOf('"');
            int ix2 = line.LastIndexOf('"');
            if (ix1 > -1 && ix1 == ix2) { MessageBox.Show("Error in usercon.dat file around line:\n" + line, "Critical data file error"); Environment.Exit(1); }
            if (ix1 == -1 && ix2 == -1) { MainDatumName = "Chart Datum"; }
            else { MainDatumName = line.Substring(ix1 + 1, ix2 - ix1 - 1); }



            try
            {
                line = sr.ReadLine();
                sss = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // The second token selects the secondary datum name: the four OD codes expand to
                // full names, XXX stays XXX, and SEC takes the quoted text on the line. Any other
                // code leaves "Undefined".
                SecDatumValue = Double.Parse(sss[0]);
                if (sss[1]=="ODN") { SecDatumName = "Ordnance Datum (Newlyn)"; }
                else if (sss[1] == "ODD") { SecDatumName = "Ordnance Datum (Dublin)"; }
                else if (sss[1] == "ODB") { SecDatumName = "Ordnance Datum (Belfast)"; }
                else if (sss[1] == "ODL") { SecDatumName = "Ordnance Datum (Local)"; }
                else if (sss[1] == "XXX") { SecDatumName = "XXX"; }
                else if (sss[1] == "SEC")
                {
                    ix1 = line.IndexOf('"');
                    ix2 = line.LastIndexOf('"');
                    if (ix1 == ix2 || ix1 == -1 || ix2 == -1) { MessageBox.Show("Error in usercon.dat file around line:\n" + line, "Critical data file error"); Environment.Exit(1); }

                    SecDatumName = line.Substring(ix1 + 1, ix2 - ix1 - 1);
                }
            }
            catch
            {
                MessageBox.Show("Problem reading usercon.dat file - secondary datum information was not formatted correctly", "Valnevan Message");
                sr.Close();
                return 2;
            }




            try
            {
                HH = new double[ndc];
                GG = new double[ndc];
                KK = new int[ndc];
                
                // As in GetConstants, SWC entries are numbered 1 to nswc and index 0 is left
                // unset.
                if (nswc > 0) { SWC = new TypeSWC[nswc + 1]; }

                for (int j = 0; j < ndc; j++)
                {
                    line = sr.ReadLine();                     
                    sss = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (sss.Length != 3) { MessageBox.Show("Problem with USERCON.DAT file. One of the\nharmonics is not represented by 3 values", "Critical Error"); ; Environment.Exit(1); }

                    HH[j] = Convert.ToDouble(sss[0]);
                    GG[j] = Convert.ToDouble(sss[1]);
                    KK[j] = Convert.ToInt32(sss[2]);
                    // Same adjustment as the binary reader: values above 1000 are reduced by 880.
                    if (KK[j] > 1000) { KK[j] -= 880; }
                }

                if (nswc > 0)
                {
                    line = sr.ReadLine();
                    // The SWC phase is a whole line on its own; each following line must hold
                    // exactly 9 values in the same field order as the binary record.
                    SWCM2phase = Convert.ToDouble(line);

                    for (int j = 1; j <= nswc; j++)
                    {
                        line = sr.ReadLine();
                        sss = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sss.Length != 9) { MessageBox.Show("Problem with USERCON.DAT file. One of the\nSWC harmonics is not represented by 9 values", "Critical Error"); ; Environment.Exit(1); }

                        SWC[j].rh1 = Convert.ToSingle(sss[0]);
                        SWC[j].rh2 = Convert.ToSingle(sss[1]);
                        SWC[j].rt1 = Convert.ToSingle(sss[2]);
                        SWC[j].rt2 = Convert.ToSingle(sss[3]);
                        SWC[j].xh1 = Convert.ToSingle(sss[4]);
                        SWC[j].xh2 = Convert.ToSingle(sss[5]);
                        SWC[j].xt1 = Convert.ToSingle(sss[6]);
                        SWC[j].xt2 = Convert.ToSingle(sss[7]);
                        SWC[j].k = Convert.ToInt32(sss[8]);

                    }
                    
                }
            }
            catch
            {
                MessageBox.Show("Problem reading usercon.dat file - formatting of the harmonics was not as expected", "Valnevan Message");
                sr.Close();
                return 2;
            }



            sr.Close();
            return 0;

        }



        /* Obtain the difference data from diffs.dat - only relevant for secondary ports
        */

        public int GetDifferences(int rec, ref CPort port)
        {

            // Reads the diffs.dat line for a type 2 port and passes its values to
            // port.AddDiffsInformation together with the name of its reference port. A missing
            // file ends the process; any other failure returns 1.
            if (!File.Exists(diffsFilename)) { MessageBox.Show("Data file missing (diffs.dat) - try reinstalling the software.\n\nProgram will now close.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Hand); Environment.Exit(1); }

            StreamReader sr = new StreamReader(diffsFilename);

            string line;
            try
            {
                // Skips rec-1 lines so the next ReadLine returns line rec (1-based).
                for (int x = 1; x < rec; x++) { line = sr.ReadLine(); }
            }
            catch
            {
                MessageBox.Show("Problem parsing the line from the diffs.dat file (#26804)", "Valnevan Message");
                sr.Close();
                return 1;
            }

            int[] DHWI, DLWI;
            double[] DHWE, DLWE;
            int[] tlen;
            string[] zz;
            double DAO, DIMC;
            string zone, SPTT;

            // Arrays have five slots but only indexes 1 to 4 are filled and passed on.
            tlen = new int[5];
            DHWI = new int[5];
            DLWI = new int[5];
            DHWE = new double[5]; DLWE = new double[5];
            try
            {
                line = sr.ReadLine();
                if (line == null) { MessageBox.Show("Program appears to have read past end of diffs.dat file - check the line number given in the index file.");  sr.Close(); return 1; }
                // Lines shorter than 189 characters are rejected silently, without a message.
                if (line.Length < 189) { sr.Close(); return 1; }
                // Fields start at column 68 and are space-separated: DAO, DIMC, zone, SPTT, then
                // four values each of tlen, DHWE, DHWI and DLWE, 20 tokens in all.
                zz = line.Substring(68).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch
            {
                MessageBox.Show("Problem parsing the line from the diffs.dat file (#27105)", "Valnevan Message");
                sr.Close();
                return 1;
            }

            try
            {
                DAO = Convert.ToDouble(zz[0]);
                DIMC = Convert.ToDouble(zz[1]);
                zone = zz[2];
                SPTT = zz[3];

                tlen[1] = Convert.ToInt32(zz[4]);
                tlen[2] = Convert.ToInt32(zz[5]);
                tlen[3] = Convert.ToInt32(zz[6]);
                tlen[4] = Convert.ToInt32(zz[7]);

                DHWE[1] = Convert.ToDouble(zz[8]);
                DHWE[2] = Convert.ToDouble(zz[9]);
                DHWE[3] = Convert.ToDouble(zz[10]);
                DHWE[4] = Convert.ToDouble(zz[11]);

                DHWI[1] = Convert.ToInt32(zz[12]);
                DHWI[2] = Convert.ToInt32(zz[13]);
                DHWI[3] = Convert.ToInt32(zz[14]);
                DHWI[4] = Convert.ToInt32(zz[15]);

                DLWE[1] = Convert.ToDouble(zz[16]);
                DLWE[2] = Convert.ToDouble(zz[17]);
                DLWE[3] = Convert.ToDouble(zz[18]);
                DLWE[4] = Convert.ToDouble(zz[19]);
            }
            catch
            {
                MessageBox.Show("Problem parsing the line from the diffs.dat file (#23776)", "Valnevan Message");
                sr.Close();
                return 1;
            }


            // Any DIMC outside ±0.001 replaces SPTT with "XXX" and DAO with -999.9 before the
            // values are stored.
            if (DIMC > 0.001 || DIMC < -0.001)
            {
                SPTT = "XXX";
                DAO = -999.9;
            }


            // Uses the port's own PortRef, which must match the PortRec of a type 1 port.
            string refportname = GetReferencePortName(port.PortRef);
            if (refportname == null) { MessageBox.Show("Can't find a reference port that is needed for secport prediction", "CRITICAL ERROR"); sr.Close(); return 1; }

            port.AddDiffsInformation(refportname, DAO, DIMC, SPTT, zone, tlen, DHWE, DHWI, DLWE);

            sr.Close();
            return 0;

        }





        //For ports nominated by PT3 optional 'locations' file, returns the latitude and longitude in the standard format 
        public int GetLocation(string portname, ref CPort port)
        {
            // 999 in LatDeg and LngDeg is the no-location value. It stays when the file is
            // missing, when no line matches, or when a matching line cannot be parsed.
            port.LatDeg = 999; port.LngDeg = 999;
            if (!File.Exists(latlongFilename)) { return 1; }

            StreamReader sr = new StreamReader(latlongFilename);
            string s, s2;
            string[] s3;
            char[] c = { ' ', '\t', '\n', '\r' };

            while (!sr.EndOfStream)
            {
                s = sr.ReadLine();
                // Lines need at least 31 characters so the column-31 Substring below is valid. The
                // name in columns 0 to 29 is trimmed and upper-cased, so only an upper-case
                // portname can match.
                if (s.Length >= 31)
                {
                    s2 = s.Substring(0, 30).TrimEnd(c);
                    s2 = s2.ToUpper();

                    if (portname == s2)
                    {
                        try {
                            // Expects eight space-separated tokens: latitude degrees, minutes,
                            // N/S, longitude degrees, minutes, E/W, then map zoom level and text
                            // position. Convert.ToChar needs a one-character string.
                            s3 = s.Substring(31).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            port.LatDeg = Convert.ToInt32(s3[0]);
                            port.LatMin = Convert.ToInt32(s3[1]);
                            port.LatNS = Convert.ToChar(s3[2]);
                            port.LngDeg = Convert.ToInt32(s3[3]);
                            port.LngMin = Convert.ToInt32(s3[4]);
                            port.LngEW = Convert.ToChar(s3[5]);

                            port.LatLngMapZoomLevel = Convert.ToInt32(s3[6]);
                            port.LatLngMapTextPosition = Convert.ToInt32(s3[7]);
                        }
                        catch { MessageBox.Show("Problem parsing the location in formation in latlong.txt file", "Valnevan Message"); sr.Close(); port.LatDeg = 999; port.LngDeg = 999; return 1; }
                        // The first matching line wins.
                        break;
                    }
                }

            }
            sr.Close();

            // 0 is returned whether or not a match was found; callers tell the difference through
            // the 999 values.
            return 0;
        }





        /// <summary>
        /// Finds the first entry whose K is -1 or -2, takes its H as tz, and turns that entry into
        /// an all-zero one with K = 1. It returns 1 with tz = 0 when there is no such entry. The H,
        /// G and K arrays are changed in place.
        /// </summary>
        public int TimeShiftConstants(ref double[] H, ref double[] G, ref int[] K, int ndc, out double tz)
        {
            tz = 0.0;
            int i;
            
            bool TimeShiftRequired = false;
            bool quarter = false;
            for (i=0; i<ndc; i++)
            {
                // Only the first marker is used; with -1 the phases are also shifted below, and
                // with -2 only tz is reported.
                if (K[i] == -1 || K[i] == -2) { TimeShiftRequired = true; if (K[i] == -1) { quarter = true; } tz = H[i]; H[i] = 0.0; G[i] = 0.0; K[i] = 1; break; }
            }

            // When no marker is found, every array is left as it was.
            if (!TimeShiftRequired) { tz = 0.0; return 1; }
            if (quarter)
            {
                // Indexed directly by K, so every positive K in the arrays must be a valid index
                // into this table or the lookup throws.
                double[] SPEEDS = { 0, 0.0410686, 0.0821373, 0.5443747, 1.0158958, 1.0980331, 12.8542862, 12.9271398, 13.3986609, 13.4715145, 13.9430356,
                        14.0251729, 14.4920521, 14.5695476, 14.9178647, 14.9589314, 15, 15.0410686, 15.0821353, 15.1232059, 15.5125897, 15.5854433, 16.0569644, 16.1391017,
                        27.3416965, 27.4238337, 27.8953548, 27.9682084, 28.4397295, 28.5125831, 28.9019669, 28.9841042, 29.0662415, 29.4556253, 29.5284789, 29.9589333,
                        30, 30.0410667, 30.0821373, 30.5443747, 30.626512, 31.0158958, 42.9271398, 43.4761563, 43.9430356, 44.0251729, 45.0410686, 57.4238337, 57.9682084,
                        58.4397295, 58.9841042, 59.0662415, 60, 60.0821373, 86.407938, 86.9523127, 87.4238337, 87.9682084, 88.0503457, 88.9841042, 89.0662415, 26.4079379,
                        26.8701754, 26.9523127, 27.505971, 28.3575922, 29.9178627, 31.0887494, 42.3827651, 43.009277, 44.5695475, 56.8701754, 56.9523127, 57.8860711,
                        71.9112441, 72.4602605, 73.0092771, 84.8476674, 85.3920422, 85.8542795, 85.9364168, 86.3258006, 86.4807915, 86.8701754, 87.4966873, 88.5125832,
                        88.5947204, 114.8476674, 115.3920422, 115.9364168, 116.4079379, 116.9523127, 117.03445, 117.505971, 117.9682084, 118.0503457, 145.9364168, 146.9523127,
                        174.3761463, 174.920521, 175.9364168, 27.4966873, 27.8860711, 28.9430356, 29.0251728, 30.4715211, 31.0980331, 56.4079379, 57.4966873, 58.512583,
                        59.5284789, 28.3986609, 28.4807981, 72.9271398, 74.0251728, 29.5284789, 0, 0, 0, 0, 0, 0.4715211, 13.9841042,
                        14.496694, 15.9748271, 16.6834764, 26.8794591, 27.3416965, 27.8039339, 28.6040041, 28.9019669, 28.9430356, 29.0251729, 29.1483788, 30.7086493,
                        31.4874169, 31.6424078, 42.9364235, 42.9682084, 43.4807982, 43.9430356, 43.9841042, 44.9589314, 45, 45.1232059, 55.9364169, 56.8794591,
                        56.9615963, 57.3416965, 57.505971, 57.9271398, 58.0092751, 58.0503457, 58.5218668, 58.9019669, 58.9430375, 59.0251709, 59.4556253, 61.0158958,
                        61.0980331, 71.3668693, 71.4536484, 71.9205277, 71.9523127, 71.9933813, 72.4649024, 72.5013292, 72.9682084, 73.5536518, 85.8635633, 85.9457006,
                        86.4900753, 86.911244, 87.0344499, 87.505971, 87.8860712, 87.9271418, 88.4397295, 90, 100.3509736, 100.8953482, 100.9046319, 101.4443648,
                        101.4490066, 101.911244, 103.0092771, 114.8383838, 114.9205211, 114.9298048, 115.4648958, 115.4741795, 115.8542796, 115.8953482, 116.4900753,
                        117.4238338, 118.9841042, 119.0662415, 120, 129.3350778, 129.8887361, 130.3874004, 130.4331108, 130.9774855, 131.9933813, 143.8317717,
                        143.9046253, 143.913909, 144.2940091, 144.3761464, 144.449, 144.8383838, 144.9205211, 145.3920422, 145.4648958, 145.4741795, 146.0185542,
                        146.4900752, 160.9774855, 172.8158759, 172.8980132, 173.2781134, 173.3602506, 173.4331042, 173.822488, 173.8635567, 173.9046253,
                        175.0026584, 175.4741795, 203.3602506, 203.4423879, 203.9046253, 26.407938, 28.3986629, 28.4807962, 28.9430356, 29.0251729, 30.4715211,
                        58.5125831, 16.1391017, 0, 0};

                for (i = 0; i < ndc; i++)
                {
                    if (K[i] > 0)
                    {
                        // Each positive-K phase is reduced by tz times SPEEDS[K], including the
                        // converted marker entry, which now has K = 1. For example, with tz = -1,
                        // G = 350 and K = 16 (SPEEDS[16] = 15), G becomes 365 and then 5.
                        G[i] = G[i] - tz* SPEEDS[K[i]];
                        // A single 360 is removed only above 360, so results below zero are left
                        // as they are.
                        if (G[i] > 360.0) { G[i] = G[i] - 360.0; }
                    }
                }

            }

            return 0;
        }

        //Retrieves the requested port, with all its harmonic constants from the binary files constant.dat, diffs.dat and usercon.dat 

        public int GetPort(int index, out CPort port)
        {
            port = null;
            // Out-of-range indexes return 1 with port left null. Later failures return 1 with an
            // empty or partly filled CPort instead.
            if (index >= NumPorts || index < 0) { return 1; }

            int a = PortType[index];
            int b = PortRec[index];
            int c = PortRef[index];
            int ndc = 0, nswc = 0;
            float[] datums;
            double[] HH, GG;
            int[] KK;
            TypeSWC[] SWC;
            double SWCM2phase;
            string thesecdatumname;


            // Types 0 and 3 are kept in the list but have no data source, so they yield an empty
            // CPort.
            if (a != 1 && a != 2 && a != 4) { port = new CPort(); return 1; }

            if (a == 1)
            {
                if (!File.Exists(conFilename)) { MessageBox.Show("Data file missing - try reinstalling the software\n\nProgram will now close.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Hand); Environment.Exit(1); }

                // Type 1 reads its own constant.dat record via PortRec, then applies any time
                // shift before building the port.
                if (GetConstants(b, out ndc, out nswc, out datums, out thesecdatumname, out HH, out GG, out KK, out SWC, out SWCM2phase) != 0) { port = new CPort(); return 1; }

                double timezoneoffset = 0.0;
                TimeShiftConstants(ref HH, ref GG, ref KK, ndc, out timezoneoffset);

                // MSL is the sum of datum slots 1, 2 and 5, and slot 4 goes in as the secondary
                // datum value.
                double MSL = datums[1] + datums[2] + datums[5];
                double CD = datums[4];
                port = new CPort(PortName[index], a, b, c, ndc, nswc, MSL, null, CD, thesecdatumname, HH, GG, KK, SWC, SWCM2phase, timezoneoffset, Ntslf[index]);

                port.isLicensed = Licensed[index];

            }

            // Type 4 reads its own block from usercon.dat via PortRec, with z0 standing in the MSL
            // position of the constructor call.
            if (a == 4) //Usercon with its own harmonic information
            {
                double z0, SecDatumValue, timezoneoffset;
                string MainDatumName;
                
                if (GetConstantsUsercon(b, out ndc, out nswc, out z0, out MainDatumName, out SecDatumValue, out thesecdatumname, out HH, out GG, out KK, out SWC, out SWCM2phase) != 0) { port = new CPort(); return 1; }

                timezoneoffset = 0.0;
                TimeShiftConstants(ref HH, ref GG, ref KK, ndc, out timezoneoffset);

                port = new CPort(PortName[index], a, b, c, ndc, nswc, z0, MainDatumName, SecDatumValue, thesecdatumname, HH, GG, KK, SWC, SWCM2phase, timezoneoffset, Ntslf[index]);

                port.isLicensed = Licensed[index];
            }

            if (a == 2)
            {
                if (!File.Exists(conFilename)) { MessageBox.Show("Data file missing - try reinstalling the software\n\nProgram will now close.", "Valnevan-4 Error", MessageBoxButton.OK, MessageBoxImage.Hand); Environment.Exit(1); }

                // Type 2 borrows its reference port's harmonics from the constant.dat record
                // PortRef, sets the secondary datum to "XXX", and then adds its own differences
                // from diffs.dat line PortRec.
                if (GetConstants(c, out ndc, out nswc, out datums, out thesecdatumname, out HH, out GG, out KK, out SWC, out SWCM2phase) != 0) { port = new CPort(); return 1; }

                double timezoneoffset = 0.0;
                TimeShiftConstants(ref HH, ref GG, ref KK, ndc, out timezoneoffset);

                double MSL = datums[1] + datums[2] + datums[5];
                thesecdatumname = "XXX";
                double SecDatumValue = -999.99;
                port = new CPort(PortName[index], a, b, c, ndc, nswc, MSL, null, SecDatumValue, thesecdatumname, HH, GG, KK, SWC, SWCM2phase, timezoneoffset, Ntslf[index]);
                // On failure the port has already been built but returns 1 without its licence
                // flag or the index-derived fields below.
                if (GetDifferences(b, ref port) != 0) { return 1; }
                port.isLicensed = Licensed[index];

            }


            // These fields come straight from the index arrays for all three port types.
            port.portStatusText = PortStatus[index];
            port.portLongName = PortLongName[index];
            port.ThresholdType = ThresholdType[index];
            port.ThresholdVal = ThresholdVal[index];
            port.ThresholdSetTo = ThresholdSetTo[index];


            //Location information:  if present in the index.dat status line, use this, otherwise search for it in latlong.txt
            if (Latitude[index] < 90.0)
            {
                // The index-file coordinates win when present; the decimal values are handed to
                // CPredict with the port's degree, minute and hemisphere fields passed by ref.
                CPredict.DecLat2DMC(Latitude[index], ref port.LatDeg, ref port.LatMin, ref port.LatNS);
                CPredict.DecLng2DMC(Longitude[index], ref port.LngDeg, ref port.LngMin, ref port.LngEW);
            }
            else
            {
                 // The result of GetLocation is ignored; when nothing is found the port keeps 999
                 // degrees.
                 GetLocation(PortName[index], ref port);
            }
            port.ExpandSecondaryDatumName();
            return 0;

        }



    }


}
