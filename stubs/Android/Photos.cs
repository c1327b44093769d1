// Stand-in for what the phone does with a photo: on plain net10.0 MAUI can neither open a picked
// file (FileBase.OpenReadAsync) nor decode, resize or encode an image (PlatformImage), so both are
// patched with Lib.Harmony: the file is opened from its path, and SkiaSharp does the image work that
// Android's Bitmap does on the phone.
using HarmonyLib;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace Android.App
{
    sealed class DevicePhoto : IImage
    {
        readonly SKBitmap bitmap;

        internal DevicePhoto(SKBitmap bitmap) => this.bitmap = bitmap;

        public static void Install()
        {
            var harmony = new Harmony("cymeno.android.photos");
            harmony.Patch(typeof(FileBase).GetMethod(nameof(FileBase.OpenReadAsync)), prefix: new HarmonyMethod(typeof(DevicePhoto), nameof(OpenRead)));
            harmony.Patch(typeof(Microsoft.Maui.Graphics.Platform.PlatformImage).GetMethod(nameof(Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream)),
                prefix: new HarmonyMethod(typeof(DevicePhoto), nameof(FromStream)));
        }

        static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }

        /// <summary>Decodes the stream; one that holds no image gives null.</summary>
        static bool FromStream(Stream __0, ref IImage __result)
        {
            using var data = SKData.Create(__0);
            var bitmap = data == null ? null : SKBitmap.Decode(data);
            __result = bitmap == null ? null : new DevicePhoto(bitmap);
            return false;
        }

        public float Width => bitmap.Width;
        public float Height => bitmap.Height;

        /// <summary>Draws the image on a width × height canvas: inside it (Fit), filling it and cropped (Bleed), or stretched to it.</summary>
        public IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false)
        {
            float scale = resizeMode == ResizeMode.Fit ? Math.Min(width / Width, height / Height) : Math.Max(width / Width, height / Height);
            float w = resizeMode == ResizeMode.Stretch ? width : Width * scale, h = resizeMode == ResizeMode.Stretch ? height : Height * scale;
            var resized = new SKBitmap((int)width, (int)height);
            using (var canvas = new SKCanvas(resized))
            using (var image = SKImage.FromBitmap(bitmap))
                canvas.DrawImage(image, SKRect.Create((width - w) / 2, (height - h) / 2, w, h), new SKSamplingOptions(SKFilterMode.Linear));
            if (disposeOriginal)
                Dispose();
            return new DevicePhoto(resized);
        }

        public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
        {
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(format == ImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, (int)(quality * 100));
            data.SaveTo(stream);
        }

        public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
        {
            Save(stream, format, quality);
            return Task.CompletedTask;
        }

        public void Dispose() => bitmap.Dispose();

        // Not called by the app.
        public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) => throw new NotSupportedException();
        public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false) => throw new NotSupportedException();
        public void Draw(ICanvas canvas, RectF dirtyRect) => throw new NotSupportedException();
        public IImage ToPlatformImage() => this;
    }
}
