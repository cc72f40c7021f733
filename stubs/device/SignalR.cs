// Stand-in for the meeting-room device: the classic ASP.NET SignalR 2.x endpoint (server-sent events only) of its events hub.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Channels;

namespace Device;

/// <summary>
/// Speaks the SignalR 2.x HTTP protocol at /api/v1/signalr (and below it, since the .NET client
/// adds "/signalr" to a hub URL): negotiate, connect/reconnect (server-sent events), start, ping
/// and abort. The only message pushed is the hub's NotifySystemStateChange.
/// </summary>
public class SignalR
{
    const string Hub = "VisionPresenterEventsHub";

    class Connection
    {
        public readonly Channel<string> Messages = Channel.CreateUnbounded<string>();
        public readonly CancellationTokenSource Aborted = new();
    }

    readonly ConcurrentDictionary<string, Connection> _connections = new();
    readonly Room _room;
    long _messageId;

    public SignalR(Room room)
    {
        _room = room;
        room.StateChanged += state => Broadcast("NotifySystemStateChange", state);
    }

    public int Count => _connections.Count;

    void Broadcast(string method, params object[] args)
    {
        var invocation = JsonSerializer.Serialize(new { H = Hub, M = method, A = args });
        foreach (var c in _connections.Values) c.Messages.Writer.TryWrite(invocation);
    }

    public async Task Handle(HttpContext ctx)
    {
        var action = ctx.Request.Path.Value.TrimEnd('/').Split('/').Last().ToLowerInvariant();
        var q = ctx.Request.Query;
        var id = q["connectionToken"].ToString();
        if (action != "ping" && !_room.IsValid(Room.Token(ctx)))
        {
            ctx.Response.StatusCode = 401;
            return;
        }
        switch (action)
        {
            case "negotiate":
                var newId = Guid.NewGuid().ToString();
                var path = ctx.Request.Path.Value;
                await ctx.Response.WriteAsJsonAsync(new
                {
                    Url = path.Substring(0, path.LastIndexOf('/')),
                    ConnectionToken = newId,
                    ConnectionId = newId,
                    KeepAliveTimeout = 20.0,
                    DisconnectTimeout = 30.0,
                    ConnectionTimeout = 110.0,
                    TryWebSockets = false,
                    ProtocolVersion = q["clientProtocol"].FirstOrDefault() ?? "1.4",
                    TransportConnectTimeout = 5.0,
                    LongPollDelay = 0.0
                }, Room.Write);
                break;
            case "connect":
            case "reconnect":
                // Only the serverSentEvents transport is served here; a SignalR 2.x server also
                // accepts webSockets, longPolling and foreverFrame, which get 400 in this stub.
                if (q["transport"] != "serverSentEvents" || string.IsNullOrEmpty(id))
                {
                    ctx.Response.StatusCode = 400;
                    return;
                }
                await Stream(ctx, id, action == "connect");
                break;
            case "start":
                await ctx.Response.WriteAsJsonAsync(new { Response = "started" }, Room.Write);
                break;
            case "ping":
                await ctx.Response.WriteAsJsonAsync(new { Response = "pong" }, Room.Write);
                break;
            case "abort":
                if (_connections.TryRemove(id, out var c)) c.Aborted.Cancel();
                break;
            default:
                ctx.Response.StatusCode = 404;
                break;
        }
    }

    /// <summary>The event stream: "initialized", the init message, then hub messages and keep-alives.</summary>
    async Task Stream(HttpContext ctx, string id, bool initialize)
    {
        var c = new Connection();
        // A reconnect starts a fresh connection with an empty queue and ignores the client's
        // messageId, so messages sent while the client was away are not replayed, unlike a SignalR
        // 2.x server, which resends them after the client's cursor.
        if (_connections.TryGetValue(id, out var old)) old.Aborted.Cancel();
        _connections[id] = c;
        using var done = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, c.Aborted.Token);
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        async Task Send(string data)
        {
            await ctx.Response.WriteAsync($"data: {data}\n\n", done.Token);
            await ctx.Response.Body.FlushAsync(done.Token);
        }
        try
        {
            await Send("initialized");
            if (initialize) await Send($"{{\"C\":\"{Interlocked.Increment(ref _messageId)}\",\"S\":1,\"M\":[]}}");
            while (true)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(done.Token);
                wait.CancelAfter(TimeSpan.FromSeconds(5));
                try
                {
                    var m = await c.Messages.Reader.ReadAsync(wait.Token);
                    await Send($"{{\"C\":\"{Interlocked.Increment(ref _messageId)}\",\"M\":[{m}]}}");
                }
                catch (OperationCanceledException) when (!done.IsCancellationRequested)
                {
                    await Send("{}");
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (IOException) { }
        finally
        {
            _connections.TryRemove(new KeyValuePair<string, Connection>(id, c));
        }
    }
}
