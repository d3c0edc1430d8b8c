/*
 * Wraps one text file for either writing or reading, with its path built by joining a directory
 * and a file name. Setup goes through the property setters, which normalize their values. Open
 * then creates a StreamWriter or StreamReader for the access mode, and Write, WriteLine, Read and
 * ReadLine use that stream until Close releases it. Backup closes an open file, may move it to a
 * .bak copy depending on the size limit, and reopens it, so BackupAndOpen rotates the file before
 * a fresh session starts. The open flag and the two stream fields together decide what IsOpen
 * reports.
 */
using System;
using System.IO;

namespace EVVETIA.GEN.Tools
{
    public class CLogTextFile
    {
        /// <summary>
        /// Read is 1 and Write is 2; the AccessMode setter relies on these numbers.
        /// </summary>
        public enum eOpenMode { Read = 1, Write };

        /// <summary>
        /// Open fills only the stream for the current mode; Close releases whichever one is set.
        /// </summary>
        private StreamWriter LogFileWrite = null;
        private StreamReader LogFileRead = null;
        private eOpenMode OpenMode = eOpenMode.Write;
        private string sFileDirectory = string.Empty;
        private string sFileName = string.Empty;
        /// <summary>
        /// -1 means no size limit; Backup also treats 0 as no limit, since it only tests for a
        /// positive value.
        /// </summary>
        private int iMaxFileSize = -1;
        /// <summary>
        /// Set by Open once a stream is created and cleared by Close; IsOpen also needs the stream
        /// for the current mode to be non-null.
        /// </summary>
        private bool bIsLogFileOpen = false;
        /// <summary>
        /// When true, Open truncates an existing file instead of appending to it.
        /// </summary>
        private bool bOverwrite = false;


        // Initialize members
        public CLogTextFile()
        {
            AccessMode = eOpenMode.Write;
            LogFileWrite = null;
            LogFileRead = null;
            sFileDirectory = string.Empty;
            sFileName = string.Empty;
            iMaxFileSize = -1;
            bIsLogFileOpen = false;
            bOverwrite = false;
        }

        // constructor
        public CLogTextFile(string sLogName,
                             string sLogDirectory,
                             eOpenMode eAccessMode,
                             int iLogMaxSize,
                             bool bOverwriteLog)
        {
            // Assigning through the properties applies their normalization: the directory gets a
            // trailing backslash, a null name becomes empty and a size below -1 becomes -1.
            // AccessMode is set while the open flag is still false, so its setter accepts the
            // value.
            AccessMode = eAccessMode;
            LogFileWrite = null;
            LogFileRead = null;
            FileDirectory = sLogDirectory;
            FileName = sLogName;
            MaxSize = iLogMaxSize;
            OverwriteMode = bOverwriteLog;
            bIsLogFileOpen = false;
        }

        // Close the log file
        ~CLogTextFile()
        {
            // The streams may have been finalized first; a close that fails then is ignored.
            try
            {
                Close();
            }
            catch
            {
            }
        }

        // Manage the log directory
        public string FileDirectory
        {
            get { return sFileDirectory; }
            set
            {
                if (null == value)
                {
                    sFileDirectory = string.Empty;
                }
                else
                {
                    sFileDirectory = value;
                    if (string.Empty != sFileDirectory)
                    {
                        // A trailing backslash lets the directory be joined to the file name by
                        // plain concatenation, e.g. C:\Logs becomes C:\Logs\; an empty directory
                        // stays empty, so the path is relative.
                        if ('\\' != sFileDirectory[sFileDirectory.Length - 1])
                        {
                            sFileDirectory += '\\';
                        }
                    }
                }//if
            }
        }

        // Manage the log file name
        public string FileName
        {
            get { return sFileName; }
            set
            {
                if (null == value) sFileName = string.Empty;
                else sFileName = value;
            }
        }

        // Manage the log file size
        // Max size == -1 : don't restrict the file size
        public int MaxSize
        {
            get { return iMaxFileSize; }
            set
            {
                iMaxFileSize = value;
                // Any value below -1 is clamped to -1, e.g. -5 becomes -1; 0 and positive values
                // are kept.
                if (-1 > iMaxFileSize) iMaxFileSize = -1;
            }
        }

        // Manage the log file overwriting
        public bool OverwriteMode
        {
            get { return bOverwrite; }
            set
            {
                bOverwrite = value;
            }
        }

        // Manage the log access
        public eOpenMode AccessMode
        {
            get { return OpenMode; }
            set
            {
                // Changes are ignored while the file is open, so the mode always matches the
                // stream in use.
                if (!bIsLogFileOpen)
                {
                    int iTemp = Convert.ToInt32(value);
                    // The numeric value picks the mode: 1 or less gives Read and 2 or more gives
                    // Write, so an undefined value such as 0 becomes Read and 7 becomes Write.
                    if (1 >= iTemp)
                    {
                        OpenMode = eOpenMode.Read;
                    }
                    else
                        if (2 <= iTemp)
                        {
                            OpenMode = eOpenMode.Write;
                        }
                }
            }
        }

        // Does the file exist ?
        public bool FileExists()
        {
            // An open file counts as existing without a disk check.
            if (IsOpen()) return true;
            else
            {
                FileInfo FileInfoLog = new FileInfo(sFileDirectory + sFileName);
                return FileInfoLog.Exists;
            }
        }

        // Is open : is the file open ?
        public bool IsOpen()
        {
            // True only when the flag is set and the stream belonging to the current mode exists;
            // a stream of the other mode does not count.
            bool bRes = false;

            // Read mode
            if (eOpenMode.Read == OpenMode)
            {
                // Test the pointer
                if (null == LogFileRead)
                    bRes = false;
                else
                    bRes = bIsLogFileOpen;
            }
            else
                if (eOpenMode.Write == OpenMode)  // Write mode
                {
                    // Test the pointer
                    if (null == LogFileWrite)
                        bRes = false;
                    else
                        bRes = bIsLogFileOpen;
                }//if

            return bRes;
        }
        /// <summary>
        /// Moves the log file to the backup directory as the file name plus .bak when rotation is
        /// due, and returns whether it moved. A null backup directory becomes empty, so the copy
        /// goes into the process's current directory; a non-empty one gets a trailing backslash.
        /// </summary>
        public bool Backup(string sBackupDirectory)
        {
            // Does the log is valid
            if (null == sBackupDirectory)
            {
                sBackupDirectory = string.Empty;
            }
            else
            {
                if (string.Empty != sBackupDirectory)
                {
                    if ('\\' != sBackupDirectory[sBackupDirectory.Length - 1])
                    {
                        sBackupDirectory += '\\';
                    }
                }
            }

            // Without a file name there is nothing to back up.
            if (null == sFileName)
            {
                return false;

            }
            if (string.Empty == sFileName)
            {
                return false;
            }

            if (!FileExists())
            {
                return false;
            }

            // Does the log is open ?
            bool bReOpen = false;

            // The file is closed before the move because the open stream holds it; bReOpen records
            // that it must be reopened afterwards.
            if (IsOpen())
            {
                Close();
                bReOpen = true;
            }

            string sBackupName = sBackupDirectory +
                              sFileName + ".bak";

            FileInfo FileInfoOldLog = new FileInfo(sFileDirectory + sFileName);

            if (!FileInfoOldLog.Exists)
            {
                return false;
            }

            bool bMove = true;

            // With a positive limit, the file is moved only when it exceeds the limit. With no
            // limit, it is always moved. MoveTo throws if the .bak file already exists; the log
            // is reopened all the same.
            try
            {
                // Example: with MaxSize 1000, a 1500-byte file is moved and true is returned,
                // while an 800-byte file stays in place and false is returned.
                if (0 < iMaxFileSize)
                {
                    // Max size of the log is activated
                    if (iMaxFileSize < FileInfoOldLog.Length)
                    {
                        // Change the pointer
                        FileInfoOldLog.MoveTo(sBackupName);
                    }
                    else
                    {
                        bMove = false;
                    }
                }
                else
                {
                    FileInfoOldLog.MoveTo(sBackupName);
                }
            }
            finally
            {
                if (bReOpen)
                {
                    // After a move no file exists, so Open creates a new empty one; when the file
                    // stayed, it is appended to unless OverwriteMode is set.
                    Open();
                }
            }

            return bMove;
        }

        // Backup the old log file
        public bool Backup()
        {
            // Uses the root of drive C: as the backup directory.
            return Backup(@"C:\");
        }

        // Open the log file
        public bool Open()
        {
            bool bRes = true;

            // If file is not open
            if (!IsOpen())
            {
                // Nothing is done when the file is already open, and true is returned.
                bIsLogFileOpen = false;

                try
                {
                    if (eOpenMode.Write == OpenMode)
                    {
                        if (FileExists())
                        {
                            // Appends to the existing file unless OverwriteMode asks for it to be
                            // truncated.
                            if (!bOverwrite)
                                LogFileWrite = File.AppendText(sFileDirectory + sFileName);
                            else
                                LogFileWrite = File.CreateText(sFileDirectory + sFileName);
                            bIsLogFileOpen = true;
                        }
                        else
                        {
                            LogFileWrite = File.CreateText(sFileDirectory + sFileName);
                            bIsLogFileOpen = true;
                        }//if(FileExists())else
                    }//if(eOpenMode.Write == OpenMode)
                    if (eOpenMode.Read == OpenMode)
                    {
                        LogFileRead = File.OpenText(sFileDirectory + sFileName);
                        bIsLogFileOpen = true;
                    }//if(eOpenMode.Read == OpenMode)					
                }
                catch (Exception e)
                {
                    bRes = false;
                    // Open errors, such as a missing file in Read mode, reach the caller as
                    // exceptions.
                    throw e;
                }
            }//if(!IsOpen())

            return bRes;
        }

        // Backup the old log file and open a new log file
        public bool BackupAndOpen(string sBackupDirectory)
        {
            bool bRes = true;
            bool bBackup = true;

            // If file is not open
            if (!IsOpen())
            {
                bIsLogFileOpen = false;

                try
                {
                    // An existing file is first passed to Backup, which leaves it closed, and Open
                    // then starts the new session; the method returns the result of Open.
                    if (FileExists())
                    {
                        bBackup = Backup(sBackupDirectory);
                    }
                    bRes = Open();
                }
                catch (Exception e)
                {
                    bRes = false;
                    throw e;
                }

            }//if(!IsOpen())

            return bRes;
        }

        // Backup the old log file and open a new log file
        public bool BackupAndOpen()
        {
            // Uses the root of drive C: as the backup directory.
            return BackupAndOpen(@"C:\");
        }

        // Close the log file
        public bool Close()
        {
            // Flushes a writer, discards a reader's buffered data, closes and drops both streams
            // and clears the open flag; a second call finds both streams null and only clears the
            // flag again.
            bool bRes = true;

            try
            {
                // Write the end
                if (null != LogFileWrite)
                {
                    if (eOpenMode.Write == OpenMode)
                    {
                        if (bIsLogFileOpen)
                        {

                            LogFileWrite.Flush();
                        }
                    }//if(eOpenMode.Write == OpenMode)

                    LogFileWrite.Close();
                    LogFileWrite = null;

                }//if(null != LogFileWrite)

                if (null != LogFileRead)
                {
                    if (eOpenMode.Read == OpenMode)
                    {
                        if (bIsLogFileOpen)
                        {
                            LogFileRead.DiscardBufferedData();
                        }
                    }//if(eOpenMode.Read == OpenMode)

                    LogFileRead.Close();
                    LogFileRead = null;
                }//if(null != LogFileRead)
                bIsLogFileOpen = false;
            }
            catch (Exception e)
            {
                bRes = false;
                throw e;
            }

            return bRes;
        }

        // Write a information in the log file
        public bool Write(string sInfo)
        {
            bool bRes = true;

            // Returns false only in Read mode; in Write mode a missing stream or null text is
            // skipped and still returns true.
            if (eOpenMode.Write == OpenMode)
            {
                if (null != LogFileWrite)
                {
                    if (null != sInfo)
                    {
                        try
                        {
                            LogFileWrite.Write(sInfo);
                        }
                        catch (Exception e)
                        {
                            bRes = false;
                            throw e;
                        }
                    }//if(null != sInfo)
                }//if(null != LogFileWrite)
            }//if(eOpenMode.Write == OpenMode)
            else
            {
                bRes = false;
            }

            return bRes;
        }

        // Write a information in the log file + "\r\n"
        public bool WriteLine(string sInfo)
        {
            bool bRes = true;

            if (eOpenMode.Write == OpenMode)
            {
                if (null != LogFileWrite)
                {
                    if (null != sInfo)
                    {
                        try
                        {
                            // The line always ends in carriage return plus line feed, whatever the
                            // platform's newline is.
                            sInfo += "\r\n";
                            LogFileWrite.Write(sInfo);
                        }
                        catch (Exception e)
                        {
                            bRes = false;
                            throw e;
                        }
                    }//if(null != sInfo)
                }//if(null != LogFileWrite)
            }//if(eOpenMode.Write == OpenMode)
            else
            {
                bRes = false;
            }

            return bRes;
        }

        // Read a information in the log file
        public bool Read(ref string sInfo)
        {
            bool bRes = true;
            if (eOpenMode.Read == OpenMode)
            {
                // Returns the rest of the file from the current position as one string; in Read
                // mode without an open stream, the access to LogFileRead throws and the exception
                // is rethrown.
                sInfo = string.Empty;
                try
                {
                    sInfo = LogFileRead.ReadToEnd();
                }
                catch (Exception e)
                {
                    bRes = false;
                    throw e;
                }
            }//if(eOpenMode.Read == OpenMode)
            else
            {
                bRes = false;
            }

            return bRes;
        }

        // Read a information in the log file
        public bool ReadLine(ref string sInfo)
        {
            if (eOpenMode.Read == OpenMode)
            {
                sInfo = string.Empty;
                try
                {
                    // At the end of the file StreamReader.ReadLine gives null, so sInfo becomes
                    // null and callers can test that to stop reading.
                    sInfo = LogFileRead.ReadLine();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
            }
            return true;
        }

        // Flush 
        public void Flush()
        {
            // Pushes buffered text to disk only when a writer is open; in Read mode it does
            // nothing.
            if (eOpenMode.Write == OpenMode)
            {
                try
                {
                    if (null != LogFileWrite)
                    {
                        if (IsOpen())
                        {
                            LogFileWrite.Flush();
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
    }
}
