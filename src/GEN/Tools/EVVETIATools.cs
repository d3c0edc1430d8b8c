using System;
using System.IO;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Debug output shared by the library: a debug file in the application's base directory and
    /// the diagnostics trace.
    /// </summary>
    public class EVVETIATools
    {
        private static object objDebugFileSyncAccess = new object();

        public static void WriteToDebugFile(string sText)
        {
            try
            {
                lock (objDebugFileSyncAccess)
                {
                    File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "Debug.txt", DateTime.Now.ToString() + " -> " + sText + "\r\n");
                }
            }
            catch
            {
                // not needed here
            }
        }

        public static void WriteTrace(string sText)
        {
            System.Diagnostics.Trace.WriteLine(sText);
        }
    }
}
