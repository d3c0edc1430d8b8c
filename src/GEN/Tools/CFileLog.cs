/*
 * Appends timestamped lines to a pair of log files in one directory, writing to one file at a
 * time. Once the active file passes half of nMaxLogSizeK kilobytes, Log switches to the other
 * file, so the two together stay roughly within that limit. The constructor settles the names and
 * directory, then calls CreateLogFiles, which adds the directory prefix and makes sure the first
 * file exists. The lock, the size limit and the active-file index are static, so every instance
 * shares them.
 */
using System;
using System.Threading;
using System.IO;

namespace EVVETIA.GEN.Tools
{
    public class CFileLog
    {
        /// <summary>
        /// Static, so one lock guards the files for all instances; the string serves only as the
        /// lock object.
        /// </summary>
        public static object objLogFileSyncAccess = "LogFileSyncAccess";
        public object objLogSpecialFileSyncAccess = "LogSpecialFileSyncAccess";
        /// <summary>
        /// Overwritten by every constructor; zero or less turns Log into a no-op.
        /// </summary>
        public static long nMaxLogSizeK = 10000;
        /// <summary>
        /// Either 1 or 2; picks which of filename1 and filename2 Log appends to next.
        /// </summary>
        public static int activefile = 1;
        public string filename1 = "Log1.txt";
        public string filename2 = "Log2.txt";
        public string basedir = string.Empty;

        public bool EnableLog
        {
            get
            {
                return bEnableLog;
            }
            set
            {
                bEnableLog = value;
            }
        }
        private bool bEnableLog = true;

        /// <summary>
        /// Only an empty file name falls back to its default, while a null or empty base directory
        /// falls back to the application base directory.
        /// </summary>
        public CFileLog(long MaxLogSizeK, string sBaseDirectory, string sFileName1, string sFileName2, bool resetLog = false)
        {
            nMaxLogSizeK = MaxLogSizeK;
            if (sFileName1 == string.Empty)
            {
                filename1 = "Log1.txt";
            }
            else
            {
                filename1 = sFileName1;
            }
            if (sFileName2 == string.Empty)
            {
                filename2 = "Log2.txt";
            }
            else
            {
                filename2 = sFileName2;
            }
            if (string.IsNullOrEmpty(sBaseDirectory))
            {
                basedir = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                basedir = sBaseDirectory;
            }
            CreateLogFiles(resetLog);
        }

        /// <summary>
        /// The directory is joined by plain concatenation, so it must end with a separator; the
        /// StartsWith checks keep the prefix from being added twice when Log calls this again on a
        /// switch.
        /// </summary>
        private void CreateLogFiles(bool resetLog = false)
        {
            // initialize the log file
            if (!filename1.StartsWith(basedir))
            {
                filename1 = basedir + filename1;
            }
            if (!filename2.StartsWith(basedir))
            {
                filename2 = basedir + filename2;
            }

            // Only the first file is reset, and a failed delete is ignored.
            if (resetLog)
            {
                try
                {
                    File.Delete(filename1);
                }
                catch { }
            }

            if (!File.Exists(filename1))
            {
                StreamWriter FileObj = File.CreateText(filename1);
                FileObj.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                FileObj.Close();
            }
        }
        public void Log(string sMessage, bool justWriteMessage = false)
        {
            if (!bEnableLog || sMessage.Length == 0 || nMaxLogSizeK <= 0)
            {
                return;
            }
            StreamWriter FileObj = null;
            try
            {
                Monitor.Enter(objLogFileSyncAccess);
                if (activefile == 1)
                {
                    FileObj = File.AppendText(filename1);
                }
                else
                {
                    FileObj = File.AppendText(filename2);
                }
                if (!justWriteMessage)
                {
                    // The colons, dot, dash and slashes lie outside the format items, so they stay
                    // literal in any culture: hours:minutes:seconds.milliseconds-month/day/year.
                    string sDateTime = String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                    FileObj.Write(sDateTime + " - " + sMessage + "\r\n");
                }
                else
                {
                    FileObj.Write(sMessage);
                }

                // Closing first flushes the text, so the FileInfo length below includes it.
                FileObj.Close();
                if (activefile == 1)
                {
                    FileInfo fileInfo = new FileInfo(filename1);
                    long actualsize = fileInfo.Length;
                    // With the default 10000 the limit is 10000 * 1024 / 2 = 5,120,000 bytes, and
                    // a file is left only once it is strictly larger.
                    if (actualsize > nMaxLogSizeK * 1024 / 2)
                    {
                        // CreateLogFiles finds filename1 still present, so the deleted filename2
                        // is recreated without a header by the next AppendText.
                        File.Delete(filename2);
                        CreateLogFiles();
                        activefile = 2;
                    }
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(filename2);
                    long actualsize = fileInfo.Length;
                    if (actualsize > nMaxLogSizeK * 1024 / 2)
                    {
                        // Here CreateLogFiles recreates filename1 with its header before it
                        // becomes active again.
                        File.Delete(filename1);
                        CreateLogFiles();
                        activefile = 1;
                    }
                }
            }
            finally
            {
                // Also closes the file when a write failed before the Close above.
                if (FileObj != null) FileObj.Close();
                Monitor.Exit(objLogFileSyncAccess);
            }
        }
    }
}
