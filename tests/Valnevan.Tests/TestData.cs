/*
 * Builds a throwaway data folder for CPortList from chained calls, then opens a port from it by
 * name. Port calls add lines to an index kept in memory, and Constants calls add records to a
 * binary buffer. Each call rewrites the whole file, so the file on disk always holds every entry
 * so far in call order. Record numbers given to Port therefore refer to the order of the Constants
 * calls. Diffs and Text write the secondary-difference and free-text files.
 */
using System;
using System.IO;
using System.Text;
using Melvovia;

namespace Valnevan.Tests
{
    // Writes the program's data files (formats of CPortList) into a new temporary folder
    internal class TestData
    {
        public readonly string Folder;

        // The reference constants of shared/TIDES.md: Z0 5.20, M2 S2 N2 K2 K1 O1 M4 MS4
        public static readonly double[] RefH = { 3.00, 1.00, 0.55, 0.28, 0.11, 0.11, 0.12, 0.08 };
        public static readonly double[] RefG = { 320, 5, 300, 5, 190, 40, 200, 250 };
        public static readonly int[] RefK = { 31, 36, 28, 38, 17, 10, 48, 50 };

        private readonly StringBuilder index = new StringBuilder();
        private readonly MemoryStream constants = new MemoryStream();

        public TestData()
        {
            // A new GUID keeps test runs apart, and the trailing separator lets later paths be
            // built by plain concatenation.
            Folder = Path.Combine(Path.GetTempPath(), "valnevan-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Folder);
        }

        // index.dat: name in columns 0-29, type, record and reference in 31-40, status from 42
        public TestData Port(string name, int type, int rec, int reference, string status = "")
        {
            // A name longer than 31 characters is not cut, so it shifts every later column.
            index.Append(name.PadRight(31) + $"{type,3}{rec,4}{reference,3} " + status + "\n");
            File.WriteAllText(Folder + "index.dat", index.ToString());
            return this;
        }

        // one record of constant.dat (binary, little-endian)
        public TestData Constants(double z0, double secondaryDatum, double[] h, double[] g, int[] k, double m2phase = 0.0, params TypeSWC[] swc)
        {
            // The writer is not disposed, so the shared MemoryStream stays open for the next
            // record.
            BinaryWriter w = new BinaryWriter(constants);
            w.Write((short)h.Length);
            w.Write((short)swc.Length);
            w.Write(Encoding.ASCII.GetBytes("TEST PORT".PadRight(72)));
            // The explicit foreach conversion turns each double into a 4-byte float; z0 is the
            // second value and secondaryDatum the fifth.
            foreach (float d in new[] { 0.0, z0, 0.0, 0.0, secondaryDatum, 0.0 }) w.Write(d);
            w.Write(Encoding.ASCII.GetBytes("ODN\0"));
            // Only h.Length is written, so g and k must have the same length as h.
            foreach (double v in h) w.Write((float)v);
            foreach (double v in g) w.Write((float)v);
            foreach (int v in k) w.Write((short)v);
            if (swc.Length > 0)
            {
                w.Write((float)m2phase);
                // Corrections are written field by field rather than record by record: with two
                // corrections the order is rh1 of both, then rh2 of both, and so on through xt2,
                // followed by both k values as shorts.
                foreach (Func<TypeSWC, float> part in new Func<TypeSWC, float>[] { s => s.rh1, s => s.rh2, s => s.rt1, s => s.rt2, s => s.xh1, s => s.xh2, s => s.xt1, s => s.xt2 })
                {
                    foreach (TypeSWC s in swc) w.Write(part(s));
                }
                foreach (TypeSWC s in swc) w.Write((short)s.k);
            }
            w.Flush();
            File.WriteAllBytes(Folder + "constant.dat", constants.ToArray());
            return this;
        }

        public TestData Reference()
        {
            return Constants(5.20, -4.93, RefH, RefG, RefK);
        }

        // diffs.dat: 20 fields from column 68, lines of at least 189 characters
        public TestData Diffs(string fields)
        {
            // 68 + 130 gives 198 characters per line; every line is named SECONDARY.
            File.AppendAllText(Folder + "diffs.dat", "SECONDARY".PadRight(68) + fields.PadRight(130) + "\n");
            return this;
        }

        public TestData Text(string name, string text)
        {
            File.WriteAllText(Folder + name, text);
            return this;
        }

        public CPortList List()
        {
            // The second folder is a subfolder that is never created.
            return new CPortList(1, Folder, Folder + "none" + Path.DirectorySeparatorChar, true);
        }

        public CPort GetPort(string name)
        {
            CPortList list = List();
            CPort port;
            // A nonzero code becomes an exception, so a failing lookup stops the test with its
            // code.
            int code = list.GetPort(list.SearchByName(name), out port);
            if (code != 0) throw new InvalidOperationException("GetPort returned " + code);
            return port;
        }
    }
}
