/*
 * Lets Serilog's WriteTo attach ExtendedFileSink, with a 90-day retention period unless another
 * value is given.
 */
using Serilog;
using Serilog.Configuration;

namespace VisionExchangeApp.Models.Loggers
{
    public static class ExtendedFileSinkExtentions
    {
        public static LoggerConfiguration ExtendedFileSink(this LoggerSinkConfiguration loggerConfiguration, string logFolder = "" , int logRetentionPeriod = 90) =>
            loggerConfiguration.Sink(new ExtendedFileSink(logFolder, logRetentionPeriod));
    }
}
