/*
 * Wraps log4net so callers log through one small class. The static constructor configures log4net
 * once, from the app config, before any LogHelper is made. After that, GetLogger hands out
 * instances that forward each call to a log4net logger named after the given type.
 */
using System;
using System.Configuration;
using System.Xml;
using log4net;
using log4net.Config;

namespace Meltalix
{
    /// <summary>
    /// Thin wrapper over a log4net logger. The log4net section of the program's app config, when
    /// present, configures the appenders; without it nothing is written.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// The runtime runs this once, before the first GetLogger call, so loggers are never handed
        /// out before configuration.
        /// </summary>
        static LogHelper()
        {
            // The section is declared with log4net.Config.Log4NetConfigurationSectionHandler.
            var section = ConfigurationManager.GetSection("log4net") as XmlElement;
            if (section != null)
            {
                // GetLogger calls LogManager.GetLogger from inside this class, so its loggers come
                // from the repository of this assembly, the same one configured here.
                XmlConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), section);
            }
        }

        private readonly ILog _log;

        private LogHelper(ILog log)
        {
            _log = log;
        }

        public static LogHelper GetLogger(Type type)
        {
            return new LogHelper(LogManager.GetLogger(type));
        }

        public void DebugFormat(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }

        public void ErrorFormat(Exception exception, string format, params object[] args)
        {
            // The message is formatted with the invariant culture, and the exception is passed on
            // its own so appenders can write its stack trace.
            _log.Error(new log4net.Util.SystemStringFormat(System.Globalization.CultureInfo.InvariantCulture, format, args), exception);
        }

        public void Error(object message)
        {
            _log.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            _log.Error(message, exception);
        }
    }
}
