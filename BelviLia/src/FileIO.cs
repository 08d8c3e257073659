/*
 * Static helpers that write or read a whole text file. They swallow every exception and return 0
 * or an empty string instead.
 */
using System.IO;

namespace BelviLia
{
    public class FileIO
    {

        // returns the length of the written file, or 0 if it could not be written

        public static int WriteToTextFile(string sFile, string sText)
        {
            int retVal = 0;
            try
            {
                // WriteLine appends a line terminator, so the returned length is larger than the
                // text alone. Any exception, even one after the write, leaves the result at 0.
                StreamWriter w = new StreamWriter(sFile);
                w.WriteLine(sText);
                w.Close();
                FileInfo inf = new FileInfo(sFile);
                retVal = (int)(inf.Length);
            }
            catch { }

            return retVal;
        }

        public static string ReadFromTextFile(string sFile)
        {
            string retVal = "";
            try
            {
                StreamReader w = new StreamReader(sFile);
                retVal = w.ReadToEnd();
                w.Close();
            }
            catch { }
            return retVal;
        }
    }
}
