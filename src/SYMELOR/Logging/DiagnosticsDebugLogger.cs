/*
 * Implements ILogger with methods that discard every message, so passing it to
 * LoggingFactory.Initialize silences output; the constructor still obtains the log4net logger
 * named "Logger".
 */
using System;

namespace EVVETIA.SYMELOR.Logging
{
    public class DiagnosticsDebugLogger : ILogger
  {
    log4net.ILog _logger = null;

    public DiagnosticsDebugLogger()
    {
      _logger = log4net.LogManager.GetLogger("Logger");
    }

    #region ILogger Members

    public void Info(string message)
    {
    }

    public void Info(string message, params object[] values)
    {
    }

    public void Warn(string message)
    {
    }

    public void Warn(string message, params object[] values)
    {
    }

    public void Debug(string message, Exception e = null)
    {
    }

    public void Debug(string message, params object[] values)
    {
    }

    public void Error(string message, Exception e = null)
    {
    }

    #endregion
  }
}
