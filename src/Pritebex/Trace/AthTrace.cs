using System;
using System.Diagnostics;
using System.IO;

namespace Pritebex.Trace
{
    /// <summary>
    /// Performs tracing for the Direct Connect software
    /// </summary>
    class AthTrace
    {
        /// <summary>
        /// Null until Init runs. Every logging method checks this, so calls made before Init are
        /// dropped.
        /// </summary>
        static TraceSource _traceSource = null;
        static string eventLogsrc = "AthDirectConnect";
        static string logName = "AthDirectConnectLog";
        static string logFileName = "";

        /// <summary>
        /// Returns the Tracesource object
        /// </summary>
        public static TraceSource source
        {
            get { return _traceSource; }
        }

        /// <summary>
        /// Initializes the object. 
        /// </summary>
        /// <remarks>This method must be called before trace begins.</remarks>
        public static void Init()
        {
            // The listeners and switch come from the "DCTrace" source in the application config.
            _traceSource = new TraceSource("DCTrace");     // name in app.config

            // listener for the event log
            EventLogTraceListener eventLogListen;
            // Checking or creating an event source can fail without administrative rights. Any
            // failure here leaves out the event log and continues with file logging.
            try
            {
                if (!EventLog.SourceExists(eventLogsrc))
                {
                    EventLog.CreateEventSource(eventLogsrc, logName);
                }

                eventLogListen = new EventLogTraceListener(eventLogsrc);
                // Only Critical, Error and Warning events, plus activity events such as Start,
                // reach the event log.
                eventLogListen.Filter = new EventTypeFilter(SourceLevels.Warning | SourceLevels.ActivityTracing);

                _traceSource.Listeners.Add(eventLogListen);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }

            // File logging happens only if the config declares a listener named "DCListener".
            TraceListener logToFile = _traceSource.Listeners["DCListener"];

            if (logToFile != null)
            {
                // Step 1. get the user's folder for logging
                string logPath;
                // This is a per-user folder: LocalApplicationData\Pritebex\DirectConnect.
                logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Pritebex\\DirectConnect";
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                // Step 2. if there's a log file, back it up,
                logFileName = logPath + "\\" + logName + ".log";

                // Step 3. tell SRC to write to this file
                if (logToFile.GetType() == typeof(DCTraceListener))
                {
                    // list this file in appconfig-->system.diagnostics
                    if (File.Exists(logFileName))
                    {
                        // make a single backup
                        string logBackupFileName = logPath + "\\" + logName + "Last.log";
                        // Keeps one previous run: AthDirectConnectLog.log becomes
                        // AthDirectConnectLogLast.log, replacing any older backup.
                        BackupLogFile(logFileName, logBackupFileName);
                    }

                    DCTraceListener newLog = (DCTraceListener)logToFile;
  
                    try
                    {
                        // Opens in append mode. After a successful backup the file starts empty;
                        // if the move failed, the old content is kept and appended to.
                        newLog.Writer = new StreamWriter(logFileName, true);
                    }
                    catch (Exception e)
                    {
                        // Goes through the listeners already attached, so it can still reach the
                        // event log.
                        Warning("Failed to open the log file: " + e.Message);
                    }
                }
            }

            Debug("Direct Connect Startup === ");
        }

        private static void BackupLogFile(string filename, string backupFileName)
        {
            // delete any previous backup log and backup this log file
            try
            {
                // File.Delete does not throw when the backup is absent, so the first run goes
                // straight to the move.
                File.Delete(backupFileName);
                File.Move(filename, backupFileName);
            }
            catch (Exception e)
            {
                string msg = "Failed to save device information: " + e.Message;
                Warning(msg);
            }
        }
   
        /// <summary>
        /// Logs a Error
        /// </summary>
        /// <param name="msg">The Error Msg</param>
        public static void Error(string msg)
        {
            // Logging never throws to callers; any failure is swallowed.
            try
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, (int)LogCategory.Repairable, msg);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs a Error
        /// </summary>
        /// <param name="cat">The log category to log</param>
        /// <param name="msg">The Error Msg</param>
        public static void Error(LogCategory cat, string msg)
        {
            try
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, (int)cat, msg);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs a Error
        /// </summary>
        /// <param name="cat">The log category to log</param>
        /// <param name="eventId">The address of the value  DirectConnect::AthErr that you want this error logged with.</param>
        /// <param name="msg">The Error Msg</param>
        public static void Error(LogCategory cat, AthErr eventId, string msg)
        {
            try
            {
                if (_traceSource != null)
                {
                    // The event id combines category and AthErr with a bitwise OR, so their bits
                    // must not overlap for the id to be split again.
                    _traceSource.TraceEvent(TraceEventType.Error, (int)cat | (int)eventId, msg);
                }
            }
            catch
            {
            }
        }

        public static void Warning(string msg)
        {
            try
            {
                if (_traceSource != null)
                {
                    // Warnings are always logged under the AutoRecover category.
                    _traceSource.TraceEvent(TraceEventType.Warning, (int)LogCategory.AutoRecover, msg);
                }
            }
            catch
            {
            }
        }

        
        public static void Information(string msg)
        {
            try
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, msg);
                }
            }
            catch
            {
            }
        }

   
        public static void Information(string msg, AthErr id)
        {
            try
            {
                if (_traceSource != null)
                {
                    // Logged as a Start event, not Information, so the event log filter lets it
                    // through.
                    _traceSource.TraceEvent(TraceEventType.Start, (int)id, msg);
                }
            }
            catch
            {
            }
        }

        
        public static void Debug(string msg)
        {
            try
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Verbose, 0, msg);
                }
            }
            catch
            {
            }
        }
        
     
        public static void Error(string msg, System.Exception e)
        {
            // Uses AutoRecover with AthErr 0, so the id is the category alone.
            Error(LogCategory.AutoRecover, 0, msg, e);
        }
        
    
        public static void Error(LogCategory cat, AthErr eventId, string msg, System.Exception e)
        {
            try
            {
                if (_traceSource != null)
                {
                    // The exception fills the {0} placeholder on a new line. Other braces in msg
                    // are read as format items, and a format error drops the entry silently.
                    msg += " \n{0}";
                    _traceSource.TraceEvent(TraceEventType.Error, (int)cat | (int)eventId, msg, e);
                }
            }
            catch
            {
            }
        }
    
    }
}
