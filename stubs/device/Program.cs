// Stand-in for the meeting-room device: REST API, controller page, snapshots, test hooks and start-up.
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Device;

var builder = WebApplication.CreateBuilder(args);
// Settings: command line (--Passcode=...) over DEVICE_* environment variables over the defaults.
builder.Configuration.AddEnvironmentVariables("DEVICE_").AddCommandLine(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var cfg = builder.Configuration;
string Setting(string key, string fallback) => string.IsNullOrEmpty(cfg[key]) ? fallback : cfg[key];
var passcode = Setting("Passcode", "1234");
var userToken = Setting("UserToken", "room-user-token");
var deviceName = Setting("DeviceName", "Room-1");
var softwareVersion = Setting("SoftwareVersion", "1.4.0");
var protocolVersion = Setting("MirroringProtocolVersion", "1.0");
// Names of the app's UserPermission values, sent as their numbers.
var permissionNames = new[] { "Mirroring", "Control", "Download", "Viewer" };
var permissions = Setting("Permissions", "Mirroring,Control,Download").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
    .Select(p => Array.IndexOf(permissionNames, p) is var i && i >= 0 ? i : throw new ArgumentException($"unknown permission '{p}'")).ToArray();
var dataFolder = Setting("Data", Path.Combine(SourceFolder(), "data"));
var urls = Setting("urls", "https://127.0.0.1:19443;https://127.0.0.1:443;http://127.0.0.1:80");

var certificate = LoadOrCreateCertificate(dataFolder);
builder.WebHost.UseUrls(urls.Split(';', StringSplitOptions.RemoveEmptyEntries));
builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));

var app = builder.Build();
var room = new Room();
var signalR = new SignalR(room);
var failingSnapshots = new HashSet<string>(Setting("FailSnapshot", "").Split(',', StringSplitOptions.RemoveEmptyEntries));
var colours = new[] { (200, 60, 60), (60, 160, 60), (60, 90, 200) };
var snapshots = colours.Select((c, i) => (Id: $"{i + 1}", Name: $"Snapshot{i + 1}",
    Image: Jpeg.Solid(640, 360, c.Item1, c.Item2, c.Item3), Thumbnail: Jpeg.Solid(160, 90, c.Item1, c.Item2, c.Item3))).ToList();

app.Use(async (ctx, next) =>
{
    try
    {
        await next();
    }
    finally
    {
        Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path} {ctx.Response.StatusCode}");
    }
});
app.UseWebSockets();

bool Authorized(HttpContext ctx) => room.IsValid(Room.Token(ctx));

app.MapPost("/api/v1/rest/users", async (HttpContext ctx) =>
{
    var user = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
    var type = user["Type"]?.ToString();
    var predefined = type == "1" || string.Equals(type, "Predefined", StringComparison.OrdinalIgnoreCase);
    var credential = user["Credential"]?.ToString();
    user.Remove("Credential");
    user["AccessToken"] = null;
    user["UserPermissions"] = new JsonArray();
    if (credential != (predefined ? userToken : passcode)) return room.Json(user, 401);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    room.Tokens[token] = user["Name"]?.ToString() ?? "";
    user["AccessToken"] = token;
    user["UserPermissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray());
    user["SessionVersion"] = "1";
    Console.WriteLine($"signed in '{room.Tokens[token]}' by {(predefined ? "user token" : "passcode")}");
    return room.Json(user);
});
app.MapDelete("/api/v1/rest/users", (HttpContext ctx) =>
    room.Tokens.TryRemove(Room.Token(ctx) ?? "", out _) ? Results.Ok() : Results.Unauthorized());
app.MapGet("/api/v1/rest/system", (HttpContext ctx) => !Authorized(ctx) ? Results.Unauthorized() : room.Json(new
{
    room.State,
    DeviceName = deviceName,
    SystemType = 0, // Appliance
    SoftwareVersion = softwareVersion,
    RemoteConferenceMode = 0,
    MeetingPageSetting = new
    {
        MeetingControlBarSetting = new { EnableCallVideo = true, EnableAddWhiteboard = true, EnableShowParticipants = true, EnableShowNotification = true, EnableShutdown = true }
    }
}));
var meetingList = "full"; // test hook: "empty" lists no meeting
app.MapGet("/api/v1/rest/meetings", (HttpContext ctx) => !Authorized(ctx) ? Results.Unauthorized()
    : room.Json(new[] { new { Id = "0", ContentList = room.Contents, PanelList = room.Panels } }.Where(_ => meetingList == "full")));
app.MapPut("/api/v1/rest/meetings/{meetingId}/panels/{panelId}", async (HttpContext ctx, string meetingId, string panelId) =>
{
    if (!Authorized(ctx)) return Results.Unauthorized();
    var body = await JsonSerializer.DeserializeAsync<Device.Panel>(ctx.Request.Body, Room.Read);
    lock (room)
    {
        var panel = room.Panels.FirstOrDefault(p => p.Id == panelId);
        var content = body?.Content == null ? null
            : room.Contents.FirstOrDefault(c => c.ServiceId == body.Content.ServiceId && c.SessionId == body.Content.SessionId);
        if (meetingId != "0" || panel == null || (body?.Content != null && content == null)) return Results.NotFound();
        panel.Content = content;
        panel.IsFullScreen = body.IsFullScreen;
        Console.WriteLine($"panel {panel.Id} (screen {panel.ScreenId}) shows '{content?.Name}' fullscreen={panel.IsFullScreen}");
        return room.Json(panel);
    }
});
app.MapGet("/api/v1/rest/services/mirroring/status", (HttpContext ctx) =>
    !Authorized(ctx) ? Results.Unauthorized() : room.Json(new { ProtocolVersion = protocolVersion }));
app.Map("/api/v1/signalr/{**rest}", signalR.Handle);
app.Map("/api/v1/mirroring", (HttpContext ctx) => Mirroring.Handle(ctx, room, cfg));

app.MapGet("/controller/controllerwebapp", (HttpContext ctx) =>
{
    if (!room.IsValid(ctx.Request.Query["token"])) return Results.Unauthorized();
    var state = room.State == Room.Meeting ? "Meeting" : "Neutral";
    return Results.Content($"""
        <!DOCTYPE html>
        <html><head><meta charset="utf-8"><title>{WebUtility.HtmlEncode(deviceName)} controller</title></head>
        <body><h1>{WebUtility.HtmlEncode(deviceName)}</h1><p id="state">{state}</p>
        <script>window.VEApp = window.VEApp || new Object();</script></body></html>
        """, "text/html");
});

const string SnapshotApi = "/snapshot/snapshotwebapi/api/v1/rest/snapshots";
var snapshotList = "full"; // test hook: "empty" lists none, "silent" drops the request unanswered
app.MapGet(SnapshotApi, (HttpContext ctx) =>
{
    if (snapshotList == "silent") ctx.Abort();
    return room.Json(snapshots.Where(_ => snapshotList == "full").Select(s => new
    {
        s.Id,
        s.Name,
        ThumbnailUri = $"{ctx.Request.Scheme}://{ctx.Request.Host}{SnapshotApi}/{s.Id}/thumbnail"
    }));
});
app.MapGet(SnapshotApi + "/{id}/{kind}", (string id, string kind) =>
{
    var s = snapshots.FirstOrDefault(x => x.Id == id);
    if (s.Id == null || (kind != "image" && kind != "thumbnail")) return Results.NotFound();
    lock (failingSnapshots)
        if (kind == "image" && failingSnapshots.Contains(id)) return Results.StatusCode(500);
    return Results.Bytes(kind == "image" ? s.Image : s.Thumbnail, "image/jpeg");
});

// Test hooks (no token): end or start the meeting, read the state, make a snapshot's image fail,
// empty or silence the snapshot list, empty the meeting list.
app.MapPost("/device/end-meeting", () => { room.SetState(Room.Neutral); return Results.Ok(); });
app.MapPost("/device/start-meeting", () => { room.SetState(Room.Meeting); return Results.Ok(); });
app.MapGet("/device/state", () => room.Json(room.Snapshot(signalR.Count)));
app.MapPost("/device/fail-snapshot/{id}", (string id) => { lock (failingSnapshots) failingSnapshots.Add(id); return Results.Ok(); });
app.MapDelete("/device/fail-snapshot/{id}", (string id) => { lock (failingSnapshots) failingSnapshots.Remove(id); return Results.Ok(); });
app.MapPost("/device/snapshot-list/{mode}", (string mode) => { snapshotList = mode; return Results.Ok(); });
app.MapPost("/device/meeting-list/{mode}", (string mode) => { meetingList = mode; return Results.Ok(); });

if (cfg.GetValue("Mdns", true)) Mdns.Start(deviceName, 19443);
_ = room.LogRtp();
_ = Task.Run(() =>
{
    // Console commands: "end" ends the meeting, "start" starts it again.
    for (string line; (line = Console.ReadLine()) != null;)
    {
        if (line.Trim() == "end") room.SetState(Room.Neutral);
        else if (line.Trim() == "start") room.SetState(Room.Meeting);
    }
});
app.Start();
Console.WriteLine($"device '{deviceName}' listening on {urls}");
app.WaitForShutdown();

static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

/// <summary>A self-signed certificate for 127.0.0.1 and localhost, made once and kept as PFX and PEM.</summary>
static X509Certificate2 LoadOrCreateCertificate(string folder)
{
    Directory.CreateDirectory(folder);
    var pfx = Path.Combine(folder, "device.pfx");
    var crt = Path.Combine(folder, "device.crt");
    if (!File.Exists(pfx) || !File.Exists(crt))
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, false));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfx, created.Export(X509ContentType.Pfx));
        File.WriteAllText(crt, created.ExportCertificatePem());
    }
    Console.WriteLine($"certificate: {Path.GetFullPath(crt)}");
    return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
}
