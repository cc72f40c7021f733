/*
 * Serilog sink that appends each formatted event to logName.txt in a subfolder of logFolder named
 * for the local date as yyyy-MM-dd, so a new file starts each day. On construction it creates
 * logFolder and deletes dated subfolders older than the retention period in days; the extension
 * method registers it with the name "Log" and 90 days by default. Writes are serialized by a lock
 * and never throw to the logger.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using System;
using System.IO;

namespace VisionExchangeApp.Models.Loggers
{
    public class ExtendedFileSink : ILogEventSink
    {
        private string _logFolder;
        private string _logName;
        private int _logRetentionPeriod;

        private object _lockObject = new object();
        /// <summary>
        /// Timestamp in round-trip form, level as four upper-case letters, then message, newline
        /// and exception.
        /// </summary>
        private string _template = "{Timestamp:o} [{Level:u4}] {Message}{NewLine}{Exception}";

        public ExtendedFileSink(string logFolder, string logName, int logRetentionPeriod, string template = null)
        {
            _logFolder = logFolder;
            _logName = logName;
            _logRetentionPeriod = logRetentionPeriod;
            // A null template keeps the default.
            _template = template ?? _template;
            Directory.CreateDirectory(_logFolder);

            // The sweep runs only here, so a long-running process keeps old folders until a new
            // sink is built.
            SweepOutOfRetentionPeriodLogFolder();
        }

        public void Emit(LogEvent logEvent)
        {
            try
            {
                // The lock keeps this sink's events from interleaving; the file and formatter are
                // made per event, so nothing stays open between writes.
                lock (_lockObject)
                {
                    var logFolder = _logFolder + "/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }

                    using (FileStream file = File.Open(logFolder + _logName + ".txt", FileMode.Append))
                    {
                        using (var writer = new StreamWriter(file))
                        {
                            var formatter = new MessageTemplateTextFormatter(_template);
                            formatter.Format(logEvent, writer);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure goes to the console and the event is dropped.
                Console.WriteLine(ex.Message);
            }
        }

        private void SweepOutOfRetentionPeriodLogFolder()
        {
            if(!Directory.Exists(_logFolder))
            {
                return;
            }

            var current = DateTime.Now;

            foreach(var dirStr in Directory.GetDirectories(_logFolder))
            {
                try 
                {
                    // Folders whose names do not parse as a date are kept. A parsed date is
                    // midnight, so with 90 days a folder dated 90 days back is 90.5 days old at
                    // noon and is deleted.
                    if(DateTime.TryParse(new DirectoryInfo(dirStr).Name, out var folderDate))
                    {
                        if( (current-folderDate).TotalDays > _logRetentionPeriod)
                        {
                            Directory.Delete(dirStr, true);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A folder that cannot be read or deleted is skipped and the sweep goes on.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }

    public static class ExtendedFileSinkExtentions
    {
        public static Serilog.LoggerConfiguration ExtendedFileSink(
            this Serilog.Configuration.LoggerSinkConfiguration loggerConfiguration, 
            string logFolder = "", 
            string logName = "Log", 
            int logRetentionPeriod = 90, 
            string template = null)
        {
            return loggerConfiguration.Sink(new ExtendedFileSink(logFolder, logName, logRetentionPeriod, template) );
        }
    }
}
