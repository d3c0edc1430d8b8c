/*
 * Tests the ILogger adapters against log4net and checks which adapter LoggingFactory hands out.
 * Capture resets log4net and attaches a new MemoryAppender, so each test sees only the events it
 * caused itself. The factory test uses a new domain to observe the state before any Initialize
 * call, and then sets the adapter in the current domain.
 */
using System;
using System.Linq;
using EVVETIA.SYMELOR.Logging;
using log4net.Appender;
using Level = log4net.Core.Level;
using LoggingEvent = log4net.Core.LoggingEvent;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class LoggingAdapterTests
    {
        static MemoryAppender Capture()
        {
            MemoryAppender appender = new MemoryAppender();
            log4net.LogManager.ResetConfiguration();
            log4net.Config.BasicConfigurator.Configure(appender);
            return appender;
        }

        [Fact]
        public void Log4NetLoggerTagsEachLevel()
        {
            MemoryAppender appender = Capture();
            ILogger logger = new Log4NetLogger();
            logger.Info("plain");
            logger.Info("info {0}", 1);
            logger.Warn("warn");
            logger.Warn("warn {0}", 2);
            logger.Debug("debug");
            logger.Debug("debug {0}", 3);
            logger.Error("error", new InvalidOperationException("boom"));

            LoggingEvent[] events = appender.GetEvents();
            // Debug and Error calls reach log4net at Info level; their level shows only as a tag
            // in the text.
            Assert.Equal(new[] { Level.Info, Level.Info, Level.Warn, Level.Warn, Level.Info, Level.Info, Level.Info },
                events.Select(e => e.Level).ToArray());
            string[] text = events.Select(e => e.RenderedMessage).ToArray();
            // The unformatted Info and Warn overloads pass the text through unchanged, while the
            // formatted overloads add a prefix that ends in the level tag.
            Assert.Equal("plain", text[0]);
            Assert.EndsWith(":INFO info 1", text[1]);
            Assert.Equal("warn", text[2]);
            Assert.EndsWith(":WARN warn 2", text[3]);
            // The unformatted Debug call appends "*" to its text.
            Assert.EndsWith(":DEBUG debug*", text[4]);
            Assert.EndsWith(":DEBUG debug 3", text[5]);
            // The exception's message is appended directly after the text, with no separator:
            // "error" + "boom".
            Assert.EndsWith(":ERROR errorboom", text[6]);
        }

        [Fact]
        public void NoLoggerAndDiagnosticsDebugLoggerWriteNothing()
        {
            MemoryAppender appender = Capture();
            foreach (ILogger logger in new ILogger[] { new NoLogger(), new DiagnosticsDebugLogger() })
            {
                logger.Info("x");
                logger.Warn("x", 1);
                logger.Debug("x");
                logger.Error("x");
            }
            // Neither adapter forwards anything to log4net.
            Assert.Empty(appender.GetEvents());
        }

        [Fact]
        public void FactoryHandsOutTheAdapterItWasGiven()
        {
            // A fresh application domain has no adapter until Initialize runs.
            AppDomain fresh = Host.NewDomain("");
            fresh.DoCallBack(() => AppDomain.CurrentDomain.SetData("logger", LoggingFactory.GetLogger()));
            Assert.Null(fresh.GetData("logger"));
            AppDomain.Unload(fresh);

            NoLogger none = new NoLogger();
            LoggingFactory.Initialize(none);
            Assert.Same(none, LoggingFactory.GetLogger());
            // Initialize without an argument installs a Log4NetLogger.
            LoggingFactory.Initialize();
            Assert.IsType<Log4NetLogger>(LoggingFactory.GetLogger());
        }
    }
}
