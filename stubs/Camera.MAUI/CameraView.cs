// Stand-in for Camera.MAUI's CameraView (with CameraInfo, MicrophoneInfo, CameraPosition, ImageFormat). A plain
// device: a back and a front camera and one microphone, listed (CamerasLoaded, MicrophonesLoaded) when the camera is
// first started. A recording writes the file it is given: an MP4 'ftyp' box at the start and, at the stop, a 'moov'
// box whose 'mvhd' holds the recording's length. A snapshot writes a small JPEG-marked file. No picture is taken.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Camera.MAUI
{
    public enum CameraPosition
    {
        Back,
        Front,
    }

    public enum ImageFormat
    {
        JPEG,
    }

    public class CameraInfo
    {
        public string Name { get; init; }
        public string DeviceId { get; init; }
        public CameraPosition Position { get; init; }
    }

    public class MicrophoneInfo
    {
        public string Name { get; init; }
        public string DeviceId { get; init; }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(CameraInfo), typeof(CameraView));
        public static readonly BindableProperty MicrophoneProperty = BindableProperty.Create(nameof(Microphone), typeof(MicrophoneInfo), typeof(CameraView));
        public static readonly BindableProperty MirroredImageProperty = BindableProperty.Create(nameof(MirroredImage), typeof(bool), typeof(CameraView), false);

        public CameraInfo Camera { get => (CameraInfo)GetValue(CameraProperty); set => SetValue(CameraProperty, value); }
        public MicrophoneInfo Microphone { get => (MicrophoneInfo)GetValue(MicrophoneProperty); set => SetValue(MicrophoneProperty, value); }
        public bool MirroredImage { get => (bool)GetValue(MirroredImageProperty); set => SetValue(MirroredImageProperty, value); }

        public List<CameraInfo> Cameras { get; } = new();
        public List<MicrophoneInfo> Microphones { get; } = new();
        public int NumMicrophonesDetected => Microphones.Count;

        public event EventHandler CamerasLoaded;
        public event EventHandler MicrophonesLoaded;

        bool started;
        string recordingFile;
        DateTime recordingStart;

        /// <summary>Opens the selected camera (the devices are listed first, once). False when no camera is selected.</summary>
        public Task<bool> StartCameraAsync()
        {
            if (Cameras.Count == 0)
            {
                Cameras.Add(new CameraInfo { Name = "Back camera", DeviceId = "0", Position = CameraPosition.Back });
                Cameras.Add(new CameraInfo { Name = "Front camera", DeviceId = "1", Position = CameraPosition.Front });
                CamerasLoaded?.Invoke(this, EventArgs.Empty);
                Microphones.Add(new MicrophoneInfo { Name = "Microphone", DeviceId = "0" });
                MicrophonesLoaded?.Invoke(this, EventArgs.Empty);
            }
            started = Camera != null;
            return Task.FromResult(started);
        }

        public async Task<bool> StopCameraAsync()
        {
            if (recordingFile != null) await StopRecordingAsync();
            bool was = started;
            started = false;
            return was;
        }

        /// <summary>Starts recording into <paramref name="file"/> (replaced if present). False when the camera is not started or already recording.</summary>
        public async Task<bool> StartRecordingAsync(string file, Size resolution = default)
        {
            if (!started || recordingFile != null) return false;
            byte[] ftyp = Box("ftyp", "isom"u8.ToArray(), new byte[] { 0, 0, 2, 0 }, "isommp41"u8.ToArray());
            await File.WriteAllBytesAsync(file, ftyp);
            recordingFile = file;
            recordingStart = DateTime.UtcNow;
            return true;
        }

        public async Task<bool> StopRecordingAsync()
        {
            if (recordingFile == null) return false;
            uint milliseconds = (uint)Math.Min(uint.MaxValue, (DateTime.UtcNow - recordingStart).TotalMilliseconds);
            // mvhd version 0: flags, creation and modification times, time scale (1000 per second), duration, then
            // rate 1.0, volume 1.0 and zeros for the rest of the 100-byte body.
            var mvhd = new byte[100];
            BigEndian(mvhd, 12, 1000);
            BigEndian(mvhd, 16, milliseconds);
            BigEndian(mvhd, 20, 0x00010000);
            mvhd[24] = 1;
            using (var stream = new FileStream(recordingFile, FileMode.Append))
                await stream.WriteAsync(Box("moov", Box("mvhd", mvhd)));
            recordingFile = null;
            return true;
        }

        /// <summary>Writes a snapshot to <paramref name="path"/>. False when the camera is not started.</summary>
        public async Task<bool> SaveSnapShot(ImageFormat imageFormat, string path)
        {
            if (!started) return false;
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            await File.WriteAllBytesAsync(path, jpeg);
            return true;
        }

        static byte[] Box(string type, params byte[][] parts)
        {
            int size = 8 + parts.Sum(p => p.Length);
            var box = new byte[size];
            BigEndian(box, 0, (uint)size);
            for (int i = 0; i < 4; i++) box[4 + i] = (byte)type[i];
            int at = 8;
            foreach (var p in parts) { p.CopyTo(box, at); at += p.Length; }
            return box;
        }

        static void BigEndian(byte[] data, int at, uint value)
        {
            for (int i = 0; i < 4; i++) data[at + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}

// Camera.MAUI.ZXingHelper is imported by the app without anything from it being used: an internal type makes it exist.
namespace Camera.MAUI.ZXingHelper { internal static class NamespaceMarker { } }
