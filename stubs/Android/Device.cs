// Stand-in for the Android device behind MAUI Essentials: on plain net10.0 Essentials leaves these
// unimplemented, so the host sets its own implementations through Essentials' internal setters.
// App folders live under the folder named by CYMENO_DATA (a new temp folder when unset); the app's
// name, package and version, and the permissions it holds, come from its AndroidManifest.xml.
using System.Text.Json;
using System.Xml.Linq;

namespace Android.App
{
    /// <summary>What the app's AndroidManifest.xml (copied beside the app) declares.</summary>
    sealed class Manifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public string Package = "";
        public string Label = "";
        public string VersionName = "1.0";
        public string VersionCode = "1";
        public HashSet<string> Permissions = new();

        public static Manifest Load(string path)
        {
            var manifest = new Manifest();
            if (!File.Exists(path))
                return manifest;
            var root = XDocument.Load(path).Root;
            manifest.Package = (string)root.Attribute("package") ?? "";
            manifest.VersionName = (string)root.Attribute(android + "versionName") ?? manifest.VersionName;
            manifest.VersionCode = (string)root.Attribute(android + "versionCode") ?? manifest.VersionCode;
            manifest.Label = (string)root.Element("application")?.Attribute(android + "label") ?? "";
            foreach (var p in root.Elements("uses-permission"))
                manifest.Permissions.Add((string)p.Attribute(android + "name"));
            return manifest;
        }
    }

    sealed class DeviceFileSystem : IFileSystem
    {
        public DeviceFileSystem(string root)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }

        /// <summary>The app package's assets are the files copied beside the app.</summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>Shared preferences: one JSON file per name in the app-data folder.</summary>
    sealed class DevicePreferences : IPreferences
    {
        readonly string folder;
        readonly object gate = new();

        public DevicePreferences(string folder) => this.folder = folder;

        string FileOf(string sharedName) => Path.Combine(folder, (sharedName ?? "default") + ".prefs.json");

        Dictionary<string, JsonElement> Read(string sharedName)
        {
            string file = FileOf(sharedName);
            return File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                : new Dictionary<string, JsonElement>();
        }

        void Write(string sharedName, Dictionary<string, JsonElement> values) =>
            File.WriteAllText(FileOf(sharedName), JsonSerializer.Serialize(values));

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (gate) return Read(sharedName).ContainsKey(key);
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (gate)
            {
                var values = Read(sharedName);
                if (values.Remove(key)) Write(sharedName, values);
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (gate) Write(sharedName, new Dictionary<string, JsonElement>());
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (gate)
            {
                var values = Read(sharedName);
                if (value == null) values.Remove(key);
                else values[key] = JsonSerializer.SerializeToElement(value);
                Write(sharedName, values);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (gate)
                return Read(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
        }
    }

    /// <summary>A phone held upright: 1080 x 2400 pixels at density 2.75.</summary>
    sealed class DeviceScreen : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        public DisplayInfo MainDisplayInfo { get; } =
            new DisplayInfo(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

        /// <summary>The activity is locked to portrait: the display never changes.</summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    sealed class DeviceAppInfo : IAppInfo
    {
        readonly Manifest manifest;

        public DeviceAppInfo(Manifest manifest) => this.manifest = manifest;

        public string PackageName => manifest.Package;
        public string Name => manifest.Label;
        public string VersionString => manifest.VersionName;
        public Version Version => Version.Parse(manifest.VersionName);
        public string BuildString => manifest.VersionCode;
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// The device's pickers and camera: nobody is at the screen, so each one comes back cancelled, except
    /// that a photo picked or taken is the image file CYMENO_PHOTO names, and a video picked the file
    /// CYMENO_VIDEO names, when they are set.
    /// </summary>
    sealed class DeviceMediaPicker : IMediaPicker
    {
        public bool IsCaptureSupported => true;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Picked("CYMENO_PHOTO"));
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Picked("CYMENO_PHOTO"));
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Picked("CYMENO_VIDEO"));
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

        static FileResult Picked(string setting)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path))
                return null;
            string type = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".webp" => "image/webp",
                ".mp4" => "video/mp4",
                _ => "application/octet-stream",
            };
            return new FileResult(Path.GetFullPath(path), type);
        }
    }

    /// <summary>A screenshot: nothing is rendered here, so each capture is a blank PNG of the display's size.</summary>
    sealed class DeviceScreenshot : IScreenshot, IScreenshotResult
    {
        public bool IsCaptureSupported => true;
        public int Width => (int)DeviceDisplay.Current.MainDisplayInfo.Width;
        public int Height => (int)DeviceDisplay.Current.MainDisplayInfo.Height;

        public Task<IScreenshotResult> CaptureAsync() => Task.FromResult<IScreenshotResult>(this);

        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            var bitmap = new SkiaSharp.SKBitmap(Width, Height);
            bitmap.Erase(SkiaSharp.SKColors.White);
            using var blank = new DevicePhoto(bitmap);
            var png = new MemoryStream();
            blank.Save(png);
            png.Position = 0;
            return Task.FromResult<Stream>(png);
        }

        // Not called by the app.
        public Task CopyToAsync(Stream destination, ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100) => throw new NotSupportedException();
    }

    sealed class DeviceClipboard : IClipboard
    {
        string text;

        public bool HasText => !string.IsNullOrEmpty(text);

        public Task SetTextAsync(string value)
        {
            text = value;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string> GetTextAsync() => Task.FromResult(text);

        public event EventHandler<EventArgs> ClipboardContentChanged;
    }

    /// <summary>The share sheet and the browser: what is handed to them is written to the device log (stdout).</summary>
    sealed class DeviceShare : IShare, ILauncher
    {
        public Task RequestAsync(ShareTextRequest request) => Log("share", request.Title + ": " + request.Text + " " + request.Uri);
        public Task RequestAsync(ShareFileRequest request) => Log("share", request.File?.FullPath);
        public Task RequestAsync(ShareMultipleFilesRequest request) => Log("share", string.Join(", ", request.Files.Select(f => f.FullPath)));

        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public async Task<bool> OpenAsync(Uri uri) { await Log("open", uri.ToString()); return true; }
        public async Task<bool> OpenAsync(OpenFileRequest request) { await Log("open", request.File?.FullPath); return true; }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

        static Task Log(string what, string text)
        {
            Console.WriteLine($"[{what}] {text}");
            return Task.CompletedTask;
        }
    }
}
