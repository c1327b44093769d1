using FluentFTP;
using System;
using System.IO;
using System.Threading.Tasks;

namespace cymeNo.Helper
{
    /// <summary>
    /// FTP transfers to one remote folder (remotePath, relative to the login folder or absolute).
    /// Each call logs in, transfers and logs out; failures throw, callers catch them. Uploads
    /// create the remote folder when it is missing. Progress is reported from 0 to 1.
    /// </summary>
    public class FTPClient
    {
        private string ip;
        private string remotePath;
        private string user;
        private string password;
        private int port;

        public FTPClient(string ip, string remotePath, string user, string password, int port)
        {
            this.ip = ip;
            this.remotePath = remotePath;
            this.user = user;
            this.password = password;
            this.port = port;
        }

        /// <summary>
        /// Uploads the local file under its own name.
        /// </summary>
        public void Put(string localFile)
        {
            Put(localFile, Path.GetFileName(localFile));
        }

        public void Put(string localFile, string remoteName)
        {
            using var client = new FtpClient(ip, user, password, port);
            client.Connect();
            var status = client.UploadFile(localFile, RemoteFile(remoteName), FtpRemoteExists.Overwrite, true);
            if (status == FtpStatus.Failed)
                throw new IOException("上传失败：" + remoteName);
        }

        public async Task PutWithProgress(string localFile, string remoteName, Action<float> progress)
        {
            using var client = new AsyncFtpClient(ip, user, password, port);
            await client.Connect();
            var status = await client.UploadFile(localFile, RemoteFile(remoteName), FtpRemoteExists.Overwrite, true,
                FtpVerify.None, Report(progress));
            if (status == FtpStatus.Failed)
                throw new IOException("上传失败：" + remoteName);
        }

        /// <summary>
        /// Downloads the remote file into localFolder as localName.
        /// </summary>
        public void Get(string remoteFile, string localFolder, string localName)
        {
            using var client = new FtpClient(ip, user, password, port);
            client.Connect();
            var status = client.DownloadFile(Path.Combine(localFolder, localName), RemoteFile(remoteFile), FtpLocalExists.Overwrite);
            if (status == FtpStatus.Failed)
                throw new IOException("下载失败：" + remoteFile);
        }

        public async Task GetWithProgress(string remoteFile, string localFolder, string localName, Action<float> progress)
        {
            using var client = new AsyncFtpClient(ip, user, password, port);
            await client.Connect();
            var status = await client.DownloadFile(Path.Combine(localFolder, localName), RemoteFile(remoteFile), FtpLocalExists.Overwrite,
                FtpVerify.None, Report(progress));
            if (status == FtpStatus.Failed)
                throw new IOException("下载失败：" + remoteFile);
        }

        public void Delete(string remoteFile)
        {
            using var client = new FtpClient(ip, user, password, port);
            client.Connect();
            client.DeleteFile(RemoteFile(remoteFile));
        }

        private string RemoteFile(string name)
        {
            if (string.IsNullOrEmpty(remotePath))
                return name;
            return remotePath.TrimEnd('/') + "/" + name;
        }

        private static IProgress<FtpProgress> Report(Action<float> progress)
        {
            // FluentFTP reports percent (0-100, or -1 when unknown).
            return new Progress<FtpProgress>(p =>
            {
                if (p.Progress >= 0)
                    progress?.Invoke((float)(p.Progress / 100));
            });
        }
    }
}
