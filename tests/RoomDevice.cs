using System.Diagnostics;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// The room device stand-in (stubs/device) as its own process on 127.0.0.1, as the README
    /// starts it; its certificate is trusted by .ci/run or the README's start step.
    /// </summary>
    public sealed class RoomDevice : IDisposable
    {
        public const string Passcode = "1234", UserToken = "room-user-token", Name = "Room-1";
        static readonly HttpClient Http = new HttpClient();
        readonly Process _process;
        readonly List<string> _lines = new List<string>();

        public RoomDevice() : this(new string[0])
        {
        }

        /// <summary>A device with settings of its own, such as its own port.</summary>
        internal RoomDevice(params string[] settings)
        {
            var output = AppContext.BaseDirectory;
            var root = output;
            while (!File.Exists(Path.Combine(root, "VisionExchangeApp.sln"))) root = Path.GetDirectoryName(root);
            var config = Path.GetFileName(Path.GetDirectoryName(output.TrimEnd(Path.DirectorySeparatorChar)));
            var start = new ProcessStartInfo("dotnet", $"{root}/stubs/device/bin/{config}/net10.0/Device.dll {string.Join(" ", settings)}")
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            Phone.Until(() => Lines.Any(l => l.Contains("listening")) || _process.HasExited, 60, "the device stand-in");
            Assert.False(_process.HasExited, "the device stand-in did not start (are its ports free?)");
        }

        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

        /// <summary>Calls one of the stand-in's test hooks, such as end-meeting.</summary>
        public void Hook(string path) => Http.PostAsync("http://127.0.0.1/device/" + path, null).Result.EnsureSuccessStatusCode();

        public JsonNode State => JsonNode.Parse(Http.GetStringAsync("http://127.0.0.1/device/state").Result);

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
