// Part of the stand-in for the app's REST server: the web host. Binds 127.0.0.1:CYMENO_PORT (default 5080),
// answers /api/{type}/{command|id} and /wechat/{type}/{command} from Store, and serves the files folder
// (CYMENO_FILES, default stubs/Server/files) at /score, /image, /video and /apk.
// Tests may host it in-process (StartAsync) and are the only ones that can mark a WeChat order paid
// (MarkOrderPaid / MarkLatestOrderPaid): there is no HTTP route or setting for that.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace CymenoServer;

public sealed class StandInServer : IAsyncDisposable
{
    static readonly List<StandInServer> running = new();

    public WebApplication App { get; private set; }
    public Store Store { get; private set; }
    public int Port { get; private set; }
    public string FilesDir { get; private set; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";

    /// <summary>The port from CYMENO_PORT, else 5080.</summary>
    public static int DefaultPort =>
        int.TryParse(Environment.GetEnvironmentVariable("CYMENO_PORT"), out int p) && p > 0 ? p : 5080;

    /// <summary>stubs/Server (holds seed/).</summary>
    public static string ProjectDir()
    {
        string fromBuild = typeof(StandInServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "CymenoServerProjectDir")?.Value;
        if (fromBuild != null && Directory.Exists(Path.Combine(fromBuild, "seed"))) return fromBuild;
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "Server");
                if (File.Exists(Path.Combine(candidate, "Server.csproj"))) return candidate;
                if (File.Exists(Path.Combine(dir.FullName, "Server.csproj")) && Directory.Exists(Path.Combine(dir.FullName, "seed"))) return dir.FullName;
            }
        }
        throw new DirectoryNotFoundException("stubs/Server not found");
    }

    /// <summary>CYMENO_FILES (a relative value is taken from the repository root), else stubs/Server/files.</summary>
    public static string DefaultFilesDir()
    {
        string projectDir = ProjectDir();
        string env = Environment.GetEnvironmentVariable("CYMENO_FILES");
        if (string.IsNullOrWhiteSpace(env)) return Path.Combine(projectDir, "files");
        string repoRoot = Path.GetFullPath(Path.Combine(projectDir, "..", ".."));
        return Path.GetFullPath(Path.Combine(repoRoot, env));
    }

    /// <summary>Copies seed/files into the files folder where a file is missing and makes the folders the app uses.</summary>
    public static void SeedFiles(string seedFilesDir, string filesDir)
    {
        Directory.CreateDirectory(filesDir);
        foreach (var sub in new[] { "score", "image/headpic", "video", "apk" })
            Directory.CreateDirectory(Path.Combine(filesDir, sub));
        if (!Directory.Exists(seedFilesDir)) return;
        foreach (var file in Directory.GetFiles(seedFilesDir, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(filesDir, Path.GetRelativePath(seedFilesDir, file));
            if (File.Exists(target)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    /// <summary>
    /// Starts the server in this process (port null = CYMENO_PORT or 5080; filesDir null = CYMENO_FILES or
    /// stubs/Server/files). A server already running here on that port is returned as it is.
    /// </summary>
    public static async Task<StandInServer> StartAsync(int? port = null, string filesDir = null)
    {
        int p = port ?? DefaultPort;
        lock (running)
        {
            var same = running.FirstOrDefault(s => s.Port == p);
            if (same != null) return same;
        }
        var server = Build(p, filesDir, Array.Empty<string>());
        await server.App.StartAsync();
        lock (running) running.Add(server);
        return server;
    }

    public static StandInServer Build(int port, string filesDir, string[] args)
    {
        string projectDir = ProjectDir();
        filesDir = Path.GetFullPath(filesDir ?? DefaultFilesDir());
        SeedFiles(Path.Combine(projectDir, "seed", "files"), filesDir);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = projectDir });
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");

        var app = builder.Build();
        var store = new Store(Path.Combine(projectDir, "seed"), filesDir);

        var types = new FileExtensionContentTypeProvider();
        types.Mappings[".musicxml"] = "application/vnd.recordare.musicxml+xml";
        types.Mappings[".xml"] = "application/xml";
        foreach (var folder in new[] { "score", "image", "video", "apk" })
        {
            app.UseStaticFiles(new StaticFileOptions
            {
                RequestPath = "/" + folder,
                FileProvider = new PhysicalFileProvider(Path.Combine(filesDir, folder)),
                ContentTypeProvider = types,
                ServeUnknownFileTypes = true,
                DefaultContentType = "application/octet-stream",
            });
        }

        app.MapMethods("/api/{type}/{command?}", new[] { "GET", "POST", "PUT" },
            (HttpContext ctx, string type, string command) => Answer(ctx, store, "api", type, command));
        app.MapPost("/wechat/{type}/{command?}",
            (HttpContext ctx, string type, string command) => Answer(ctx, store, "wechat", type, command));

        return new StandInServer { App = app, Store = store, Port = port, FilesDir = filesDir };
    }

    static async Task<IResult> Answer(HttpContext ctx, Store store, string kind, string type, string command)
    {
        string body;
        using (var reader = new StreamReader(ctx.Request.Body, System.Text.Encoding.UTF8))
            body = await reader.ReadToEndAsync();
        string baseUrl = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
        var reply = store.Handle(ctx.Request.Method, kind, type, command ?? "", body, baseUrl);
        return Results.Text(reply.Body, reply.IsJson ? "application/json; charset=utf-8" : "text/plain; charset=utf-8",
            System.Text.Encoding.UTF8, reply.Status);
    }

    /// <summary>Test hook: marks the order paid (the next QueryOrder answers SUCCESS). False when no server here knows it.</summary>
    public static bool MarkOrderPaid(string outTradeNo)
    {
        lock (running) return running.Any(s => s.Store.MarkOrderPaid(outTradeNo));
    }

    /// <summary>Test hook: marks the user's newest unpaid order paid; returns its out_Trade_No, or null.</summary>
    public static string MarkLatestOrderPaid(string userId)
    {
        lock (running)
        {
            foreach (var s in running)
            {
                string no = s.Store.MarkLatestOrderPaid(userId);
                if (no != null) return no;
            }
            return null;
        }
    }

    public async ValueTask DisposeAsync()
    {
        lock (running) running.Remove(this);
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
