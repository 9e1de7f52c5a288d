using System;
using MetroLog;
using MetroLog.Targets;

namespace CalvoLio.Library.Utils
{
    /// <summary>
    /// Thin wrapper over MetroLog. Each instance writes through its own named Logger.
    /// </summary>
    public class SmugLog
    {
        public enum LOG_TARGET { CONSOLE, FILE, NONE };
        MetroLog.ILogger Logger { get; set; }
        static bool Initialized { get; set; }

        static SmugLog? _smugLog;

        /// <summary>
        /// Get the SmugLog instance or create one
        /// </summary>
        public static SmugLog GetLogger()
        {
            if (_smugLog == null)
            {
                // The shared instance is created lazily and is not locked, so two first callers on
                // different threads may each build one.
                _smugLog = GetLogger("CalvoLio");
            }

            return _smugLog;
        }

        /// <summary>
        /// Get a special smug log for a specific object
        /// </summary>
        public static SmugLog GetLogger(Object forObject)
        {
            return new SmugLog(MetroLog.LogManagerFactory.DefaultLogManager.GetLogger(forObject.GetType().Name));
        }

        /// <summary>
        /// Get a special smug log for a specific name
        /// </summary>
        public static SmugLog GetLogger(string name)
        {
            return new SmugLog(MetroLog.LogManagerFactory.DefaultLogManager.GetLogger(name));
        }

        /// <summary>
        /// Initialize our wrapper 
        /// </summary>
        public static SmugLog? Initialize(FileTargetBase fileTarget)
        {
            if (!Initialized)
            {
                if (fileTarget == null)
                {
                    // if there isn't a file log available then we use Console
                    EnableConsoleLogging();
                }
                else
                {
                    EnableFileLogging(fileTarget);
                }

                Initialized = true;
            }

            return GetLogger();
        }

        private static void EnableConsoleLogging()
        {
            MetroLog.LogManagerFactory.DefaultConfiguration.IsEnabled = true;
        }

        private static void EnableFileLogging(FileTargetBase fileTarget)
        {
            // Log files are kept for five days and held open between writes.
            fileTarget.KeepLogFilesOpenForWrite = true;
            fileTarget.RetainDays = 5;
            // Registers the file target for every level from Trace to Fatal.
            MetroLog.LogManagerFactory.DefaultConfiguration.AddTarget(LogLevel.Trace, LogLevel.Fatal, fileTarget);
            MetroLog.LogManagerFactory.DefaultConfiguration.IsEnabled = true;
        }

        private static void DisableLogging()
        {
            MetroLog.LogManagerFactory.DefaultConfiguration.IsEnabled = false;
        }


        /// <summary>
        /// The actual SmugLog, accessed via static GetLogger methods
        /// </summary>
        /// <param name="logger"></param>
        private SmugLog(MetroLog.ILogger logger)
        {
            Logger = logger;
        }


        /// <summary>
        /// Assert
        /// </summary>
        /// <param name="isTrue"></param>
        public void Assert(bool isTrue)
        {
            // A failed assertion is only logged as fatal; execution continues.
            if (isTrue == false)
            {
                this.LogFatal(new Exception("Failed Assertion"));
            }
        }

        /// <summary>
        /// The basic wrapper methods
        /// </summary>
        public void Log(string message)
        {
            // The cast picks the overload that takes an exception rather than format arguments.
            Logger.Log(DEFAULT_LEVEL, message, (Exception?)null);
        }

        public void Log(string message, Object[] variables)
        {
            Logger.Log(DEFAULT_LEVEL, message, variables);
        }

        public void LogError(string error)
        {
            LogError(error, null);
        }

        public void LogError(Exception e)
        {
            LogError("", e);
        }

        public void LogError(string error, Exception? e)
        {
            Logger.Log(LogLevel.Error, error, e);
        }

        public void LogFatal(string error)
        {
            LogFatal(error, null);
        }

        public void LogFatal(Exception? e)
        {
            LogFatal("", e);
        }

        public void LogFatal(string error, Exception? e)
        {
            Logger.Log(LogLevel.Fatal, error, e);
        }

        /// <summary>
        /// Static versions
        /// </summary>
        public static void LogFatal(Object forObject, Exception e)
        {
            LogFatal(forObject, "", e);
        }

        public static void LogFatal(Object forObject, string message, Exception? e)
        {
            GetLogger(forObject).LogFatal(message, e);
        }

        // Default to use for log without a specified level
        private static LogLevel DEFAULT_LEVEL = LogLevel.Debug;

    }

}
