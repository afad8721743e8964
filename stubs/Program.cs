// Stand-in for: every outside server of TelviDex, on one loopback port (see README.md).
// Usage: dotnet StubServer.dll [http://127.0.0.1:5199] [path/to/data.json]
// Prints "StubServer listening on <url>" when ready; exits on SIGTERM/SIGINT, or when its
// standard input reaches end of file (if stdin is a pipe or file other than /dev/null).
using StubServer;

string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5199";
string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
if (!File.Exists(dataPath)) { Console.Error.WriteLine("data file not found: " + dataPath); return 2; }

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.Logging.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace).SetMinimumLevel(LogLevel.Warning);
builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
builder.WebHost.UseUrls(url);

var app = builder.Build();
var broker = new Broker(dataPath);
var stopping = app.Lifetime.ApplicationStopping;

app.UseWebSockets();
KiwoomRest.Map(app, broker);
app.Map("/api/dostk/websocket", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    await KiwoomSocket.Run(ctx, broker, stopping);
});
OutsideServices.Map(app, broker, stopping);
Control.Map(app, broker);

await app.StartAsync();
Console.WriteLine("StubServer listening on " + string.Join(" ", app.Urls) + " (data " + dataPath + ")");

if (Console.IsInputRedirected && !StdinIsDevNull())
    new Thread(() =>
    {
        try { var buf = new byte[256]; using var stdin = Console.OpenStandardInput(); while (stdin.Read(buf, 0, buf.Length) > 0) { } }
        catch { }
        app.Lifetime.StopApplication();
    }) { IsBackground = true }.Start();

await app.WaitForShutdownAsync();
return 0;

static bool StdinIsDevNull()
{
    try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; } catch { return false; }
}
