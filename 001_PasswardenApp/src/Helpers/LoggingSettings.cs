/*
 * Logging configuration and helpers: a default minimum level with per-target overrides,
 * registration of a MetroLog debug target, and a reflection dump of an object's public properties
 * for log messages.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Passwarden.App.AppServices;
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    [Serializable]
    public class LoggingSettings
    {
        private const string LoggingSettingsFile = "logging-settings";

        private sealed class NLogToMetroLogTarget : NLog.Targets.TargetWithLayout
        {
            protected override void Write(NLog.LogEventInfo logEvent)
            {
            }
        }

        public MetroLog.LogLevel? DefaultMinLevel { get; set; }

        public LoggingTarget[] Targets { get; set; }

        public static void Initialize(ISettings settings)
        {
        }

        private static void InitializeNLog()
        {
        }

        /// <summary>
        /// The lower bound is the target's own MinLevel, else the passed default, else Trace; the
        /// upper bound is always Fatal. Example: MinLevel null with a default of Info gives Info
        /// through Fatal.
        /// </summary>
        private static void AddDebugTarget(
            MetroLog.LogLevel? minLogLevel,
            LoggingTarget target)
        {
            MetroLog.LogManagerFactory.DefaultConfiguration.AddTarget(
                target.MinLevel ?? minLogLevel ?? MetroLog.LogLevel.Trace,
                MetroLog.LogLevel.Fatal,
                new MetroLog.Targets.DebugTarget());
        }

        private static void AddFileTarget(
            MetroLog.LogLevel? minLogLevel,
            LoggingTarget targetInfo)
        {
        }

        /// <summary>
        /// Writes each public instance property as "   Name = Value" on its own line, and a null
        /// target gives "null". Properties are read lazily inside the loop, so a getter that
        /// throws, or an indexer that GetValue cannot read without an index, turns the whole result
        /// into an empty string.
        /// </summary>
        public static string GetLogFor(object target)
        {
            try
            {
                if (target == null) return "null";

                var properties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(property => new { property.Name, Value = property.GetValue(target, null) });

                var loginData = new StringBuilder();

                foreach (var property in properties)
                {
                    loginData.Append($"   {property.Name}").Append(" = ").Append(property.Value).AppendLine();
                }

                return loginData.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }

    [Serializable]
    public class LoggingTarget
    {
        public string Type { get; set; }

        /// <summary>
        /// Null means fall back to the default level, as AddDebugTarget shows.
        /// </summary>
        public MetroLog.LogLevel? MinLevel { get; set; }
    }
}
