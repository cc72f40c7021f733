/*
 * Checks shared building blocks directly, without the phone: the configuration service, the dated
 * log file sink, the REST client and the RTP transmitter base. Each test builds the real class
 * over something local, such as a temp file, a temp folder, a loopback HttpListener or a
 * transmitter subclass with empty native calls. It then asserts on what the class leaves behind.
 */
using System.Net;
using System.Text;
using Serilog;
using VisionExchangeApp.Infrastractures.Rtp;
using VisionExchangeApp.Infrastructures.FileSystem;
using VisionExchangeApp.Models.Loggers;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;
using Xunit;
using File = System.IO.File;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Rules of the shared code that every job rests on, run without the host.
    /// </summary>
    public class SharedRulesTests
    {
        /// <summary>
        /// Acts as both the file system and the config file, so the service reads and writes one
        /// temp file whose Path the test can open directly.
        /// </summary>
        class ConfigFile : IFileSystem, IFile
        {
            public string Path = System.IO.Path.GetTempFileName();
            public IFile GetConfigFile() => this;
            public IFolder GetDownloadFolder() => null;
            public void Save(string text) => File.WriteAllText(Path, text);
            public void Save(Stream stream) { using (var f = File.Create(Path)) stream.CopyTo(f); }
            public string Load() => File.ReadAllText(Path);
        }

        /// <summary>
        /// A logger with no sinks, so the services' own messages go nowhere.
        /// </summary>
        static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        [Fact]
        public void ConfigurationIsEncryptedKeptAndNotified()
        {
            var file = new ConfigFile();
            var config = new ConfigurationService(file, Logger);
            var seen = new List<bool>();
            config.Subscribe<bool>("EnableDomainLogin", seen.Add);
            config.Set("EnableDomainLogin", true);
            config.Set("LicenseVersion", 3);
            config.Set("UserToken", "token-123");

            // The single true shows that subscribing pushed no earlier value, and that setting
            // LicenseVersion and UserToken did not notify this key.
            Assert.Equal(new[] { true }, seen);
            // The token must not appear in the file as plain text.
            Assert.DoesNotContain("token-123", File.ReadAllText(file.Path));
            // A second service over the same file must read back all three values with their
            // types.
            var reread = new ConfigurationService(file, Logger);
            Assert.True(reread.Get<bool>("EnableDomainLogin"));
            Assert.Equal(3, reread.Get<int>("LicenseVersion"));
            Assert.Equal("token-123", reread.Get<string>("UserToken"));

            File.WriteAllText(file.Path, "not an encrypted file");
            // A file the service cannot read back is not fatal: the new service starts empty, so
            // LicenseVersion reads as the default 0.
            Assert.Equal(0, new ConfigurationService(file, Logger).Get<int>("LicenseVersion"));
        }

        [Fact]
        public void LogSinkWritesTodayAndSweepsOnlyOldDatedFolders()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // Folders 91 and 89 days old fall on either side of the 90-day limit given to the sink
            // below. The "crash" folder shows that only dated names are swept.
            var old = Path.Combine(dir, DateTime.Now.AddDays(-91).ToString("yyyy-MM-dd"));
            var kept = Path.Combine(dir, DateTime.Now.AddDays(-89).ToString("yyyy-MM-dd"));
            var other = Path.Combine(dir, "crash");
            foreach (var d in new[] { old, kept, other }) Directory.CreateDirectory(d);

            var log = new LoggerConfiguration().WriteTo.ExtendedFileSink(dir, "Log", 90, null).CreateLogger();
            // Writing one event is enough for the sink to have created today's file and swept the
            // old folder, as the asserts right after it expect.
            log.Information("hello {Name}", "sink");

            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(kept));
            Assert.True(Directory.Exists(other));
            var today = File.ReadAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd"), "Log.txt"));
            // The property value is written quoted, after an [INFO] level tag.
            Assert.Contains("[INFO] hello \"sink\"", today);
        }

        [Fact]
        public async Task HttpClientJoinsUrlSendsTokenTimesOutAndFailsAsTheRequest()
        {
            var listener = new HttpListener();
            // Next's upper bound is exclusive, so the port is between 20000 and 39999.
            var port = new Random().Next(20000, 40000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var seen = new List<string>();
            // Answers every request with the same small status body and records its method, path
            // and Authorization header. Any path ending in "slow" is held for 3000 ms, well past
            // the 500 ms timeout set below.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    seen.Add($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} {ctx.Request.Headers["Authorization"]}");
                    if (ctx.Request.Url.AbsolutePath.EndsWith("slow")) await Task.Delay(3000);
                    var body = Encoding.UTF8.GetBytes("{\"ProtocolVersion\":\"1.0\"}");
                    ctx.Response.OutputStream.Write(body);
                    ctx.Response.Close();
                }
            });
            var client = new VisionExchangeHttpClient(new HttpClientHandler());
            var baseUrl = $"http://127.0.0.1:{port}/api/v1/rest";

            // "status" is appended to the base URL and the token is sent as a Bearer header, as
            // the seen[0] check shows: "GET /api/v1/rest/status Bearer abc".
            var ok = await VisionExchangeRestRequest.Create(baseUrl, "status", MMethod.GET).SetAccessToken("abc")
                .BypassStatusCodeCheck(_ => true).Execute<MirroringServiceStatus>(client);
            // The slow reply is a good one: only the timeout makes this fail.
            await Assert.ThrowsAnyAsync<Exception>(() =>
                VisionExchangeRestRequest.Create(baseUrl, "slow", MMethod.GET).SetTimeout(500).Execute<MirroringServiceStatus>(client));

            // A refused connection fails with its own exception, from either call.
            await Assert.ThrowsAsync<HttpRequestException>(() =>
                VisionExchangeRestRequest.Create("http://127.0.0.1:1/api/v1/rest", "status", MMethod.GET).Execute<MirroringServiceStatus>(client));
            await Assert.ThrowsAsync<HttpRequestException>(() =>
                client.ExecuteGetStream(VisionExchangeStreamRequest.Create("http://127.0.0.1:1/snapshot", string.Empty)));

            // Checked after the failing calls: the first reply was parsed into
            // MirroringServiceStatus.
            Assert.Equal("1.0", ok.ProtocolVersion);
            Assert.Equal("GET /api/v1/rest/status Bearer abc", seen[0]);
            listener.Stop();
        }

        /// <summary>A transmitter whose native module only counts what is done to it.</summary>
        class CountingTransmitter : RtpTransmitterBase
        {
            /// <summary>
            /// Counts the OnDestroyRtpTransmitter calls made by the base class.
            /// </summary>
            public int Destroyed;
            public CountingTransmitter() { InitializeRtpTransmitterBase(); }
            protected override void OnInitializeRtpModule() { }
            protected override void OnShutdownRtpModule() { }
            /// <summary>
            /// Hands back a non-zero handle without loading any native module.
            /// </summary>
            protected override void OnCreateRtpTransmitter(ref IntPtr transmitter, ref RtpTransmitterCallbacks callbacks) => transmitter = new IntPtr(1);
            protected override void OnDestroyRtpTransmitter(IntPtr transmitter) => Destroyed++;
            protected override void OnStartRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting) { }
            protected override void OnStopRtpTransmitter(IntPtr transmitter) { }
            protected override void OnPushEncodedVideoData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp) { }
            protected override void OnPushEncodedVideoDataWithFormat(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp, EncodedVideoDataFormat format) { }
            protected override void OnPushEncodedAudioData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp) { }
            protected override void OnUpdateRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting) { }
        }

        [Fact]
        public void DisposingATransmitterDestroysItStartedOrNot()
        {
            var started = new CountingTransmitter();
            // A default setting; only whether Start ran matters here.
            started.Start(new RtpTransmitterSetting());
            var unstarted = new CountingTransmitter();

            started.Dispose();
            unstarted.Dispose();
            // Disposing the same transmitter a second time must not destroy it again.
            started.Dispose();

            // Each transmitter is destroyed exactly once: with a start, without one, and despite
            // the repeated Dispose.
            Assert.Equal(1, started.Destroyed);
            Assert.Equal(1, unstarted.Destroyed);
        }
    }
}
