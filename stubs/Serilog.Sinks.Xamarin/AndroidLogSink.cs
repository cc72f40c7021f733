// Stand-in for Serilog.Sinks.Xamarin: WriteTo.AndroidLog() writes each event through Android.Util.Log.
using System;
using System.IO;
using Android.Util;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            string outputTemplate = "[{Level}] {Message:l}{NewLine:l}{Exception:l}") =>
            sinkConfiguration.Sink(new AndroidLogSink(new MessageTemplateTextFormatter(outputTemplate)), restrictedToMinimumLevel);

        private sealed class AndroidLogSink : ILogEventSink
        {
            private readonly MessageTemplateTextFormatter _formatter;

            public AndroidLogSink(MessageTemplateTextFormatter formatter) { _formatter = formatter; }

            public void Emit(LogEvent logEvent)
            {
                var text = new StringWriter();
                _formatter.Format(logEvent, text);
                var priority = logEvent.Level switch
                {
                    LogEventLevel.Verbose => LogPriority.Verbose,
                    LogEventLevel.Debug => LogPriority.Debug,
                    LogEventLevel.Information => LogPriority.Info,
                    LogEventLevel.Warning => LogPriority.Warn,
                    LogEventLevel.Error => LogPriority.Error,
                    _ => LogPriority.Assert,
                };
                Android.Util.Log.WriteLine(priority, Android.App.Application.Context.PackageName, text.ToString().TrimEnd());
            }
        }
    }
}
