/*
 * Sends log4net output for one module to the console and a file, both with one line pattern, in
 * the repository of the given assembly, at level Info.
 */
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Utilities
{
    public static class LogUtils
    {
        public class LogContext
        {
            public LogContext(string module, string url, string configPath, Assembly assembly)
            {
                Module = module;
                Url = url;
                ConfigPath = configPath;
                Assembly = assembly;
            }

            public string Module { get; }
            public string Url { get; }
            public string ConfigPath { get; }
            public Assembly Assembly { get; }
            public string CompanyName { get; set; }
        }

        // Logs to the console and to <module>.log in the config folder.
        public static void InitializeLog4net(LogContext context)
        {
            // Each line holds the date, the level left-aligned in five characters, the logger and
            // the message, so Info prints as "INFO ".
            var layout = new PatternLayout("%date %-5level %logger - %message%newline");
            var console = new ConsoleAppender { Layout = layout };
            var file = new FileAppender { Layout = layout, File = Path.Combine(context.ConfigPath, context.Module + ".log") };
            // Appenders apply Layout and File only after ActivateOptions; the file appender opens
            // its file here.
            console.ActivateOptions();
            file.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(context.Assembly), console, file);
            SetLogLevel(Level.Info);
        }

        /// <summary>
        /// The cast is to Hierarchy, log4net's default repository type; its root level filters
        /// every logger that has no level of its own.
        /// </summary>
        public static void SetLogLevel(Level level)
        {
            ((Hierarchy)LogManager.GetRepository()).Root.Level = level;
        }
    }
}
