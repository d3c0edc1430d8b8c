/*
 * Implements ILogger with methods that do nothing and hold no state, so passing it to
 * LoggingFactory.Initialize turns all logging off.
 */
using System;

namespace EVVETIA.SYMELOR.Logging
{
    public class NoLogger : ILogger
  {
    public NoLogger()
    {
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
