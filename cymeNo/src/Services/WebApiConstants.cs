namespace cymeNo.Services
{
    /// <summary>
    /// Where the app's server is. Host and port come from the settings CYMENO_HOST and CYMENO_PORT.
    /// RestUrl and WeChatUrl take {0} the resource type and {1} the command or id.
    /// </summary>
    public static class WebApiConstants
    {
        public static string Scheme = "http";
        public static string ServerhostUrl = Environment.GetEnvironmentVariable("CYMENO_HOST") is { Length: > 0 } host ? host : "127.0.0.1";
        public static string Port = Environment.GetEnvironmentVariable("CYMENO_PORT") is { Length: > 0 } port ? port : "5080";

        public static string RestUrl = $"{Scheme}://{ServerhostUrl}:{Port}/api/{{0}}/{{1}}";
        public static string WeChatUrl = $"{Scheme}://{ServerhostUrl}:{Port}/wechat/{{0}}/{{1}}";
    }
}
