// Compresses a picked video before it is uploaded. On Android this re-encodes through MediaCodec; this
// machine has no video encoder, so the video is copied as it is (no compression) to the destination.
namespace cymeNo.Platforms.Android
{
    public class VideoCompressor
    {
        readonly string sourcePath;
        readonly string destinationPath;

        public VideoCompressor(string sourcePath, string destinationPath)
        {
            this.sourcePath = sourcePath;
            this.destinationPath = destinationPath;
        }

        /// <summary>Writes the video at the destination path (copied unchanged here).</summary>
        public void Compress()
        {
            File.Copy(sourcePath, destinationPath, true);
        }
    }
}
