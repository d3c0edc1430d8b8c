/*
 * Extends EventLog to record errors, warnings, information and debug text in the Windows event
 * log, an optional text file, and the LoggingFactory logger when the log4netEnabled app setting is
 * true. The constructors make sure the event log's registry key and the source exist before
 * setting Source. Each logging method builds a text of the calling stack frames and writes the
 * message to each enabled target; any failure is caught and sent to the debug file. The
 * upper-case, beep, logger and file-path settings are static, so a change made through one
 * instance applies to all.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using EVVETIA.SYMELOR.Logging;
using Microsoft.Win32;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class LogMessages : EventLog
    {
        public LogMessages(string LogSource)
        {
            string LogName = string.Empty;
            try
            {
                string sLog4NetSetting = "";
                try
                {
                    // A failure to read the configuration is ignored, leaving the setting empty.
                    sLog4NetSetting = System.Configuration.ConfigurationManager.AppSettings["log4netEnabled"];
                }
                catch (Exception)
                {
                }
                // Only "True" or "False", in any case, is read; any other value leaves log4net off.
                bool bLog4NetSetting;
                if (bool.TryParse(sLog4NetSetting, out bLog4NetSetting) && bLog4NetSetting)
                {
                    bLog4NetEnabled = true;
                    // LoggingFactory is initialized only here; the second constructor leaves the
                    // static flag as it already is.
                    LoggingFactory.Initialize();
                }
                else bLog4NetEnabled = false;

                // This constructor always registers under this fixed log name.
                LogName = "SYMELOR";
                RegistryKey rkTemp = Registry.LocalMachine;
                // Opened read-only, only to test whether the log is already registered.
                rkTemp = rkTemp.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\" + LogName);
                if (rkTemp != null)
                {
                    rkTemp.GetValue("Retention");
                    rkTemp.Close();
                }
                else
                {
                    rkTemp = Registry.LocalMachine;
                    try
                    {
                        // Creating the key needs write access under HKLM; a failure to open it
                        // writably goes to the debug file and the code continues.
                        rkTemp = rkTemp.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\", true);
                    }
                    catch (Exception ex)
                    {
                        EVVETIATools.WriteToDebugFile("Constructor1 ==> Opening subkey Eventlog exception: " + ex.Message);
                    }
                    RegistryKey rkLogName = rkTemp.CreateSubKey(LogName);
                    rkLogName.SetValue("Retention", 0);
                    // 2097152 is 2 × 1024 × 1024.
                    rkLogName.SetValue("MaxSize", 2097152);
                    rkLogName.Close();
                    rkTemp.Close();
                }
                // Source is set only after the registry step; if that step throws, Source stays
                // unset, and later WriteEntry calls fail into each method's catch.
                Source = LogSource;
                // The source is registered to LogName only when no log has it yet; an existing
                // source keeps its current log.
                if (!EventLog.SourceExists(LogSource)) EventLog.CreateEventSource(LogSource, LogName);
            }
            catch (Exception ex)
            {
                EVVETIATools.WriteTrace("Constructor1 LogSource = " + LogSource + " -- LogName = " + LogName + " -- this.ToString() = " + this.ToString());
                EVVETIATools.WriteTrace("Constructor1 ex.Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Does the same registry and source setup as the first constructor for a caller-chosen log
        /// name, but does not touch the logger setting.
        /// </summary>
        public LogMessages(string LogSource, string LogName)
        {
            try
            {
                RegistryKey rkTemp = Registry.LocalMachine;
                rkTemp = rkTemp.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\" + LogName);
                if (rkTemp != null)
                {
                    rkTemp.GetValue("Retention");
                    rkTemp.Close();
                }
                else
                {
                    rkTemp = Registry.LocalMachine;
                    try
                    {
                        rkTemp = rkTemp.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\", true);
                    }
                    catch (Exception ex)
                    {
                        EVVETIATools.WriteToDebugFile("Constructor2 ==> Opening subkey Eventlog exception: " + ex.Message);
                    }
                    RegistryKey rkLogName = rkTemp.CreateSubKey(LogName);
                    rkLogName.SetValue("Retention", 0);
                    rkLogName.SetValue("MaxSize", 2097152);
                    rkLogName.Close();
                    rkTemp.Close();
                }

                Source = LogSource;
                if (!EventLog.SourceExists(LogSource)) EventLog.CreateEventSource(LogSource, LogName);
            }
            catch (Exception ex)
            {
                EVVETIATools.WriteTrace("Constructor2 LogSource = " + LogSource + " -- LogName = " + LogName + " -- this.ToString() = " + this.ToString());
                EVVETIATools.WriteTrace("Constructor2 ex.Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Static: set by SetUpperCase on any instance and read by every logging method.
        /// </summary>
        private static bool bUpperCase = false;

        public void SetActivateBeepOnError(bool Val)
        {
            bActivateBeep = Val;
        }

        /// <summary>
        /// Static; only the two LogError overloads beep.
        /// </summary>
        private static bool bActivateBeep = false;

        /// <summary>
        /// Static; true only after a first-constructor call read log4netEnabled as true, and
        /// cleared by a later one that read anything else.
        /// </summary>
        private static bool bLog4NetEnabled = false;

        public void SetUpperCase(bool Val)
        {
            bUpperCase = Val;
        }

        public void LogError(Exception ex)
        {
            try
            {
                // The empty message becomes "None" in the overload below.
                LogError(string.Empty, ex);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        public void LogError(string sMsg, Exception ex)
        {
            try
            {
                if (bActivateBeep)
                {
                    mySpeaker.Beep(50, 200);
                }

                // Only an exact empty string is replaced; this happens before upper-casing, so it
                // becomes "NONE" when that is on.
                if (sMsg == string.Empty)
                {
                    sMsg = "None";
                }

                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                // Frame 0 is this method, so the loop starts at 1; when called through
                // LogError(Exception), that wrapper is frame 1. File and line appear only when the
                // frame has them, as when symbols are available. A frame reads "Method: Run", five
                // spaces, "\r\nSource File: Worker.cs", five spaces, "\r\nLine Number: 42", then a
                // newline.
                System.Diagnostics.StackTrace st = new StackTrace(true);
                string stackframes = string.Empty;
                for (int i = 1; i < st.FrameCount; i++)
                {
                    string filename = string.Empty;
                    string tmpstr = st.GetFrame(i).GetFileName();
                    if (tmpstr != null && tmpstr.Length > 0)
                    {
                        filename = "\r\nSource File: " + Path.GetFileName(tmpstr)+ new string(' ', 5);
                    }
                    string linenumber = string.Empty;
                    int itmp = st.GetFrame(i).GetFileLineNumber();
                    if (itmp > 0)
                        linenumber = "\r\nLine Number: " + itmp.ToString();
                    stackframes += "Method: " + st.GetFrame(i).GetMethod().Name + new string(' ', 5) + filename + linenumber + System.Environment.NewLine;
                }

                // Only ex.Message is used, so the stack text is the logger's own call stack, not
                // the exception's. A null ex throws at the first ex.Message and lands in the catch
                // with nothing written.
                string sModule = "\r\n Module: " + Application.ExecutablePath;
                // The same text goes to log4net, the file and the event log; the file comes before
                // the event log, so an event-log failure does not drop the file copy.
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Error("\r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg + "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + stackframes + sModule);
                LogToFile("ERROR: \r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg + "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + stackframes + sModule);
                WriteEntry("\r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg + "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + stackframes + sModule, EventLogEntryType.Error);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        /// <summary>
        /// Works like the overload above without the exception part; an empty message is not
        /// replaced here.
        /// </summary>
        public void LogError(string sMsg)
        {
            try
            {
                if (bActivateBeep)
                {
                    mySpeaker.Beep(50, 200);
                }

                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                System.Diagnostics.StackTrace st = new StackTrace(true);
                string stackframes = string.Empty;
                for (int i = 1; i < st.FrameCount; i++)
                {
                    string filename = string.Empty;
                    string tmpstr = st.GetFrame(i).GetFileName();
                    if (tmpstr != null && tmpstr.Length > 0)
                    {
                        filename = "\r\nSource File: " + Path.GetFileName(tmpstr) + new string(' ', 5);
                    }
                    string linenumber = string.Empty;
                    int itmp = st.GetFrame(i).GetFileLineNumber();
                    if (itmp > 0)
                        linenumber = "\r\nLine Number: " + itmp.ToString();
                    stackframes += "Method: " + st.GetFrame(i).GetMethod().Name + new string(' ', 5) + filename + linenumber + System.Environment.NewLine;
                }
                string sModule = "\r\n Module: " + Application.ExecutablePath;
                // The logger and file texts start with "ERROR:", while the event entry does not.
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Error("ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + stackframes + sModule);
                LogToFile("ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + stackframes + sModule);
                WriteEntry("\r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + stackframes + sModule, EventLogEntryType.Error);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        /// <summary>
        /// Builds the same stack text as LogError but never beeps; the file copy gets a "WARNING:"
        /// prefix and the event entry type is Warning.
        /// </summary>
        public void LogWarning(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                System.Diagnostics.StackTrace st = new StackTrace(true);
                string stackframes = string.Empty;
                for (int i = 1; i < st.FrameCount; i++)
                {
                    string filename = string.Empty;
                    string tmpstr = st.GetFrame(i).GetFileName();
                    if (tmpstr != null && tmpstr.Length > 0)
                    {
                        filename = "\r\nSource File: " + Path.GetFileName(tmpstr) + new string(' ', 5);
                    }
                    string linenumber = string.Empty;
                    int itmp = st.GetFrame(i).GetFileLineNumber();
                    if (itmp > 0)
                        linenumber = "\r\nLine Number: " + itmp.ToString();
                    stackframes += "Method: " + st.GetFrame(i).GetMethod().Name + new string(' ', 5) + filename + linenumber + System.Environment.NewLine;
                }
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Warn(sMsg + "\r\n\n" + stackframes);
                LogToFile("WARNING: " + sMsg + "\r\n\n" + stackframes);
                WriteEntry(sMsg + "\r\n\n" + stackframes, EventLogEntryType.Warning);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogWarning: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        /// <summary>
        /// Writes only to the LoggingFactory logger, so with log4netEnabled off nothing is
        /// recorded; the file and event log are never written.
        /// </summary>
        public void LogDebug(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                System.Diagnostics.StackTrace st = new StackTrace(true);
                string stackframes = string.Empty;
                for (int i = 1; i < st.FrameCount; i++)
                {
                    string filename = string.Empty;
                    string tmpstr = st.GetFrame(i).GetFileName();
                    if (tmpstr != null && tmpstr.Length > 0)
                    {
                        filename = "\r\nSource File: " + Path.GetFileName(tmpstr) + new string(' ', 5);
                    }
                    string linenumber = string.Empty;
                    int itmp = st.GetFrame(i).GetFileLineNumber();
                    if (itmp > 0)
                        linenumber = "\r\nLine Number: " + itmp.ToString();
                    stackframes += "Method: " + st.GetFrame(i).GetMethod().Name + new string(' ', 5) + filename + linenumber + System.Environment.NewLine;
                }
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Debug(sMsg + "\r\n\n" + stackframes, (Exception)null);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogDebug: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        public void LogMessage(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }
                System.Diagnostics.StackTrace st = new StackTrace(true);
                string stackframes = string.Empty;
                for (int i = 1; i < st.FrameCount; i++)
                {
                    string filename = string.Empty;
                    string tmpstr = st.GetFrame(i).GetFileName();
                    if (tmpstr != null && tmpstr.Length > 0)
                    {
                        filename = "\r\nSource File: " + Path.GetFileName(tmpstr) + new string(' ', 5);
                    }
                    string linenumber = string.Empty;
                    int itmp = st.GetFrame(i).GetFileLineNumber();
                    if (itmp > 0)
                        linenumber = "\r\nLine Number: " + itmp.ToString();
                    stackframes += "Method: " + st.GetFrame(i).GetMethod().Name + new string(' ', 5) + filename + linenumber + System.Environment.NewLine;
                }
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Info(sMsg + "\r\n\n" + stackframes);
                // The file copy gets only the message, while the logger and the event entry also
                // get the stack text.
                LogToFile(sMsg + "\r\n\n");
                WriteEntry(sMsg + "\r\n\n" + stackframes, EventLogEntryType.Information);
            }
            catch (Exception ex1)
            {
                EVVETIATools.WriteToDebugFile("LogMessage: Could not write the message.  ex.Message: " + ex1.Message);
            }
        }

        /// <summary>
        /// Clear empties the whole log named by Log, not only this source's entries; nothing
        /// happens when no log name is set.
        /// </summary>
        private void ClearLog()
        {
            if (Log != null && Log != string.Empty) Clear();
        }

        /// <summary>
        /// Static and empty until an EnableFileLogging call; while empty, LogToFile and
        /// LogToFileWithFlag write nothing.
        /// </summary>
        private static string LogFile = string.Empty;

        /// <summary>
        /// Static lock object shared by LogToFile and LogToFileWithFlag across all instances.
        /// </summary>
        private static object ObjLogFileSyncAccess = "LogFileSyncAccess";
        /// <summary>
        /// Public so other code can take the same lock around configuration access;
        /// LogToFileWithFlag takes it before the file lock.
        /// </summary>
        public static object ObjConfigFileSyncAccess = "ConfigFileSyncAccess";

        /// <summary>
        /// Enable the logger into a file.
        /// </summary>
        /// <param name="LogFileName">Path + Logfile name</param>
        /// <param name="bAppend">if true, means that the file will NOT be cleared at beginning</param>
        public void EnableFileLogging(string LogFileName, bool bAppend)
        {
            // The name is appended to the application base directory by plain concatenation.
            // Because LogFile is static, this redirects file output for every instance.
            string path = AppDomain.CurrentDomain.BaseDirectory;
            LogFile = path + LogFileName;
            // With bAppend false the old file is deleted, so the check below writes a fresh
            // header.
            if (bAppend == false)
            {
                if (File.Exists(LogFile))
                {
                    File.Delete(LogFile);
                }
            }
            if (!File.Exists(LogFile))
            {
                StreamWriter FileObj = File.CreateText(LogFile);
                FileObj.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                FileObj.Close();
            }
        }

        /// <summary>
        /// Enable the logger into a file.
        /// </summary>
        /// <param name="LogFileName">Path + Logfile name</param>
        /// <param name="bAppend">if true, means that the file will NOT be cleared at beginning</param>
        public void EnableFileLoggingWithPath(string LogFileName, bool bAppend)
        {
            // The given path is used as it stands; otherwise this matches EnableFileLogging.
            LogFile = LogFileName;
            if (bAppend == false)
            {
                if (File.Exists(LogFile))
                {
                    File.Delete(LogFile);
                }
            }
            if (!File.Exists(LogFile))
            {
                StreamWriter FileObj = File.CreateText(LogFile);
                FileObj.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                FileObj.Close();
            }
        }

        /// <summary>
        /// Log a message in a special file.  (useful for systems without console.
        /// </summary>
        /// <param name="sMessage">Message to log</param>
        public void LogToFile(string sMessage)
        {
            // The lock is taken before the try, so the finally releases only a lock that is held;
            // any write failure is swallowed.
            Monitor.Enter(ObjLogFileSyncAccess);
            try
            {
                if (LogFile != string.Empty)
                {
                    StreamWriter FileObj = File.AppendText(LogFile);
                    // The colons, dot, dash and slashes lie outside the format items, so they stay
                    // literal whatever the culture; each entry ends with CRLF.
                    string sDateTime= String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                    FileObj.Write(sDateTime + " -> " + sMessage + "\r\n");
                    FileObj.Close();
                }
            }
            catch
            {
                // not needed here
            }
            finally
            {
                Monitor.Exit(ObjLogFileSyncAccess);
            }
        }

        /// <summary>
        /// Log a message in a special file if it has a flag
        /// </summary>
        /// <param name="sMessage">Message to log</param>
        public void LogToFileWithFlag(string sMessage)
        {
            try
            {
                // This is the only place in the class where both locks are held, always the
                // configuration lock first and the file lock inside it.
                lock (LogMessages.ObjConfigFileSyncAccess)
                {
                    // The configuration is reread on every call, so changing EnableLogFile takes
                    // effect without a restart; the opened config object itself is not kept.
                    System.Configuration.ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
                    System.Configuration.ConfigurationManager.RefreshSection("appSettings");
                    // A missing or empty flag and a value of 0 both skip writing; a non-numeric
                    // value makes Convert throw, the outer catch swallows it, and nothing is
                    // written.
                    string flag = System.Configuration.ConfigurationManager.AppSettings["EnableLogFile"];
                    if (string.IsNullOrEmpty(flag)) return;
                    if (Convert.ToInt32(flag) == 0) return;

                    // The file itself is written under the same lock as LogToFile.
                    lock (ObjLogFileSyncAccess)
                    {
                        if (LogFile != string.Empty)
                        {
                            StreamWriter FileObj = File.AppendText(LogFile);
                            string sDateTime = String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                            FileObj.Write(sDateTime + " -> " + sMessage + "\r\n");
                            FileObj.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // not needed here
            }
        }
    }
}
