// Stand-in for the meeting-room device: its in-memory state (sign-ins, meeting, panels, mirroring sessions).
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Device;

/// <summary>A content of the meeting, as the app's Content class reads it.</summary>
public class Content
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string ServiceId { get; set; }
    public string SessionId { get; set; }
    public string BoardId { get; set; }
    public string Name { get; set; }
    public string ThumbnailDataType { get; set; }
    public string ThumbnailData { get; set; }
}

/// <summary>A screen panel, as the app's Panel class reads it.</summary>
public class Panel
{
    public string Id { get; set; }
    public Content Content { get; set; }
    public bool IsFullScreen { get; set; }
    public int ScreenId { get; set; }
    public bool IsGroupStreamingPresentation { get; set; }
    public bool IsV2oIPPresentation { get; set; }
}

/// <summary>One mirroring session: its UDP receivers and their counters.</summary>
public class MirrorSession
{
    public string SessionId { get; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; }
    public int Ssrc { get; } = Random.Shared.Next(1, int.MaxValue);
    public int Width { get; set; }
    public int Height { get; set; }
    public long Packets, Bytes, Frames, AudioPackets, RtcpPackets;
    public readonly UdpClient VideoRtp = Udp(), VideoRtcp = Udp(), AudioRtp = Udp(), AudioRtcp = Udp();

    static UdpClient Udp() => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public static int Port(UdpClient c) => ((IPEndPoint)c.Client.LocalEndPoint).Port;

    /// <summary>Counts what arrives on the four ports until the session is disposed (video: the session's SSRC only).</summary>
    public void Start()
    {
        Receive(VideoRtp, b =>
        {
            if (b.Length < 12 || b[0] >> 6 != 2 || BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(8)) != Ssrc) return;
            Interlocked.Increment(ref Packets);
            Interlocked.Add(ref Bytes, b.Length);
            if ((b[1] & 0x80) != 0) Interlocked.Increment(ref Frames);
        });
        Receive(AudioRtp, _ => Interlocked.Increment(ref AudioPackets));
        Receive(VideoRtcp, _ => Interlocked.Increment(ref RtcpPackets));
        Receive(AudioRtcp, _ => Interlocked.Increment(ref RtcpPackets));
    }

    static void Receive(UdpClient c, Action<byte[]> count) => Task.Run(async () =>
    {
        try
        {
            while (true) count((await c.ReceiveAsync()).Buffer);
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    });

    public void Dispose()
    {
        VideoRtp.Dispose(); VideoRtcp.Dispose(); AudioRtp.Dispose(); AudioRtcp.Dispose();
    }
}

/// <summary>The device's state. Every member that reads or changes the meeting locks this object.</summary>
public class Room
{
    public const int Neutral = 1, Meeting = 2; // SystemState values
    public const string MirroringServiceId = "mirroring";
    public static readonly JsonSerializerOptions Write = new(), Read = new() { PropertyNameCaseInsensitive = true };

    public readonly ConcurrentDictionary<string, string> Tokens = new();
    public readonly ConcurrentDictionary<string, MirrorSession> Sessions = new();
    public readonly List<Content> Contents = new()
    {
        new Content { Id = "whiteboard-1", Type = "Whiteboard", ServiceId = "whiteboard", SessionId = "1", BoardId = "1", Name = "Whiteboard 1" }
    };
    public readonly List<Panel> Panels = new() { new Panel { Id = "0", ScreenId = 0 }, new Panel { Id = "1", ScreenId = 1 } };
    public int State { get; private set; } = Meeting;
    public object LastUpdate { get; set; }
    public event Action<int> StateChanged;

    public static string Token(HttpContext ctx)
    {
        var h = ctx.Request.Headers.Authorization.ToString().Trim();
        return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
    }

    public bool IsValid(string token) => !string.IsNullOrEmpty(token) && Tokens.ContainsKey(token);

    public void SetState(int state)
    {
        lock (this) State = state;
        Console.WriteLine($"system state -> {(state == Meeting ? "Meeting" : "Neutral")}");
        StateChanged?.Invoke(state);
    }

    /// <summary>Serializes under the lock, so the answer is one consistent picture.</summary>
    public IResult Json(object value, int status = 200)
    {
        lock (this) return Results.Text(JsonSerializer.Serialize(value, Write), "application/json", statusCode: status);
    }

    public MirrorSession StartSession(string name)
    {
        var s = new MirrorSession { Name = name };
        Sessions[s.SessionId] = s;
        lock (this) Contents.Add(new Content { Id = s.SessionId, Type = "Mirroring", ServiceId = MirroringServiceId, SessionId = s.SessionId, Name = name });
        s.Start();
        Console.WriteLine($"mirroring session {s.SessionId} started for '{name}' (video rtp {MirrorSession.Port(s.VideoRtp)})");
        return s;
    }

    public void EndSession(MirrorSession s)
    {
        if (!Sessions.TryRemove(s.SessionId, out _)) return;
        s.Dispose();
        lock (this)
        {
            Contents.RemoveAll(c => c.SessionId == s.SessionId);
            foreach (var p in Panels.Where(p => p.Content?.SessionId == s.SessionId)) p.Content = null;
        }
        Console.WriteLine($"mirroring session {s.SessionId} ended: packets={s.Packets} bytes={s.Bytes} frames={s.Frames}");
    }

    /// <summary>Logs each session's counters once a second while they move.</summary>
    public async Task LogRtp()
    {
        var last = new Dictionary<string, long>();
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        while (await timer.WaitForNextTickAsync())
        {
            foreach (var s in Sessions.Values)
            {
                var n = Interlocked.Read(ref s.Packets) + Interlocked.Read(ref s.AudioPackets);
                if (last.TryGetValue(s.SessionId, out var old) && old == n) continue;
                last[s.SessionId] = n;
                Console.WriteLine($"rtp session {s.SessionId}: packets={s.Packets} bytes={s.Bytes} frames={s.Frames}");
            }
        }
    }

    public object Snapshot(int signalRConnections) => new
    {
        State = State == Meeting ? "Meeting" : "Neutral",
        SignedIn = Tokens.Count,
        SignalRConnections = signalRConnections,
        Sessions = Sessions.Values.Select(s => new
        {
            s.SessionId, s.Name, s.Width, s.Height, VideoRtpPort = MirrorSession.Port(s.VideoRtp),
            s.Packets, s.Bytes, s.Frames, s.AudioPackets, s.RtcpPackets
        }).ToList(),
        Panels,
        Contents,
        LastUpdate
    };
}
