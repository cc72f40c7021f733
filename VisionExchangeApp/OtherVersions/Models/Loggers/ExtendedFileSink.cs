/*
 * A Serilog sink that appends each log event as text to Log.txt inside a subfolder named after the
 * local date, under a root log folder. Construction creates the root and then, once, deletes
 * subfolders whose names parse as dates older than the retention period. Emit works out the day's
 * folder for every event, so a process running past midnight starts writing to a new folder. One
 * lock object serializes writes, and errors from writing or sweeping are printed to the console
 * rather than thrown.
 */
using System;
using System.IO;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace VisionExchangeApp.Models.Loggers
{
    public class ExtendedFileSink : ILogEventSink
    {
        private string _logFolder;
        private int _logRetentionPeriod;
        private object _lockObject = new object();

        public ExtendedFileSink(string logFolder, int logRetentionPeriod)
        {
            _logFolder = logFolder;
            Directory.CreateDirectory(_logFolder);
            _logRetentionPeriod = logRetentionPeriod;

            // The sweep runs only here, so folders that age past the retention period while the
            // sink is alive stay until a new sink is constructed.
            SweepOutOfRetentionPeriodLogFolder();
        }

        public void Emit(LogEvent logEvent)
        {
            try
            {
                // Concurrent events take turns, so no open finds the file still held by another.
                lock (_lockObject)
                {
                    // The yyyy-MM-dd name is what the sweep later parses back into a date; the
                    // trailing slash lets the file name be appended directly.
                    var path = $"{_logFolder}/{DateTime.Now.ToString("yyyy-MM-dd")}/";

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // FileMode.Append creates Log.txt when it is missing and otherwise positions
                    // at its end, so earlier events of the day are kept.
                    using (FileStream fileStream = File.Open($"{path}Log.txt", FileMode.Append))
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        var outputTemplate =
                            "{Timestamp:o} [{Level:u4}] {Message}{NewLine}{Exception}";
                        var formatter = new MessageTemplateTextFormatter(outputTemplate);
                        formatter.Format(logEvent, streamWriter);
                    }
                }
            }
            catch (Exception e)
            {
                // Swallowing the error keeps a failed log write from surfacing in the code that
                // called the logger.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// ログを保持しておく期間外のディレクトリを削除する
        /// </summary>
        private void SweepOutOfRetentionPeriodLogFolder()
        {
            if(!Directory.Exists(_logFolder))
            {
                return;
            }

            var dt = DateTime.Now;
            foreach (var folderPath in Directory.GetDirectories(_logFolder))
            {
                //掃除しようとしているディレクトリがログを保持しておく期間外であれば削除

                try
                {
                    DateTime logDt;
                    // Folders whose names do not parse as a date are left alone.
                    var isParsed = DateTime.TryParse(new DirectoryInfo(folderPath).Name,out logDt);
                    
                    //ログディレクトリ名が日付の形式であり日付を抜き出せていた場合
                    if (isParsed)
                    {
                        //今日・当該日付含む保持期間を超えていたら削除する
                        if ((dt - logDt).TotalDays > _logRetentionPeriod)
                        {
                            // The age counts from midnight of the folder's date to now, so with 90
                            // days a folder dated 90 days back, checked at 10:00, is about 90.4
                            // days old and is deleted.
                            Directory.Delete(folderPath, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catching inside the loop lets one folder that cannot be deleted leave the
                    // rest of the sweep running.
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
