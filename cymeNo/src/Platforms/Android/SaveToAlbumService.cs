// Saves a video into the phone's album. On Android this is the DCIM folder of shared storage; this
// machine has none, so the album is the "DCIM" folder under the app's data folder (FileSystem.AppDataDirectory).
using Microsoft.Maui.Storage;

namespace cymeNo.Platforms.Android
{
    public static class SaveToAlbumService
    {
        /// <summary>
        /// Copies the video at fullPath (a local file, or an http address, which is downloaded) into the album,
        /// keeping its file name.
        /// </summary>
        public static void SaveVideo(string fullPath)
        {
            string album = Directory.CreateDirectory(Path.Combine(FileSystem.Current.AppDataDirectory, "DCIM")).FullName;
            if (Uri.TryCreate(fullPath, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                string target = Path.Combine(album, Path.GetFileName(uri.LocalPath));
                using var client = new HttpClient();
                using var source = client.GetStreamAsync(uri).GetAwaiter().GetResult();
                using var file = File.Create(target);
                source.CopyTo(file);
                return;
            }
            File.Copy(fullPath, Path.Combine(album, Path.GetFileName(fullPath)), true);
        }
    }
}
