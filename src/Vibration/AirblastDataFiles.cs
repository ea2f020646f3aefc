/*
 * Checks and reads delimited text seed files in which each line holds a time and a value.
 * TestSeedFile checks that the file exists, caps the number of lines and looks for a repeated time
 * among the first few data lines, returning a resource message on failure. ReadTextFile parses the
 * lines into AirBlastData points and appends them to an existing AirBlastArray.
 */
using System;
using System.IO;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Vibration
{
    public class AirblastDataFiles
    {
        /// <summary>
        /// The cap counts every line in the file, including the first line and any blank lines.
        /// </summary>
        private static int MAX_RECORDS = 12000;
        
        public static bool TestSeedFile(string filename, out string error)
        {
            if (!File.Exists(filename))
            {
                error = StrResources.stSeedFileDoesNoteExist;
                return false;
            }

            int aCount = 0;
            string[] aList = new string[10];
            char[] delimiter = { '\t', ',', ' ' };
            using (StreamReader sr = new StreamReader(filename))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    string[] data = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                    if ((aCount > 0) && (aCount <= aList.Length) && (data.Length > 1))
                        aList[aCount - 1] = data[0];

                    aCount++;
                }
                sr.Close();
            }
            

            // For example, a file of 12001 lines fails here, while a file of exactly 12000 lines
            // passes.
            if (aCount > MAX_RECORDS)
            {
                error = string.Format(StrResources.stSeedFileMoreThan, MAX_RECORDS);
                return false;
            }

            // Adjacent slots are compared as text, so "1" and "1.0" are not treated as duplicates.
            // A null slot also breaks the chain, because prev becomes null. With slots "0", "0.1"
            // and "0.1", the check fails when n is 2.
            string prev = aList[0];
            for (int n = 1; n < aList.Length; n++)
            {
                if (aList[n] != null && aList[n] == prev)
                {
                    error = StrResources.stSeedDuplicateTime;
                    return false;
                }
                prev = aList[n];
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Lines are split on tabs, spaces and commas, and each line must give exactly two numbers
        /// parsed with double.TryParse. Points are appended without clearing data, and reading
        /// stops at the first bad line. Any points read before that line stay in the array, and an
        /// exception returns false.
        /// </summary>
        public static bool ReadTextFile(string filename, AirBlastArray data)
        {
            try
            {
                char[] delimiter = { '\t', ' ', ',' };
                bool fail = false;
                bool header = true;

                using (StreamReader sr = new StreamReader(filename))
                {
                    while (!sr.EndOfStream && !fail)
                    {
                        string line = sr.ReadLine();
                        string[] parts = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            double t;
                            double a;
                            if (double.TryParse(parts[0], out t) && double.TryParse(parts[1], out a))
                                data._Data.Add(new AirBlastData(t, a));
                            else fail = true;
                        }
                        else fail = true;

                        // A failure on the first line is forgiven as a header. The check runs
                        // after parsing, so a numeric first line is still added as a point.
                        if (header)
                        {
                            fail = false;
                            header = false;
                        }
                    }
                    sr.Close();
                }
                return !fail;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
    }
}
