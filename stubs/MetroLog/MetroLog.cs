// Stand-in for the MetroLog logging library, written from the app's calls: each logger and target
// is handed on to NLog, so the app's MetroLog calls end up in NLog's configured targets.
using System;

namespace MetroLog
{
    /// <summary>
    /// Same order as NLog's levels, so a value maps to NLog's level of the same ordinal.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Trace(string message, Exception ex = null);
        void Info(string message, Exception ex = null);
        void Warn(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
    }

    public interface ILogManager
    {
        ILogger GetLogger<T>();
    }

    public static class LogManagerFactory
    {
        public static ILogManager DefaultLogManager { get; } = new LogManager();

        public static LoggingConfiguration DefaultConfiguration { get; } = new LoggingConfiguration();

        internal static NLog.LogLevel ToNLog(LogLevel level)
        {
            return NLog.LogLevel.FromOrdinal((int)level);
        }

        private sealed class LogManager : ILogManager
        {
            public ILogger GetLogger<T>()
            {
                return new Logger(NLog.LogManager.GetLogger(typeof(T).FullName));
            }
        }

        private sealed class Logger : ILogger
        {
            private readonly NLog.Logger logger;

            public Logger(NLog.Logger logger)
            {
                this.logger = logger;
            }

            public void Trace(string message, Exception ex = null)
            {
                Write(LogLevel.Trace, message, ex);
            }
            public void Info(string message, Exception ex = null)
            {
                Write(LogLevel.Info, message, ex);
            }
            public void Warn(string message, Exception ex = null)
            {
                Write(LogLevel.Warn, message, ex);
            }
            public void Error(string message, Exception ex = null)
            {
                Write(LogLevel.Error, message, ex);
            }

            // Passed as a ready message, not as a format string: app messages may hold braces.
            private void Write(LogLevel level, string message, Exception ex)
            {
                logger.Log(NLog.LogEventInfo.Create(ToNLog(level), logger.Name, ex, null, message));
            }
        }
    }

    /// <summary>
    /// Adds rules to NLog's current configuration (a new one when none is loaded).
    /// </summary>
    public class LoggingConfiguration
    {
        public void AddTarget(LogLevel min, LogLevel max, Targets.Target target)
        {
            var config = NLog.LogManager.Configuration ?? new NLog.Config.LoggingConfiguration();
            config.AddRule(LogManagerFactory.ToNLog(min), LogManagerFactory.ToNLog(max), target.CreateNLogTarget());
            NLog.LogManager.Configuration = config;
        }
    }
}

namespace MetroLog.Targets
{
    public abstract class Target
    {
        internal abstract NLog.Targets.Target CreateNLogTarget();
    }

    /// <summary>
    /// Writes to the attached debugger's output, through NLog's debugger target.
    /// </summary>
    public class DebugTarget : Target
    {
        internal override NLog.Targets.Target CreateNLogTarget()
        {
            return new NLog.Targets.DebuggerTarget();
        }
    }
}
