/*
 * Tests CFileLog, which writes to one of two files and switches to the other when the active one
 * grows past half its size. Also tests CLogTextFile, a text file opened for reading or writing
 * that can append, overwrite, and move itself to a backup folder once it is over a size. Each test
 * works in a fresh temporary directory and deletes it at the end.
 */
using System;
using System.IO;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class FileLogTests
    {
        static string TempDir()
        {
            // The trailing slash matters because the expected paths are built as dir plus file
            // name with no separator between them.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SwitchesBetweenItsTwoFilesInTheBaseDirectory()
        {
            string dir = TempDir();
            // activefile is static, so it is set back to 1 before each CFileLog is made.
            CFileLog.activefile = 1;
            CFileLog log = new CFileLog(1, dir, "first.txt", "second.txt");
            // filename2 is the given directory with the second name appended.
            Assert.Equal(dir + "second.txt", log.filename2);
            string line = new string('x', 100);

            // Past half of 1 KB the log moves to the second file...
            for (int i = 0; i < 5; i++) log.Log(line);
            Assert.Equal(2, CFileLog.activefile);
            log.Log("in second");
            Assert.Contains("in second", File.ReadAllText(dir + "second.txt"));
            // The file is written in the given directory, not in the current one.
            Assert.False(File.Exists("second.txt"));

            // ...and back to a new first file when that one is full too.
            for (int i = 0; i < 5 && CFileLog.activefile == 2; i++) log.Log(line);
            Assert.Equal(1, CFileLog.activefile);
            // On switching back, first.txt starts anew with a FILE CREATED header and none of the
            // earlier lines.
            Assert.StartsWith("FILE CREATED: ", File.ReadAllText(dir + "first.txt"));
            Assert.DoesNotContain(line, File.ReadAllText(dir + "first.txt"));
            // Log with true adds the text as given, so the file ends with it.
            log.Log("raw", true);
            Assert.EndsWith("\r\n\r\nraw", File.ReadAllText(dir + "first.txt"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DisabledOrEmptyMessagesAreSkippedAndResetStartsAgain()
        {
            string dir = TempDir();
            CFileLog.activefile = 1;
            CFileLog log = new CFileLog(100, dir, "", "");
            // Empty file names fall back to Log1.txt in the given directory.
            Assert.Equal(dir + "Log1.txt", log.filename1);
            // Plain lines carry " - " before the text and a CRLF after it. The empty message is
            // skipped, and with EnableLog false "dropped" is not written.
            log.Log("kept");
            log.Log("");
            log.EnableLog = false;
            log.Log("dropped");
            string text = File.ReadAllText(dir + "Log1.txt");
            Assert.Contains(" - kept\r\n", text);
            Assert.DoesNotContain("dropped", text);

            // A fifth argument of true makes the new instance start Log1.txt again without the
            // earlier lines.
            new CFileLog(100, dir, "", "", true);
            Assert.DoesNotContain("kept", File.ReadAllText(dir + "Log1.txt"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TextFileWritesReadsAndAppends()
        {
            string dir = TempDir();
            // The size argument of -1 means no limit, as BackupAndOpen below relies on.
            CLogTextFile file = new CLogTextFile("text.txt", dir, CLogTextFile.eOpenMode.Write, -1, false);
            Assert.True(file.Open());
            Assert.True(file.WriteLine("one"));
            Assert.True(file.Write("two"));
            string none = null;
            // Read fails on a file opened for writing, as Write fails on one opened for reading.
            Assert.False(file.Read(ref none));
            file.Flush();
            Assert.True(file.Close());

            // Appending keeps what was there.
            Assert.True(file.Open());
            // Writing an empty line ends the line holding "two", so "three" becomes the third
            // line.
            file.WriteLine("");
            file.Write("three");
            file.Close();

            file.AccessMode = CLogTextFile.eOpenMode.Read;
            Assert.True(file.Open());
            Assert.True(file.IsOpen());
            Assert.False(file.Write("x"));
            string line = null;
            file.ReadLine(ref line);
            Assert.Equal("one", line);
            file.ReadLine(ref line);
            Assert.Equal("two", line);
            file.ReadLine(ref line);
            Assert.Equal("three", line);
            file.ReadLine(ref line);
            // ReadLine sets null once the end of the file is reached.
            Assert.Null(line);
            file.Close();

            // Overwriting starts the file again.
            file.AccessMode = CLogTextFile.eOpenMode.Write;
            // OverwriteMode makes the next Open in Write mode replace the content instead of
            // appending.
            file.OverwriteMode = true;
            file.Open();
            file.Write("new");
            file.Close();
            file.AccessMode = CLogTextFile.eOpenMode.Read;
            file.Open();
            string all = null;
            // Read gives the whole text of the file.
            Assert.True(file.Read(ref all));
            Assert.Equal("new", all);
            file.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BackupOnlyWhenOverMaxSize()
        {
            string dir = TempDir();
            string backups = TempDir();
            // The maximum is 10: "short" has 5 characters, so Backup does nothing and returns
            // false. Adding " and now long" brings it to 18, which is over the limit.
            CLogTextFile file = new CLogTextFile("sized.txt", dir, CLogTextFile.eOpenMode.Write, 10, false);
            file.Open();
            file.Write("short");
            file.Close();
            Assert.False(file.Backup(backups));
            Assert.True(File.Exists(dir + "sized.txt"));

            // An open file is closed, moved and opened again as a new file.
            file.Open();
            file.Write(" and now long");
            // Flushed so the new text is in the file that Backup measures and moves.
            file.Flush();
            Assert.True(file.Backup(backups));
            Assert.True(file.IsOpen());
            // The backup is the file name plus .bak in the backup folder. The reopened log starts
            // empty, so it ends up holding only "fresh".
            Assert.Equal("short and now long", File.ReadAllText(backups + "sized.txt.bak"));
            file.Write("fresh");
            file.Close();
            Assert.Equal("fresh", File.ReadAllText(dir + "sized.txt"));

            // BackupAndOpen with no size limit always moves the file first.
            File.Delete(backups + "sized.txt.bak");
            file.MaxSize = -1;
            Assert.True(file.BackupAndOpen(backups));
            file.Close();
            Assert.Equal("fresh", File.ReadAllText(backups + "sized.txt.bak"));
            // The log left behind after BackupAndOpen is empty.
            Assert.Equal("", File.ReadAllText(dir + "sized.txt"));

            // A backup that cannot move the file over an older one still reopens the log.
            file.Open();
            // sized.txt.bak is already there, so the move throws IOException to the caller. The
            // log is open again anyway and still takes writes.
            Assert.Throws<IOException>(() => file.Backup(backups));
            Assert.True(file.IsOpen());
            file.Write("still logged");
            file.Close();
            Assert.Equal("still logged", File.ReadAllText(dir + "sized.txt"));
            Directory.Delete(dir, true);
            Directory.Delete(backups, true);
        }
    }
}
