/*
 * Forwards ILogger calls to the log4net logger named "Logger". Plain Info and Warn pass the
 * message as is; the other overloads prefix the local time and a level tag, and fill placeholders
 * from the values.
 */
using System;
namespace EVVETIA.SYMELOR.Logging
{
    public class Log4NetLogger : ILogger
    {
        log4net.ILog _logger = null;

        public Log4NetLogger()
        {
            _logger = log4net.LogManager.GetLogger("Logger");
        }
        #region ILogger Members

        public void Info(string message)
        {
            if (_logger != null)
                _logger.Info(message);
        }

        public void Info(string message, params object[] values)
        {
            // string.Format throws FormatException when the message has a placeholder with no
            // matching value, e.g. "{1}" with one value.
            if (_logger != null)
                _logger.Info(string.Format("{0}:INFO {1}", DateTime.Now,  string.Format(message, values)));
        }

        public void Warn(string message)
        {
            if (_logger != null)
                _logger.Warn(message);
        }

        public void Warn(string message, params object[] values)
        {
            if (_logger != null)
                _logger.Warn(string.Format("{0}:WARN {1}", DateTime.Now, string.Format(message, values)));
        }

        public void Debug(string message, Exception e = null)
        {
            // Written through log4net Info with a DEBUG tag; with no exception, an asterisk is
            // appended in place of its message.
            if (_logger != null)
                _logger.Info(string.Format("{0}:DEBUG {1}", DateTime.Now, message + (e == null ? "*" : e.Message)));
        }

        public void Debug(string message, params object[] values)
        {
            if (_logger != null)
                _logger.Info(string.Format("{0}:DEBUG {1}", DateTime.Now, string.Format(message, values)));
        }

        public void Error(string message, Exception e = null)
        {
            if (_logger != null)
                _logger.Info(string.Format("{0}:ERROR {1}", DateTime.Now, message + (e==null? "*" : e.Message)));
        }

        #endregion
    }
}
