/*
 * Tests LogMessages by writing through it and reading the results back from the Windows event log,
 * from log files or from log4net's MemoryAppender. Every event-log test calls
 * Host.EnsureEventLogKey before building a LogMessages. Each message carries a fresh GUID so
 * entries left by earlier runs never match. Tests that depend on the EnableLogFile or
 * log4netEnabled app settings run their code in a new application domain built by Host.NewDomain.
 * Values travel in and out of that domain through SetData and GetData, because the callback runs
 * on the other side.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVVETIA.SYMELOR.Logging;
using log4net.Appender;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class LogMessagesTests
    {
        /// <summary>
        /// Scans the whole named log and keeps, in log order, the entries whose message contains
        /// the text; callers pass a GUID so the match is unique to one test run.
        /// </summary>
        static EventLogEntry[] Entries(string log, string text)
        {
            return new EventLog(log).Entries.Cast<EventLogEntry>().Where(e => e.Message.Contains(text)).ToArray();
        }

        static LogMessages NewLog(string source)
        {
            Host.EnsureEventLogKey();
            return new LogMessages(source);
        }

        static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        }

        [Fact]
        public void EachCallWritesItsEntryType()
        {
            LogMessages log = NewLog("LogMessagesTests");
            string id = Guid.NewGuid().ToString();
            log.LogMessage("message " + id);
            log.LogWarning("warning " + id);
            log.LogError("error " + id);
            log.LogError("custom " + id, new InvalidOperationException("failed " + id));
            log.LogError(new InvalidOperationException("bare " + id));
            log.LogDebug("debug " + id);

            EventLogEntry[] entries = Entries("SYMELOR", id);
            // Six calls give five entries: LogDebug adds nothing to the event log, and all three
            // LogError overloads write Error entries, so index 2 is the message-only error, 3 the
            // message-plus-exception one and 4 the bare exception.
            Assert.Equal(new[] { EventLogEntryType.Information, EventLogEntryType.Warning, EventLogEntryType.Error, EventLogEntryType.Error, EventLogEntryType.Error },
                entries.Select(e => e.EntryType).ToArray());
            Assert.All(entries, e => Assert.Equal("LogMessagesTests", e.Source));
            Assert.StartsWith("message " + id, entries[0].Message);
            Assert.Contains("SYMELOR CUSTOM ERROR:\r\n error " + id, entries[2].Message);
            // With an exception, the caller's message follows the heading and the exception's own
            // message follows "ERROR DESCRIPTION:".
            Assert.Contains(" custom " + id + "\r\n\r\nERROR DESCRIPTION: failed " + id, entries[3].Message);
            // An exception without a message is logged under "None".
            Assert.Contains(" None\r\n\r\nERROR DESCRIPTION: bare " + id, entries[4].Message);
            // The entry names the calling method, which here is this test method.
            Assert.Contains("Method: EachCallWritesItsEntryType", entries[0].Message);
        }

        [Fact]
        public void SecondConstructorWritesToTheNamedLog()
        {
            Host.EnsureEventLogKey();
            LogMessages log = new LogMessages("OtherSource", "OtherLog");
            string id = Guid.NewGuid().ToString();
            log.LogWarning(id);
            // Assert.Single also checks that exactly one entry in OtherLog carries this id.
            Assert.Equal("OtherSource", Assert.Single(Entries("OtherLog", id)).Source);
        }

        [Fact]
        public void FileLoggingCopiesEachEntry()
        {
            LogMessages log = NewLog("LogMessagesTests");
            string path = TempFile();
            // Passing false makes the file start afresh, which the append checks further down rely
            // on.
            log.EnableFileLoggingWithPath(path, false);
            log.LogMessage("plain");
            log.LogWarning("careful");
            log.LogError("broken");
            // LogDebug does not reach the file either, as the DoesNotContain check below shows.
            log.LogDebug("hidden");
            // Upper-casing applies to the messages logged after it ("shout" is written as "SHOUT")
            // and is switched off again so the later entries keep their case.
            log.SetUpperCase(true);
            log.LogMessage("shout");
            log.SetUpperCase(false);

            string text = File.ReadAllText(path);
            // The file opens with a creation header, and each entry then appears as " -> "
            // followed by the message.
            Assert.StartsWith("FILE CREATED: ", text);
            Assert.Contains(" -> plain\r\n\n\r\n", text);
            Assert.Contains(" -> WARNING: careful\r\n\nMethod: ", text);
            // Errors are written with an "ERROR: " prefix, with the custom-error heading on the
            // next line.
            Assert.Contains(" -> ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n broken", text);
            Assert.Contains(" -> SHOUT", text);
            Assert.DoesNotContain("hidden", text);

            // An entry the event log refuses (here: no source) still reaches the file.
            log.Source = "";
            log.LogWarning("refused");
            Assert.Contains(" -> WARNING: refused", File.ReadAllText(path));
            // Restores the source so that the calls below log as usual.
            log.Source = "LogMessagesTests";

            // Appending keeps the file; otherwise it starts again.
            log.EnableFileLoggingWithPath(path, true);
            Assert.Contains("plain", File.ReadAllText(path));
            log.EnableFileLoggingWithPath(path, false);
            Assert.DoesNotContain("plain", File.ReadAllText(path));

            // EnableFileLogging puts the file in the application's base directory.
            string name = Guid.NewGuid() + ".log";
            log.EnableFileLogging(name, false);
            log.LogToFile("direct");
            // The expected path joins BaseDirectory and the name directly; both files are deleted
            // at the end so that runs do not accumulate files.
            Assert.Contains(" -> direct\r\n", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + name));
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + name);
            File.Delete(path);
        }

        /// <summary>
        /// Runs LogToFileWithFlag in a domain whose config sets EnableLogFile to the given value,
        /// or leaves the key out when it is null. The domain is unloaded before the file is read,
        /// and the file's text is returned.
        /// </summary>
        static string LogWithFlag(string setting)
        {
            string path = TempFile();
            AppDomain domain = Host.NewDomain(setting == null ? "" : "<add key=\"EnableLogFile\" value=\"" + setting + "\" />");
            domain.SetData("path", path);
            domain.DoCallBack(() =>
            {
                LogMessages log = new LogMessages("LogMessagesTests", "SYMELOR");
                // The path is read back inside the callback because the lambda executes in the new
                // domain; false makes the file hold only this domain's writes.
                log.EnableFileLoggingWithPath((string)AppDomain.CurrentDomain.GetData("path"), false);
                log.LogToFileWithFlag("flagged");
            });
            AppDomain.Unload(domain);
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        [Fact]
        public void LogToFileWithFlagFollowsEnableLogFile()
        {
            Host.EnsureEventLogKey();
            // File logging is enabled in every case, so the file exists, and only the value "1"
            // adds the flagged entry: a missing key and "0" both leave it out.
            Assert.DoesNotContain("flagged", LogWithFlag(null));
            Assert.DoesNotContain("flagged", LogWithFlag("0"));
            Assert.Contains(" -> flagged\r\n", LogWithFlag("1"));
        }

        [Fact]
        public void Log4NetEnabledForwardsEachEntry()
        {
            Host.EnsureEventLogKey();
            AppDomain domain = Host.NewDomain("<add key=\"log4netEnabled\" value=\"true\" />");
            domain.DoCallBack(() =>
            {
                LogMessages log = new LogMessages("LogMessagesTests");
                MemoryAppender appender = new MemoryAppender();
                // The appender is configured inside the new domain so that it captures that
                // domain's log4net output.
                log4net.Config.BasicConfigurator.Configure(appender);
                log.LogMessage("to log4net");
                log.LogWarning("warned");
                log.LogError("failed");
                log.LogDebug("debugged");
                // Only the adapter's type name and the rendered strings are stored, because data
                // handed back through SetData has to cross the domain boundary.
                AppDomain.CurrentDomain.SetData("adapter", LoggingFactory.GetLogger().GetType().Name);
                AppDomain.CurrentDomain.SetData("events", appender.GetEvents().Select(e => e.RenderedMessage).ToArray());
            });
            // The data is read before Unload, since unloading discards the domain together with
            // its data.
            Assert.Equal("Log4NetLogger", domain.GetData("adapter"));
            string[] text = (string[])domain.GetData("events");
            AppDomain.Unload(domain);
            // Four events, one per call: unlike the event log, log4net also receives the debug
            // entry.
            Assert.Equal(4, text.Length);
            Assert.StartsWith("to log4net", text[0]);
            Assert.StartsWith("warned", text[1]);
            Assert.Contains(":ERROR ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n failed", text[2]);
            Assert.Contains(":DEBUG debugged", text[3]);

            // A value that is not a boolean leaves log4net off and the event source set.
            domain = Host.NewDomain("<add key=\"log4netEnabled\" value=\"1\" />");
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("source", new LogMessages("LogMessagesTests").Source));
            Assert.Equal("LogMessagesTests", domain.GetData("source"));
            AppDomain.Unload(domain);

            // Without the setting nothing is forwarded.
            MemoryAppender local = new MemoryAppender();
            // This runs in the test's own domain, which has no log4netEnabled setting;
            // ResetConfiguration afterwards removes the appender so later tests start clean.
            log4net.Config.BasicConfigurator.Configure(local);
            NewLog("LogMessagesTests").LogMessage("not forwarded");
            Assert.Empty(local.GetEvents());
            log4net.LogManager.ResetConfiguration();
        }
    }
}
