// Stand-in for the cymeNo app's REST server (the backend behind WebApiConstants.RestUrl/WeChatUrl and
// FtpConstant.FileUrl): a small ASP.NET Core minimal API on 127.0.0.1:CYMENO_PORT (default 5080) that keeps
// its data in memory, starts from seed/, and serves the files folder (CYMENO_FILES, default
// stubs/Server/files) that the FTP server (ftp.sh) shares. WeChat orders stay unpaid (QueryOrder answers
// NOTPAY) unless a test in the same process calls StandInServer.MarkOrderPaid.
namespace CymenoServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var server = StandInServer.Build(StandInServer.DefaultPort, null, args);
        Console.WriteLine($"cymeNo server stand-in on {server.BaseUrl}, files in {server.FilesDir}");
        await server.App.RunAsync();
    }
}
