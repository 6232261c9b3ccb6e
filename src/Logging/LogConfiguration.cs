/*
 * Builds the Serilog logger, installs it as the global Log.Logger and returns it. Entries at Debug
 * level and above go to a per-user file under the machine-wide application data folder. The file
 * rolls only by size, and a process-exit handler flushes pending entries.
 */
using System;
using System.IO;

using Serilog;
using Serilog.Events;

namespace Draberia.Logging
{
    public class LogConfiguration
    {
        public static ILogger CreateLogger()
        {
            // The current user name is part of the file name, so each Windows user gets a separate
            // log in the shared folder.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                               "Draberia", "Privacy",
                                               "Logs",
                                               $"JalvaVexTray_{System.Environment.UserName}.log");

            // An infinite rolling interval means no rolling by time; a new file starts after
            // 1,024,000 bytes, and at most 10 files are kept.
            var logConfig = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .WriteTo.File(file,
                    restrictedToMinimumLevel: LogEventLevel.Debug,
                    rollingInterval: RollingInterval.Infinite,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 10,
                    fileSizeLimitBytes: 1024000);

            // Each call adds another exit handler, so calling this once avoids repeated flushes.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Serilog.Log.CloseAndFlush();

            Log.Logger = logConfig.CreateLogger();

            return Log.Logger;
        }
    }
}
