// Stand-in for the meeting-room device: its mirroring WebSocket (JSON RPC offer/update/close).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Device;

/// <summary>
/// One WebSocket per phone. Messages carry id, method, method_type ("request", "response" or
/// "notify") and params; a response echoes id and method and holds result and error: error null on
/// success, as the app's RpcClient writes its own responses, and result null on failure.
/// </summary>
public static class Mirroring
{
    public static async Task Handle(HttpContext ctx, Room room, IConfiguration cfg)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        if (!room.IsValid(Room.Token(ctx)))
        {
            ctx.Response.StatusCode = 401;
            return;
        }
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        Console.WriteLine($"mirroring socket on port {ctx.Connection.LocalPort}");
        MirrorSession session = null;
        var buffer = new byte[65536];
        var message = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buffer, ctx.RequestAborted);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                JsonObject json = null;
                try
                {
                    json = JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray())) as JsonObject;
                }
                catch (System.Text.Json.JsonException)
                {
                    Console.WriteLine("mirroring: message is not JSON");
                }
                message.SetLength(0);
                var type = (string)json?["method_type"];
                var method = (string)json?["method"];
                if (type != "request" && type != "notify") continue;
                var p = json["params"] as JsonObject ?? new JsonObject();
                JsonObject result = new(), error = null;
                switch (method)
                {
                    case "offer":
                        var token = (string)p["AccessToken"];
                        if (!string.IsNullOrEmpty(token) && !room.IsValid(token))
                        {
                            error = Error(401, "invalid access token");
                            break;
                        }
                        if (session != null) room.EndSession(session);
                        session = room.StartSession((string)p["Name"] ?? "");
                        session.Width = (int?)p["VideoWidth"] ?? 0;
                        session.Height = (int?)p["VideoHeight"] ?? 0;
                        result = new JsonObject
                        {
                            ["ServiceId"] = Room.MirroringServiceId,
                            ["SessionId"] = session.SessionId,
                            ["Name"] = session.Name,
                            ["VideoRtcpPort"] = MirrorSession.Port(session.VideoRtcp),
                            ["VideoRtpPort"] = MirrorSession.Port(session.VideoRtp),
                            ["VideoRtpSsrc"] = session.Ssrc,
                            ["AudioRtcpPort"] = MirrorSession.Port(session.AudioRtcp),
                            ["AudioRtpPort"] = MirrorSession.Port(session.AudioRtp),
                            ["AudioRtpSsrc"] = session.Ssrc + 1,
                            ["AudioVideoMode"] = p["AudioVideoMode"]?.DeepClone() ?? 0,
                            ["QosMode"] = p["QosMode"]?.DeepClone() ?? 0,
                            ["FrameRate"] = cfg.GetValue("FrameRate", 30),
                            ["BitRate"] = cfg.GetValue("BitRate", 4000000)
                        };
                        break;
                    case "update":
                        if (session == null)
                        {
                            error = Error(404, "no session");
                            break;
                        }
                        session.Width = (int?)p["VideoWidth"] ?? 0;
                        session.Height = (int?)p["VideoHeight"] ?? 0;
                        lock (room) room.LastUpdate = new { session.SessionId, VideoWidth = session.Width, VideoHeight = session.Height };
                        break;
                    case "close":
                        if (session != null) room.EndSession(session);
                        session = null;
                        break;
                    default:
                        error = Error(404, $"unknown method {method}");
                        break;
                }
                Console.WriteLine($"mirroring {type} {method} {p.ToJsonString()} -> {(error == null ? "ok" : error.ToJsonString())}");
                if (type != "request") continue;
                var response = new JsonObject
                {
                    ["id"] = json["id"]?.DeepClone(),
                    ["method"] = method,
                    ["method_type"] = "response",
                    ["result"] = error == null ? result : null,
                    ["error"] = error
                };
                await ws.SendAsync(Encoding.UTF8.GetBytes(response.ToJsonString()), WebSocketMessageType.Text, true, ctx.RequestAborted);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
        finally
        {
            if (session != null) room.EndSession(session);
        }
    }

    static JsonObject Error(int code, string message) => new() { ["code"] = code, ["message"] = message };
}
