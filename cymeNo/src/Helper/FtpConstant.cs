/*
 * Shared FTP login and server settings, base URLs and remote folder names, with host, scheme and
 * port copied from WebApiConstants when the class is first initialised.
 */
using cymeNo.Services;

namespace cymeNo.Helper
{
    public static class FtpConstant
    {
        public static string FtpUserName = "ftpuser";
        public static string FtpPassword = "<FTP_PASSWORD>";
        public static string FtpIP = WebApiConstants.ServerhostUrl;
        public static int FtpPort = 21;

        /// <summary>
        /// FileUrl follows WebApiConstants' scheme and port, while WebUrl is always https on port
        /// 489.
        /// </summary>
        public static string FileUrl = $@"{WebApiConstants.Scheme}://{WebApiConstants.ServerhostUrl}:{WebApiConstants.Port}";

        public static string WebUrl = $@"https://{WebApiConstants.ServerhostUrl}:489";

        public static string ImagePath = "image";
        public static string HeadPicPath = "image/headpic";
        public static string ScorePath = "score";
        public static string VideoPath = "video";
        public static string ApkPath = "apk";
    }
}
