using CymenoServer;

// The tests share one app process: its data folder, its settings and its main thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cymeNo.Tests;

/// <summary>
/// Hosts the server stand-in in the test process, on CYMENO_PORT (default 5080), for every test in the
/// "Server" collection; the FTP server is started beside it by .ci/run (stubs/Server/ftp.sh).
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public StandInServer Server { get; private set; }

    public async Task InitializeAsync()
    {
        Android.App.AndroidHost.Start();
        Server = await StandInServer.StartAsync();
    }

    public Task DisposeAsync() => Task.CompletedTask;
}

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
