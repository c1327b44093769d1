// Changes a picked video's resolution for the preview. On Android this decodes and re-encodes through
// MediaCodec; this machine has no video codec, so the video is copied as it is (resolution unchanged).
namespace cymeNo.Platforms.Android
{
    public static class MediaCodecHelper
    {
        public class VideoResolutionChanger
        {
            readonly string sourcePath;
            readonly string destinationPath;

            public VideoResolutionChanger(string sourcePath, string destinationPath)
            {
                this.sourcePath = sourcePath;
                this.destinationPath = destinationPath;
            }

            /// <summary>Writes the video at the destination path (copied unchanged here).</summary>
            public void PrepareChangeResolution()
            {
                File.Copy(sourcePath, destinationPath, true);
            }
        }
    }
}
